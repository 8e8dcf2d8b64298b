/*
 * Runs a tutorial in which balloon targets appear one at a time, with spoken clips in between.
 * Start hides every target. Once the race starts, Update plays clips, then shows and bobs the
 * current balloon. Each Hit hides that balloon, advances, gives a missile and starts a delay
 * before the next. After the last balloon the component disables itself and tells FTUE. SetPlayer
 * must be called before the race starts, because the audio steps use that player.
 */
using UnityEngine;

public class FTUETargets : MonoBehaviour
{
	[SerializeField] float UpwardsAmount = 0.2f;
	[SerializeField] float UpwardsSpeed = 4.0f;
	
	[SerializeField] float SidewaysAmount = 3.0f;
	[SerializeField] float SidewaysSpeed = 1.0f;
	
	[SerializeField] float BalloonDelay = 1.0f;
	
	[SerializeField] GameObject[] Targets;
	/// <summary>
	/// -1 means the sequence has not begun, and Targets.Length means it has finished.
	/// </summary>
	int m_currentIndex = -1;
	
	float m_upwardsAngle;
	float m_sidewaysAngle;
	
	float m_delayBetweenBalloon;
	/// <summary>
	/// Makes Update wait for the player's current clip to end before it plays another clip or shows
	/// a balloon.
	/// </summary>
	bool m_waitForAudio;
	/// <summary>
	/// The clip counter is shared by Hit and Update, so each clip plays once, in order, across
	/// both.
	/// </summary>
	int m_weaponAudioIndex;
	
	Vector3 m_originalBalloonPos;
	
	Player m_player;
	
	public void SetPlayer( Player player )
	{
		m_player = player;
	}

	/// <summary>
	/// Called when the current balloon is hit; it moves on to the next one, or finishes the
	/// tutorial after the last. A hit before the first or after the last counts for nothing.
	/// </summary>
	public void Hit()
	{
		if( m_currentIndex < 0 || m_currentIndex >= Targets.Length )
			return;

		DisableTarget( m_currentIndex );
		
		m_currentIndex ++;
		m_waitForAudio = true;

		if( m_weaponAudioIndex <= (int)FTUE.TutorialAudio.Fire )
			m_player.PlayAudio( FTUE.Instance.Weapons_Audio [ m_weaponAudioIndex++ ] );

		if(m_currentIndex < Targets.Length)
		{
			m_player.GivePlayerWeapon(WeaponManager.WeaponType.Missile);
			m_delayBetweenBalloon = BalloonDelay;
		}
		else
		{
			enabled = false;
			FTUE.Instance.ReadyToStart();
		}
	}

	// Use this for initialization
	void Start()
	{
		m_currentIndex = -1;
		
		for (int i = 0; i < Targets.Length; i++)
		{
			Targets [i].SetActive( false );
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// Delay between balloons
		if( m_delayBetweenBalloon > 0.0f )
		{
			m_delayBetweenBalloon -= GameTime.Instance.DeltaTime ();
			if( m_delayBetweenBalloon < 0.0f )
			{
				m_delayBetweenBalloon = 0.0f;
			}
		}
		else
		{
			// Starts the sequence only once, on the first frame after the race begins.
			if (Gameplay.Instance.RaceStarted () && m_currentIndex == -1)
			{
				m_waitForAudio = true;
				m_currentIndex++;
			}
			
			UpdateBalloon();
		}
		
		if( m_delayBetweenBalloon <= 0.0f && m_waitForAudio && !m_player.IsPlayingAudio() )
		{
			m_waitForAudio = false;
			
			// Clips keep chaining until the counter passes Homing, and only then is the current
			// balloon shown.
			if( m_weaponAudioIndex <= (int)FTUE.TutorialAudio.Homing )
			{
				m_player.PlayAudio ( FTUE.Instance.Weapons_Audio [ m_weaponAudioIndex++ ] );
				m_waitForAudio = true;
			}
			else
				EnableTarget( m_currentIndex );
		}
	}
	
	void EnableTarget( int index )
	{
		GameSystem.Instance.GetPuffParticles().DoPuff( Targets[ index ].transform.position );
		Targets[ index ].SetActive( true );
		
		m_originalBalloonPos = Targets [ index ].transform.position;
	}
	void DisableTarget( int index )
	{
		GameSystem.Instance.GetPuffParticles().DoPuff( Targets[ index ].transform.position );
		Targets[ index ].SetActive( false );
	}
	
	void UpdateBalloon()
	{
		if( m_currentIndex < 0 )
			return;
		
		m_upwardsAngle += UpwardsSpeed * GameTime.Instance.DeltaTime ();
		// Mathf.Sin takes radians, so wrapping at 2π keeps the value small without a jump.
		m_upwardsAngle %= 2.0f * Mathf.PI;
			
		// Only the last balloon sways. Before it, m_sidewaysAngle stays 0, so the sideways term
		// adds nothing.
		if( m_currentIndex == Targets.Length-1 )
		{
			m_sidewaysAngle += SidewaysSpeed * GameTime.Instance.DeltaTime ();
			m_sidewaysAngle %= 2.0f * Mathf.PI;
		}
		
		// The offset is set fresh each frame, not added to, so the balloon oscillates around its
		// local origin.
		Targets [ m_currentIndex ].transform.localPosition = Targets [ m_currentIndex ].transform.up * (Mathf.Sin( m_upwardsAngle ) * UpwardsAmount ) ;
		Targets [ m_currentIndex ].transform.localPosition += Targets [ m_currentIndex ].transform.right * (Mathf.Sin( m_sidewaysAngle ) * SidewaysAmount );
	}
}
