using UnityEngine;

/// <summary>
/// Holds the camera rigs (its children when at rest), knows which one is viewed through, and moves
/// that rig to whatever it should sit under.
/// </summary>
public class CameraManager : MonoBehaviour
{
    #region Enums

    public enum CameraType
    {
        Merge,
        Cardboard,
        DebugFlyCam,
        Credits,
        SwitchAbleCameras
    };

    #endregion Enums

    #region Variables

    public static CameraManager Instance = null;

    [SerializeField]
    private GameCamera[] Cameras;

    /// <summary>
    /// The clip planes ResetAllCameras puts back after SetNearClip/SetFarClip.
    /// </summary>
    [SerializeField]
    private float NearClip = 0.05f;
    [SerializeField]
    private float FarClip = 1000.0f;

    [SerializeField]
    private CameraType m_currentType = CameraType.Merge;

    #endregion Variables

    #region Functions

    public GameCamera GetCurrentCamera()
    {
        return GetCameraByType(m_currentType);
    }

    public CameraType GetCurrentType()
    {
        return m_currentType;
    }

    /// <summary>
    /// Null when no rig of that type exists.
    /// </summary>
    public GameCamera GetCameraByType(CameraType type)
    {
        for (int i = 0; i < Cameras.Length; ++i)
        {
            if (Cameras[i].Type == type)
            {
                return Cameras[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Views through the given rig: it is turned on and every other rig off.
    /// </summary>
    public void UpdateCameraSelection(CameraType type)
    {
        m_currentType = type;

        for (int i = 0; i < Cameras.Length; ++i)
        {
            Cameras[i].gameObject.SetActive(Cameras[i].Type == type);
        }
    }

    /// <summary>
    /// The current rig follows the target by riding under it.
    /// </summary>
    public void UpdateFollow(GameObject target)
    {
        SetNewTransform(target.transform);
    }

    /// <summary>
    /// Puts the current rig under the given transform, at its origin and facing its way.
    /// </summary>
    public void SetNewTransform(Transform newParent)
    {
        Transform rig = GetCurrentCamera().transform;
        rig.parent = newParent;
        rig.localPosition = Vector3.zero;
        rig.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Brings every rig back under the manager, so none is destroyed with the scene it was moved
    /// into, and gives the current rig its clip planes back.
    /// </summary>
    public void ResetAllCameras()
    {
        for (int i = 0; i < Cameras.Length; ++i)
        {
            Cameras[i].transform.parent = transform;
            Cameras[i].transform.localPosition = Vector3.zero;
            Cameras[i].transform.localRotation = Quaternion.identity;
        }

        SetNearClip(NearClip);
        SetFarClip(FarClip);
    }

    /// <summary>
    /// Turns a render-target rig (credits, switchable) on or off beside the current rig; with
    /// makeCurrent it also becomes the rig viewed through.
    /// </summary>
    public void EnableRenderTargetCamera(CameraType type, bool enable, bool makeCurrent)
    {
        GetCameraByType(type).gameObject.SetActive(enable);

        if (makeCurrent)
        {
            m_currentType = type;
        }
    }

    public bool IsCameraEnabled(CameraType type)
    {
        return GetCameraByType(type).gameObject.activeSelf;
    }

    public void SetNearClip(float nearClip)
    {
        GameCamera current = GetCurrentCamera();
        for (int i = 0; i < current.m_cameraArray.Length; ++i)
        {
            current.m_cameraArray[i].nearClipPlane = nearClip;
        }
    }

    public void SetFarClip(float farClip)
    {
        GameCamera current = GetCurrentCamera();
        for (int i = 0; i < current.m_cameraArray.Length; ++i)
        {
            current.m_cameraArray[i].farClipPlane = farClip;
        }
    }

    /// <summary>
    /// Muffles what the player hears; the filter sits with the listener on the current rig.
    /// </summary>
    public void EnableLowPassFilter(bool enable)
    {
        GetCurrentCamera().GetComponent<AudioLowPassFilter>().enabled = enable;
    }

    #endregion Functions

    #region Unity Functions

    void Awake()
    {
        if (!Instance)
            Instance = this;
    }

    #endregion Unity Functions
}
