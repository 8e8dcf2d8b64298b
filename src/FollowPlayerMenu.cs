using UnityEngine;

/// <summary>
/// Keeps a menu at a fixed offset from the player's view, and shrinks then regrows it in front of
/// the gaze when the gaze strays.
/// </summary>
public class FollowPlayerMenu : MonoBehaviour {
  //--------------------------------------------------------------------------------
  // Class		: FollowPlayerMenu.cs
  // Description	: Transforms the Radial Menu so that it appears in the player view.
  //--------------------------------------------------------------------------------

  // Types.

  private enum TransitionState
  {
    None,       // No transition is happening.
    Shrink,     // The menu is in the process of becoming smaller.
    NewPos,     // The menu should have shrunk and it's about to pop up.
    Grow,       // The menu is growing back to scale (1, 1, 1).
  }

  // Data.

	[SerializeField]
	private float TransitionSpeed = 12.0f;
	
	private TransitionState m_state = TransitionState.None;
	private Vector3 m_positionOffset = Vector3.zero;
	private Vector3 m_forcedPosition;
	private bool m_forced = false;
	
	[SerializeField]
	private float MenuZOffset;


  // Methods.
	public bool InTransition() 
	{
		return m_state != TransitionState.None;
	}

	/// <summary>
	/// Restarts at NewPos with zero scale, skipping the shrink, and discards any forced position.
	/// </summary>
	public void ForceUpdatePosition()
	{
		m_forced = false;
		
		m_state = TransitionState.NewPos;
		transform.localScale = Vector3.zero;
	}
		
	/// <summary>
	/// The shrink-and-regrow places the menu at the given position plus MenuZOffset along the gaze.
	/// </summary>
	public void ForceNewPosition(Vector3 position)
	{
		m_forcedPosition = position;
		m_forced = true;
		m_state = TransitionState.Shrink; 
	}
	
	// Used for initialization.
	void Start()
	{
	}
	
	// Update is called once per frame.
	void Update() {
		if (!gameObject.activeSelf) 
		{
			return;	
		}

		GameObject playerView = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].gameObject;
		// The offset is fixed at NewPos, so the menu follows head position but not rotation.
		transform.position = playerView.transform.position + m_positionOffset;

		switch(m_state)
		{
			// Transition the menu out of view.
			case TransitionState.None:
				// More than 15° between gaze and menu facing starts the relocation.
				if (Vector3.Angle(playerView.transform.forward, transform.forward) > 15.0f) 
				{
					m_state = TransitionState.Shrink;
				}
			break;

			case TransitionState.Shrink:
				transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, TransitionSpeed * Time.deltaTime);

				// Lerp never reaches zero, so 0.02 ends the shrink.
				if (transform.localScale.x <= 0.02f)
				{
					m_state = TransitionState.NewPos;
				}
			break;

			// Reset the position of the menu.
			
			// ISSUE: Is dependent on the player's position and forward vector.
			// Potential issue in a game where the player is selecting a weapon, fires it, and then
			// returns to the weapon selection menu without having stopped to setle his view.
			
			case TransitionState.NewPos:
				Vector3 position = playerView.transform.position;
				if (m_forced)
				{
					position = m_forcedPosition;
					m_forced = false;
				}

				transform.position = position;
				transform.position += playerView.transform.forward * MenuZOffset;
				// Stores the offset so later frames keep the menu relative to the moving head.
				m_positionOffset = transform.position - playerView.transform.position;
				
				// Ignore roll for the time being.
				Vector3 eulerAngles = playerView.transform.rotation.eulerAngles;
				// Dropping roll keeps the menu level with the horizon.
				eulerAngles.z = 0.0f;
				transform.eulerAngles = eulerAngles;
				
				transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
				
				m_state = TransitionState.Grow;
			break;

			// Transition the menu back into view.
			case TransitionState.Grow:
				transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, TransitionSpeed * Time.deltaTime);
				// Snaps to exactly 1 once within 1%, since Lerp approaches but never reaches it.
				if (transform.localScale.x >= 0.99f)
			  {
					transform.localScale = new Vector3(1.00f, 1.00f, 1.00f);
					m_state = TransitionState.None;
				}
			break;
		}
	}
}
