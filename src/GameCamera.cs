using UnityEngine;

/// <summary>
/// One camera rig known to CameraManager: its type, its eye cameras (index 0 is the main one) and
/// the object the fade quad hangs from.
/// </summary>
public class GameCamera : MonoBehaviour
{
    public CameraManager.CameraType Type;

    public Camera[] m_cameraArray;

    public GameObject FadeAttachObject;
}
