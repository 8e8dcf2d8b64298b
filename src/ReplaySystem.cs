/*
 * While enabled, hands the switchable camera to each replay camera point the target is within
 * range of and turns off the rest. Start disables the component, so it does nothing until other
 * code enables it.
 */
using UnityEngine;

public class ReplaySystem : MonoBehaviour
{
    [SerializeField]
    private ReplayCamera[] CameraPoints;

    [SerializeField]
    private GameObject Target;
    [SerializeField]
    public float PlayerCarSpeedForReplay = 200.0f;
    
    
    /// <summary>
    /// The first instance wins; later ones leave it as it is.
    /// </summary>
    public static ReplaySystem Instance = null;

    void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
    }

    public void SetTarget(GameObject targetObj)
    {
        Target = targetObj;
    }

    public void DebugEnableReplaySystem()
    {
        GameCamera switcheableCamera = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.SwitchAbleCameras);
        // Clearing targetTexture makes the switchable camera draw to the screen before it is
        // selected.
        switcheableCamera.GetComponent<Camera>().targetTexture = null;
        CameraManager.Instance.UpdateCameraSelection(CameraManager.CameraType.SwitchAbleCameras);
    }

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < CameraPoints.Length; ++i)
        {
            CameraPoints[i].enabled = false;
            CameraPoints[i].CacheDetectionPosition();
        }
        
        // OcclusionZoneManager reads this enabled flag to pick its culling camera.
        this.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        GameCamera switcheableCamera = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.SwitchAbleCameras);
        if (switcheableCamera != null)
        {
            for (int i = 0; i < CameraPoints.Length; ++i)
            {
                // Comparing squared distances skips the square root: a range of 10 compares
                // sqrMagnitude against 100. Several points in range each get SetReplayCamera, in
                // array order.
                if ((Target.transform.position - CameraPoints[i].GetDetectionPosition()).sqrMagnitude < CameraPoints[i].DetectionRange * CameraPoints[i].DetectionRange)
                {
                    CameraPoints[i].SetReplayCamera(switcheableCamera.GetComponent<Camera>(), Target);
                }
                else
                {
                    CameraPoints[i].enabled = false;
                }
            }
        }
    }
}
