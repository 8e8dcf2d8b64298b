using UnityEngine;

public class AccelRotator : MonoBehaviour
{
    public float Speed = 10; //Speed!

    // Use this for initialization 
    void Start()
    {

    }

    // Update is called once per frame 
    void Update()
    {
        // Tilt is added each frame, so rotation keeps accumulating while tilted.
        transform.localEulerAngles += Input.acceleration * Speed;
    }
}
