// Stand-in for Google's Cardboard VR component (not the SDK): there is no device behind it, so
// recentring the view only reports that it was asked for.
using UnityEngine;

public class Cardboard : MonoBehaviour
{
    public void Recenter()
    {
        Debug.Log("Cardboard: view recentred");
    }
}
