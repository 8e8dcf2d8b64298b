using UnityEngine;

/// <summary>
/// Turns the music down while FTUE equals 1; the override is reapplied every frame.
/// </summary>
public class Radio : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (ProfileManager.Instance.FTUE == 1)
        {
            GetComponent<GameMusic3D>().OverrideDefaultVolume(0.25f);
        }
    }
}
