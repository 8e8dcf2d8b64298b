using UnityEngine;

/// <summary>
/// A camera point of the replay: while the target is within DetectionRange of it, ReplaySystem
/// hands it the switchable camera, which it puts here looking at the target.
/// </summary>
public class ReplayCamera : MonoBehaviour
{
    [SerializeField]
    public float DetectionRange = 50.0f;

    private Vector3 m_detectionPosition;

    /// <summary>
    /// Points do not move, so the position is read once instead of every frame.
    /// </summary>
    public void CacheDetectionPosition()
    {
        m_detectionPosition = transform.position;
    }

    public Vector3 GetDetectionPosition()
    {
        return m_detectionPosition;
    }

    public void SetReplayCamera(Camera replayCamera, GameObject target)
    {
        enabled = true;

        replayCamera.transform.position = transform.position;
        replayCamera.transform.LookAt(target.transform);
    }
}
