using UnityEngine;

public class RotatePlayerTowardsForwardDirection : MonoBehaviour {
    // Data
    public Transform cameraController;

    // Update is called once per frame
    void Update () {
        // Copies only yaw from the camera, keeping this object's pitch and roll.
        this.transform.eulerAngles = new Vector3(transform.eulerAngles.x, cameraController.eulerAngles.y, transform.eulerAngles.z);
    }
    }
