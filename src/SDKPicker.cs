//--------------------------------------------------------------------------------
// Class		: SDKPicker
// Description	: Lets the player know which type of game they are about to play if they stare at a particular object.
//--------------------------------------------------------------------------------

using UnityEngine;

/// <summary>
/// A ray along the player's view picks one of two colliders, and holding the gaze on it for MaxTime
/// seconds commits that kit, fades out and hands over to GameEntry.
/// </summary>
public class SDKPicker : MonoBehaviour {
  private enum SDKType {
    None,
    Cardboard,
    Merge,
  }

  [SerializeField]
  private Collider CardboardCollider;
  [SerializeField]
  private Collider MergeCollider;
  [SerializeField]
  private GameObject CardboardSprite;
  [SerializeField]
  private GameObject MergeSprite;

  private SDKType m_sdkType = SDKType.None;

  /// <summary>
  /// Seconds the gaze must stay on one collider before the choice is committed.
  /// </summary>
  private const float MaxTime = 2.0f;
  /// <summary>
  /// Counts down from MaxTime while a collider is gazed at; 0 means nothing is being timed.
  /// </summary>
  private float m_sdkTimer = 0.0f;
  
  /// <summary>
  /// Set once a choice is committed; from then on raycasting stops and Update only waits for the
  /// fade-out to finish.
  /// </summary>
  private bool m_readyForFinish = false;

  private const bool CARDBOARDOVERIDE = false;
  private const bool MERGEOVERRIDE = false;
  
	// Use this for initialization
	void Start () {
    FadeManager.Instance.FadeIn();
  }

  // Update is called once per frame
  void Update()
  {
    // Once the fade-in is done, the Cardboard camera is switched off every frame it is found
    // active, until a kit is picked.
    if (!m_readyForFinish && FadeManager.Instance.FinishedFading() && 
        CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Cardboard).gameObject.activeSelf)
    {
      CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Cardboard).gameObject.SetActive(false);
    }
    if(m_readyForFinish)
    {
      // GameEntry is enabled and told to load only after the fade-out ends, and then this picker
      // deactivates itself so it runs no more.
      if(FadeManager.Instance.FinishedFading())
      {
        GameEntry.Instance.enabled = true;
        GameEntry.Instance.LoadFEM();
        this.gameObject.SetActive(false);
      }
    } else {    
      UpdateRayCast();
  
      if (m_sdkTimer > 0.0f)
      {
        m_sdkTimer -= GameTime.Instance.DeltaTime();
        // The timer may step below zero by one frame's delta; it needs no clamp because the flag
        // set below stops any further countdown.
        if (m_sdkTimer <= 0.0f)
        {
          m_readyForFinish = true;
          FadeManager.Instance.FadeOut();
          if (m_sdkType == SDKType.Cardboard)
          {
            GameSystem.Instance.SDKOverride = GameSystem.SDKType.Cardboard;
            FadeManager.Instance.AttachFadeToCamera(CameraManager.CameraType.Cardboard);
          }
          else
          {
            GameSystem.Instance.SDKOverride = GameSystem.SDKType.Merge;
            FadeManager.Instance.AttachFadeToCamera(CameraManager.CameraType.Merge);
          }
        }
      }  
  
      if (m_sdkType == SDKType.Cardboard)
      {
        // Grows from 0 at a full timer to 0.2 at zero, so the gazed sprite aims for scale 1.2;
        // e.g. with 1 second left, |2-1|/2*0.2 = 0.1 gives a target of 1.1.
        float timerScale = (Mathf.Abs(MaxTime - m_sdkTimer) / MaxTime);
        timerScale = timerScale * 0.2f;
        Vector3 selectionScale = new Vector3(timerScale + 1.0f, timerScale + 1.0f, timerScale + 1.0f);
        // A lerp factor of 4*delta eases each sprite toward its target instead of snapping, while
        // the other sprite eases back to scale 1.
        CardboardSprite.transform.localScale = Vector3.Lerp(CardboardSprite.transform.localScale, selectionScale, 4.0f * (GameTime.Instance.DeltaTime()));
        MergeSprite.transform.localScale = Vector3.Lerp(MergeSprite.transform.localScale, Vector3.one, 4.0f * (GameTime.Instance.DeltaTime()));
      }
      else if (m_sdkType == SDKType.Merge)
      {
        float timerScale = (Mathf.Abs(MaxTime - m_sdkTimer) / MaxTime);
        timerScale = timerScale * 0.2f;
        Vector3 selectionScale = new Vector3(timerScale + 1.0f, timerScale + 1.0f, timerScale + 1.0f);
        MergeSprite.transform.localScale = Vector3.Lerp(MergeSprite.transform.localScale, selectionScale, 4.0f * (GameTime.Instance.DeltaTime()));
        CardboardSprite.transform.localScale = Vector3.Lerp(CardboardSprite.transform.localScale, Vector3.one, 4.0f * (GameTime.Instance.DeltaTime()));
      }
      else
      {
        CardboardSprite.transform.localScale = Vector3.Lerp(CardboardSprite.transform.localScale, Vector3.one, 4.0f * (GameTime.Instance.DeltaTime()));
        MergeSprite.transform.localScale = Vector3.Lerp(MergeSprite.transform.localScale, Vector3.one, 4.0f * (GameTime.Instance.DeltaTime()));
      }
    }
  }

  private void UpdateRayCast()
  {
    RaycastHit hit;

    // The player's forward direction when rotated by the camera's head tracking.
    Vector3 forward = this.transform.TransformDirection(CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.forward);

    // The ray starts at the current camera rig's position and follows its first camera's forward
    // direction, passed through this object's rotation, so head tracking steers the pick.
    Ray ray = new Ray(CameraManager.Instance.GetCurrentCamera().transform.position, forward);
    // Only colliders on the SDKOptions layer can be hit, up to 1000 units away.
    int layermask = LayerMask.GetMask("SDKOptions");
    if (Physics.Raycast(ray, out hit, 1000.00f, layermask))
    {
      if (hit.collider == CardboardCollider)
      {
        // The countdown starts from zero or on a gaze moved straight from the other collider, and
        // continues while the same collider stays under the gaze.
        if (m_sdkTimer == 0.0f || m_sdkType != SDKType.Cardboard)
        {
          m_sdkTimer = MaxTime;
        }
        m_sdkType = SDKType.Cardboard;
        return;
      }
      else if (hit.collider == MergeCollider)
      {
        if (m_sdkTimer == 0.0f || m_sdkType != SDKType.Merge)
        {
          m_sdkTimer = MaxTime;
        }
        m_sdkType = SDKType.Merge;
        return;
      }
    }

    // A miss, or a hit on any other collider in that layer, clears both the choice and the timer.
    m_sdkType = SDKType.None;
    m_sdkTimer = 0.0f;
  }
}
