/*
 * Turns a name label to face a look point and sizes it by its distance from the current camera.
 * The look point is the first front-end player in the front end, otherwise the human player, or
 * the camera when there is no PlayerManager. The shown size is eased toward a distance-based
 * target and multiplied by a 0 to 1 factor that SetState drives, so Shrink takes the badge to zero
 * scale and Grow brings it back to full size.
 */
using UnityEngine;


public class NameBadge : MonoBehaviour
{
	public enum NameState
	{
		None,
		Grow,
		Shrink
	};

	private const float k_minNameDistance = 10.0f;
	private const float k_maxNameDistance = 80.0f;
	private const float k_minNameScale = 1.0f;
	private const float k_maxNameScale = 6.0f;
	private const float k_scaleMultiplierSpeed = 5.0f;
	private float m_targetScale;
	private float m_currentScale;
	private float m_scaleMultiplier;
	private NameState m_nameState;


	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		Player player = null;
		Vector3 pointToLookAt = Vector3.zero;


		if ( GameEntry.Instance != null && GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend && FEMManager.Instance && FEMManager.Instance.GetFrontendPlayer(0) != null)
		{
			pointToLookAt = FEMManager.Instance.GetFrontendPlayer(0).transform.position;
		}
		else
		{
			if (PlayerManager.Instance == null)
			{
				pointToLookAt = CameraManager.Instance.GetCurrentCamera().transform.position;
			}
			else
			{
				PlayerManager.Instance.GetHumanPlayer(ref player);
				if (player != null)
				{
					pointToLookAt = player.transform.position;
				}
			}
		}
		// When fully shrunk, the facing and the target scale are left as they were.
		if (m_scaleMultiplier > 0.0f)
		{
			transform.LookAt( pointToLookAt);
			// LookAt points +Z at the look point, and the 180 degree yaw turns the badge so its -Z
			// faces it.
			transform.Rotate(0.0f, 180.0f, 0.0f);

			float distance = (transform.position - CameraManager.Instance.GetCurrentCamera().transform.position).magnitude;
			// The slope is 5 / 70, about 0.0714 per unit, so a badge 45 units away gets (45 - 10)
			// * 0.0714 + 1 = 3.5; anything nearer than 10 clamps to 1 and anything beyond 80
			// clamps to 6.
			float m = (k_maxNameScale - k_minNameScale)/(k_maxNameDistance - k_minNameDistance);

			distance -= k_minNameDistance;

			m_targetScale = Mathf.Clamp((distance * m) + k_minNameScale, k_minNameScale, k_maxNameScale);
		}

		switch (m_nameState)
		{
			case NameState.None:
				break;
			case NameState.Grow:
				// At speed 5, a full grow or shrink between 0 and 1 takes 0.2 s of game time.
				m_scaleMultiplier += k_scaleMultiplierSpeed * GameTime.Instance.DeltaTime();
				if (m_scaleMultiplier > 1.0f)
				{
					m_scaleMultiplier = 1.0f;
				}
				break;
			case NameState.Shrink:
				m_scaleMultiplier -= k_scaleMultiplierSpeed * GameTime.Instance.DeltaTime();
				if (m_scaleMultiplier < 0.0f)
				{
					m_scaleMultiplier = 0.0f;
				}
				break;
		}

		UpdateScale();
	}

	public void SetState(NameState state)
	{
		if (m_nameState != state)
		{
			m_nameState = state;
		}
	}

	/// <summary>
	/// Update the scale of the NameBadge.
	/// </summary>
	private void UpdateScale()
	{
		// A lerp factor of 8 * dt moves the shown size about 13% of the way to the target in a 60
		// fps frame.
		m_currentScale = Mathf.Lerp(m_currentScale, m_targetScale, 8.0f * GameTime.Instance.DeltaTime());

        // The grow/shrink factor scales only what is shown, so it does not compound frame to frame.
        float scale = m_currentScale * m_scaleMultiplier;

        transform.localScale = new Vector3(scale, scale, scale);
	}
}
