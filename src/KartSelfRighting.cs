/*
 * Rights a kart that has stayed upside down and slower than velocityThreshold for more than
 * waitTime seconds. It lifts the kart one unit and keeps only its forward heading.
 */
using UnityEngine;
public class KartSelfRighting : MonoBehaviour {

    private float lastOkTime;
    
    [SerializeField] private float waitTime = 3;
    [SerializeField] private float velocityThreshold = 1;

    private void Update()
    {
        if (transform.up.y > 0 || rigidbody.velocity.magnitude > velocityThreshold)
        {
            lastOkTime = Time.time;
        }

        if (Time.time > lastOkTime + waitTime)
        {
            RightCar();
        }
    }

    private void RightCar()
    {
        transform.position += Vector3.up;

        transform.rotation = Quaternion.LookRotation(transform.forward);
    }
}
