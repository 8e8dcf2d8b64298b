/*
 * Spins the object about its parent's up axis at RotateSpeed degrees per unit of GameTime delta,
 * easing toward the target angle rather than snapping to it.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    [SerializeField]
    private float RotateSpeed = 10.0f;
    
    private float m_angle = 0.0f;

    // Use this for initialization
    void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        m_angle += RotateSpeed * GameTime.Instance.DeltaTime();

        m_angle %= 360.0f;

        Quaternion newRotation = Quaternion.AngleAxis(m_angle, new Vector3(0.0f, 1.0f, 0.0f));
        // Slerp by deltaTime covers that share of the remaining gap each frame, so a 0.02 delta
        // moves 2% of the way.
        transform.localRotation = Quaternion.Slerp(transform.localRotation, newRotation, 1.0f * GameTime.Instance.DeltaTime());
    }
}
