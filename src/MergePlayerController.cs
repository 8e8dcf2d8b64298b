/*
 * Drives a CharacterController each frame, steering relative to the facing of a
 * MergeCameraController found among its children. Input comes from the first MSDK controller's
 * axes when one is connected, otherwise from arrow keys and MergeInput actions. Horizontal motion
 * goes through SimpleMove, then a separate Move applies the vertical speed kept in moveDirection.y
 * for jumping and gravity.
 */
using UnityEngine;
using Merge;

    public class MergePlayerController : MonoBehaviour
    {
        public bool allowJump;
        private Transform CameraControllerPivot;
        private CharacterController character;

        private float ydirection;
        private float xdirection;

        public float speed = 1.5f;
        public float jumpSpeed = 10.0f;

        public float gravity = 10.0f;
        private Vector3 moveDirection = Vector3.zero;
        
        private void Start()
        {
            // Throws in Start if no MergeCameraController is found among the children.
            CameraControllerPivot = this.transform.GetComponentInChildren<MergeCameraController>().gameObject.transform;
            character = transform.GetComponent<CharacterController>();
        }

        void Update()
        {
            if (MSDK.Instance.IsControllerConnected())
            {
                ydirection = MSDK.Instance.GetController(0).GetAxis("Vertical");
                xdirection = MSDK.Instance.GetController(0).GetAxis("Horizontal");
            }
            else
            {
                //Keyboard input for simplicity (Not Reccomended)
                if (Input.GetKey(KeyCode.UpArrow) || MergeInput.GetInput(MergeInput.Actions.UP))
                {
                    ydirection = 1;
                }
                else if (Input.GetKey(KeyCode.DownArrow) || (!allowJump && MergeInput.GetInput(MergeInput.Actions.A_BUTTON)))
                {
                    // With jumping off, the A button walks backwards; with jumping on it is left
                    // for the jump check below.
                    ydirection = -1;
                }
                else
                {
                    ydirection = 0;
                }


                // In this branch only the arrow keys give sideways input.
                if (Input.GetKey(KeyCode.RightArrow))
                {
                    xdirection = 1;
                }
                else if (Input.GetKey(KeyCode.LeftArrow))
                {
                    xdirection = -1;
                }
                else
                {
                    xdirection = 0;
                }
            }
            

            // Only the XZ part of the pivot's facing is used, unnormalized: pitched 60 degrees,
            // forward moves at half speed. The vertical speed carries over while airborne.
            moveDirection = new Vector3((CameraControllerPivot.forward.x * ydirection), character.isGrounded ? 0 : moveDirection.y, (CameraControllerPivot.forward.z * ydirection));

            moveDirection += new Vector3((CameraControllerPivot.right.x * xdirection), 0, (CameraControllerPivot.right.z * xdirection));

            Debug.DrawRay(transform.position, CameraControllerPivot.forward, Color.green);
            // SimpleMove ignores the y component and applies its own gravity, so the jump speed in
            // moveDirection.y has no effect here.
            character.SimpleMove(moveDirection * speed);

            if (allowJump)
            {
                if (Input.GetKeyDown(KeyCode.Space) || MergeInput.GetInputDown(MergeInput.Actions.A_BUTTON))
                {
                    if (character.isGrounded)
                    {
                        // A jump can only start while grounded; later airborne frames keep this
                        // speed when moveDirection is rebuilt.
                        moveDirection.y = jumpSpeed;
                    }
                }
            }

            // Applied every frame, so the speed falls steadily while airborne: with gravity 10 at
            // 60 frames per second, a jump speed of 10 drops by about 0.17 each frame and reaches
            // zero after about one second.
            moveDirection.y -= gravity * Time.deltaTime;
            // Only the vertical part: SimpleMove has already moved the character horizontally.
            character.Move(Vector3.up * moveDirection.y * Time.deltaTime);
        }
    }
