/*
 * Moves one bee: after StartBuzzing it orbits the racer m_player in its parent's local space at
 * the weapon's PlayerRadius, on a random tilt that changes every two to five seconds. Finish sends
 * it in world space toward a point in front of the racer and hides it on arrival. StartBuzzing
 * must run first, as both other paths use m_weapon and m_player.
 */
using UnityEngine;

public class Bee : MonoBehaviour 
{
	enum BeeState
	{
		None,
		Buzzing,
		Finish
	}
	
	BeeWeapon 	m_weapon;
	Player 		m_player;
	BeeState 	m_state;
	
	float 		m_angle;

	float BeeMovement = 60.0f;
	
	Vector2 BeeTimeRange = new Vector2(2.0f, 5.0f);
	float m_beeMovementTime;
	Vector3 m_targetPosition;
	
	Vector3 m_rotation;
	
	[SerializeField] AudioSource BeeAudio;
	
	/// <summary>
	/// Only copies the two references into fields; the ref parameters do not tie the bee to the
	/// caller's variables afterwards.
	/// </summary>
	public void StartBuzzing(ref BeeWeapon weapon, ref Player player, int index)
	{	
		m_weapon = weapon;
		m_player = player;
		
		m_angle = Random.Range(0.0f, 360.0f);
		
		m_state = BeeState.Buzzing;
		
		m_beeMovementTime = GameTime.Instance.CurrentTime() + Random.Range (BeeTimeRange.x, BeeTimeRange.y);
		
		m_rotation = new Vector3(Random.Range(0.0f, 1.0f), Random.Range (0.0f, 1.0f), 0.0f);
		
		// Audio plays for index 0 and every PlayAudioOnIndex-th index after it, e.g. with 4:
		// indices 0, 4 and 8.
		if ((index % m_weapon.PlayAudioOnIndex) == 0)	
		{
			BeeAudio.Play();
			BeeAudio.pitch = Random.Range(0.8f, 1.1f);
		}
	}
	
	public void Finish()
	{
		Vector3 position = transform.position;
		transform.parent = m_weapon.transform;
		transform.position = position;
	
		// The target sits five units ahead of and two units above the racer, before the random
		// turn below.
		m_targetPosition = m_player.transform.position;
		m_targetPosition += m_player.transform.forward * 5.0f;
		m_targetPosition += Vector3.up * 2.0f;
		
		Quaternion rot = Quaternion.Euler(Vector3.up * Random.Range(-45.0f, 45.0f));
		
		// The offset from the racer is turned, so the target stays near the racer.
		m_targetPosition = m_player.transform.position + rot * (m_targetPosition - m_player.transform.position);

		m_state = BeeState.Finish;
	}

	// Use this for initialization
	void Awake () 
	{
		m_state = BeeState.None;
	}
	
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		switch (m_state)
		{
			case BeeState.None:
			default:
			break;
			
			case BeeState.Buzzing:

				// Orbit point: a vector of length PlayerRadius along z, turned by m_angle degrees
				// about the random mix in m_rotation; m_angle grows 60 degrees per second.
				Vector3 pos = new Vector3(0.0f, 0.0f, m_weapon.PlayerRadius);
				
				Quaternion quat = Quaternion.Euler(m_rotation * m_angle);
				
				pos = quat * pos;
				
				m_angle += BeeMovement * GameTime.Instance.DeltaTime();
				
				Transform tran = (m_player.GetPlayerType() == Player.PlayerType.Human) ? CameraManager.Instance.GetCurrentCamera().transform : m_player.transform;
				
				m_targetPosition = pos;
				m_targetPosition += tran.forward * m_weapon.PlayerPositionOffset.z;
				m_targetPosition += tran.up * m_weapon.PlayerPositionOffset.y;
				m_targetPosition += tran.right * m_weapon.PlayerPositionOffset.x;
				
				transform.localPosition = Vector3.Lerp(transform.localPosition, m_targetPosition, 3.0f * GameTime.Instance.DeltaTime());
				
				if (GameTime.Instance.CurrentTime() > m_beeMovementTime)
				{
					m_beeMovementTime = GameTime.Instance.CurrentTime() + Random.Range (BeeTimeRange.x, BeeTimeRange.y);
					m_rotation = new Vector3(Random.Range(0.0f, 1.0f), Random.Range (0.0f, 1.0f), 0.0f);
				}
			break;

			case BeeState.Finish:
				
				transform.position = Vector3.MoveTowards(transform.position, m_targetPosition, 4.0f * GameTime.Instance.DeltaTime());
				
				// A squared distance below 1 means under one unit away; the bee is then hidden and
				// idles until StartBuzzing runs again.
				if ((transform.position - m_targetPosition).sqrMagnitude < 1.0f)
				{
					gameObject.SetActive(false);
					m_state = BeeState.None;
				}
			break;
		}
	}

}
