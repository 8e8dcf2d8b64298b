// Stand-in for Google's Cardboard VR component (not the SDK): it does the device's part only. Its
// rig follows the head as the phone's motion sensors report it (Input.gyro.attitude, which the host
// sets), and recentring turns the view's current heading to straight ahead.
using UnityEngine;

public class Cardboard : MonoBehaviour
{
    Quaternion m_recentre = Quaternion.identity;

    void Update()
    {
        transform.localRotation = m_recentre * Input.gyro.attitude;
    }

    public void Recenter()
    {
        m_recentre = Quaternion.Euler(0f, -Input.gyro.attitude.eulerAngles.y, 0f);
        Debug.Log("Cardboard: view recentred");
    }
}
