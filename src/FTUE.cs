/*
 * Runs a first-time tutorial as a state machine spread over the frontend and a series of practice
 * sessions. Update steps it through UpdateFTUEState each frame, and outside calls to ReadyToStart,
 * FinishedGame and HitBalloon move it on from outside. SetFTUEState records the entry time, does
 * any entry work, then calls CheckOptionsToEnable to switch frontend menu options on or off.
 * Whether the tutorial runs is held in ProfileManager.Instance.FTUE: zero skips it, and it is
 * cleared and saved when the tutorial ends. Voice clips play through FEMManager's TV audio source,
 * and a helmet wobbles while they play.
 */
using UnityEngine;
using System.Collections.Generic;

public class FTUE : MonoBehaviour 
{
	/// <summary>
	/// Cycled in order while waiting for the player to pick the TV option; it must hold at least
	/// one clip because the next index is taken modulo its length.
	/// </summary>
	[SerializeField]private AudioClip[] PromptAudio;
	[SerializeField]private AudioClip WelcomeFullGameAudio;
	[SerializeField]private AudioClip EndPractice1Audio;
	/// <summary>
	/// This clip and the next play back to back in FinishFTUE; the tutorial only ends after the
	/// second one stops.
	/// </summary>
	[SerializeField]private AudioClip EndPractice2Audio_1;
	[SerializeField]private AudioClip EndPractice2Audio_2;

 	[SerializeField]public AudioClip StartYourEngines;
	[SerializeField]private AudioClip Practice1_Audio;
	[SerializeField]private AudioClip Practice2_Audio;
	[SerializeField]private AudioClip Practice3_Audio;
	[SerializeField]private AudioClip Practice4_Audio;
	
	[SerializeField]public AudioClip[] Weapons_Audio;

	[SerializeField]public AudioClip Practice_Success;
	[SerializeField]public AudioClip Practice_Fail;

	/// <summary>
	/// Seconds spent in WaitForPrompt before the first prompt; the next two bound the random gap
	/// between repeated prompts.
	/// </summary>
	[SerializeField]private float TimeBeforeInitialPrompt = 5.0f;
	[SerializeField]private float MinTimeBeforeNextPrompt = 2.0f;
	[SerializeField]private float MaxTimeBeforeNextPrompt = 5.0f;
	
	/// <summary>
	/// Three phase angles in radians, each driving a sine wobble of the helmet about one axis.
	/// </summary>
	private Vector3 m_headAngle = Vector3.zero;
	/// <summary>
	/// Holds Time.time at state entry; in InitialPrompt it instead holds the time of the next
	/// prompt, with 0 meaning the current clip is still playing.
	/// </summary>
	private float m_stateTimer; 
	private int m_index;

	[SerializeField]private Transform FTUETargets;

	/// <summary>
	/// Set once the second end clip has been started, so the next silence in FinishFTUE ends the
	/// tutorial.
	/// </summary>
	private bool m_playingAudioPart2;

	/// <summary>
	/// MoveOntoNextState adds one to the current value, so the order of these members is the order
	/// of the tutorial; reordering them changes the flow.
	/// </summary>
	public enum FTUEState
	{
		None,				// No FTUE
		WaitForPrompt,		// Don't do anything as not got on TV yet
		InitialPrompt,		// Prompt to got o TV
		Welcome,			// Explain what the game is about
		ReadyForPractice,	// Enable the correct menu for practice
		Practice1,			// Before Race
		Practice2,			// Race
		Practice3,			// Missiles
		Practice4,			// Mines
		End_Practice,		// all done
		FinishFTUE,			// Resume normal behaviour
	};

	public enum TutorialAudio
	{						// Index into Weapons_Audio, played in order by FTUETargets
		Missile,			// Here is a missile
		Homing,				// Missiles home in on the target; last clip before the first balloon
		Fire,				// Fire at the next balloon; played on the first hit
	};
	
	/// <summary>
	/// Set by the first instance to wake; later instances do not replace it.
	/// </summary>
	public static FTUE Instance = null;
	private FTUEState m_ftueState = FTUEState.None;
	public FTUEState State
	{
		get { return m_ftueState; }
		set { m_ftueState = value; }
	}

	private List<Player> m_playerList = null;
	private Player m_mainPlayer = null;

	/// <summary>
	/// True while a fade-out started by ReadyToStart runs; Update calls ContinueWithStart once the
	/// fade has finished.
	/// </summary>
	private bool m_waitForReadyToStart = false;

	/// <summary>
	/// Created the first time Practice3 starts; stays null before that.
	/// </summary>
	private FTUETargets m_ftueTargets = null;

	/// <summary>
	/// Called when a game ends. It is a no-op while the tutorial is off. After End_Practice it
	/// leaves only Customise enabled and advances to FinishFTUE, which plays the first end clip.
	/// </summary>
	public void FinishedGame()
	{
		EnableFTUE();
		if(ProfileManager.Instance.FTUE == 0)
			return;

		if(m_ftueState == FTUEState.End_Practice)
		{
			FEMManager.Instance.EnableOption(FEMManager.FEMOption.Customise,true);
			FEMManager.Instance.EnableOption(FEMManager.FEMOption.Online,false);
			FEMManager.Instance.EnableOption(FEMManager.FEMOption.Radio,false);
			FEMManager.Instance.EnableOption(FEMManager.FEMOption.Race,false);
			FEMManager.Instance.EnableOption(FEMManager.FEMOption.Championship,false);
			
			MoveOntoNextState();
		}
	}

	public bool WaitingToStart()
	{
		return m_waitForReadyToStart;
	}

	public bool IsPlayingAudio()
	{
		// False when there is no FEMManager.
		return FEMManager.Instance && FEMManager.Instance.TVAudioSource.isPlaying;
	}

	/// <summary>
	/// Replaces any clip already playing and points the subtitles at the new one; does nothing
	/// without an FEMManager.
	/// </summary>
	private void PlayAudio(AudioClip clip)
	{
		if((bool)FEMManager.Instance)
		{
			FEMManager.Instance.TVAudioSource.clip = clip;
			FEMManager.Instance.TVAudioSource.Play();
			
			FEMManager.Instance.SubtitleUI.SetText(clip,FEMManager.Instance.TVAudioSource);
		}
	}

	private void Awake () 
	{
		if(Instance == null)
		{
			Instance = this;
		}
	}

	/// <summary>
	/// OnEnable runs before Start, so the state chosen here is the one Start applies. With FTUE at
	/// zero, the tutorial restarts only if the stored version differs from the running one; the
	/// running version is then stored.
	/// </summary>
	private void OnEnable()
	{
		EnableFTUE();

		// check if we should do the FTUE
		if(ProfileManager.Instance && ProfileManager.Instance.FTUE == 0)
		{
			if(ProfileManager.Instance.Version != GameSystem.Instance.VersionNo)
			{
				ProfileManager.Instance.FTUE = 1;
				SetFTUEState(FTUEState.WaitForPrompt);
			}
			else
			{
				SetFTUEState(FTUEState.None);
			}
		}
		else
		{
			SetFTUEState(FTUEState.WaitForPrompt);
		}

		if(GameSystem.Instance)
		{
			ProfileManager.Instance.Version = GameSystem.Instance.VersionNo;
		}

		// Just to test in Frontend scene
		if(GameEntry.Instance == null)
		{
			SetFTUEState(FTUEState.ReadyForPractice);
		}
	}
	
	/// <summary>
	/// While the tutorial is active, puts the Credits camera under FTUERoot, one unit back on its
	/// local z, and enables it as a render-target camera. It always zeroes the head angles.
	/// </summary>
	private void EnableFTUE()
	{
		m_headAngle = Vector3.zero;
		if(ProfileManager.Instance && ProfileManager.Instance.FTUE == 1 && CameraManager.Instance != null)
		{
			if(FEMManager.Instance)
			{
				GameCamera renderCamera = CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Credits);
				
				renderCamera.transform.parent = FEMManager.Instance.FTUERoot.transform;
				renderCamera.transform.localPosition = new Vector3(0.0f,0.0f,-1.0f);
				
				CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.Credits,true,false);
			}
		}
	}

	/// <summary>
	/// Entering Practice2 with UsingDibberDabbers jumps to End_Practice. That jump sets the field
	/// directly, so the state timer and menu options are not updated. It also marks every
	/// unfinished player ready for results and ends the race.
	/// </summary>
	private void MoveOntoNextState()
	{
		SetFTUEState(m_ftueState + 1);

		if(m_ftueState == FTUEState.Practice2 && GameSystem.Instance.UsingDibberDabbers)
		{
			m_ftueState = FTUEState.End_Practice;

			List<Player> playerList = PlayerManager.Instance.GetPlayerList();
			
			foreach (Player player in playerList)
			{
				if(player.PlayerFinishState == Player.PlayerFinishedState.None)
				{
					player.PlayerFinishState = Player.PlayerFinishedState.ReadyForResults;
				}
			}

			Gameplay.Instance.SetRaceFinished();

		}
	}

	private void Start()
	{
		CheckOptionsToEnable();
	}

	private void CheckOptionsToEnable()
	{
		switch(m_ftueState)
		{
			case FTUEState.None:
				break;

			case FTUEState.WaitForPrompt:
				if(FEMManager.Instance)
				{
					FEMManager.Instance.EnableOption(FEMManager.FEMOption.Customise,true);
					FEMManager.Instance.EnableOption(FEMManager.FEMOption.Online,false);
					FEMManager.Instance.EnableOption(FEMManager.FEMOption.Radio,false);
					FEMManager.Instance.EnableOption(FEMManager.FEMOption.Championship,false);
					FEMManager.Instance.EnableOption(FEMManager.FEMOption.Race,false);
				}
				break;

			case FTUEState.ReadyForPractice:
				if(FEMManager.Instance)
				{
					FEMManager.Instance.EnableOption(FEMManager.FEMOption.Race,true);
				}
				break;

			case FTUEState.FinishFTUE:
				break;
		}
	}

	/// <summary>
	/// The pending-start check runs before the frontend gate, so a start waiting on a fade goes
	/// ahead even outside the frontend.
	/// </summary>
	private void Update()
	{
		if(m_waitForReadyToStart && FadeManager.Instance.FinishedFading())
		{
			ContinueWithStart();
		}

		if(FEMManager.Instance == null || (GameEntry.Instance && GameEntry.Instance.GetCurrentState() != GameEntry.GameState.Frontend))
			return;

		if(FEMManager.Instance.TVAudioSource.isPlaying)
		{
			UpdateHeadBob();
		}
		else
		{
			// With no audio the angles return to zero, so SetHeadRotation eases the helmet back to
			// facing straight.
			m_headAngle = Vector3.zero;
		}


		if(ProfileManager.Instance.FTUE == 0)
			return;

		SetHeadRotation();
		UpdateFTUEState();
	}

	/// <summary>
	/// Each angle grows by 2 to 40 radians per second, drawn fresh every frame, and wraps below 2π;
	/// at 60 fps one step is about 0.03 to 0.67 radians.
	/// </summary>
	private void UpdateHeadBob()
	{
		m_headAngle.x += Random.Range(2.0f,40.0f) * GameTime.Instance.DeltaTime();
		m_headAngle.y += Random.Range(2.0f,40.0f) * GameTime.Instance.DeltaTime();
		m_headAngle.z += Random.Range(2.0f,40.0f) * GameTime.Instance.DeltaTime();

		m_headAngle.x = m_headAngle.x % (2.0f * Mathf.PI);
		m_headAngle.y = m_headAngle.y % (2.0f * Mathf.PI);
		m_headAngle.z = m_headAngle.z % (2.0f * Mathf.PI);
	}

	/// <summary>
	/// The base rotation looks down -forward; each sine adds up to ±5 degrees about one axis. The
	/// slerp factor 4·dt closes about 7% of the gap per frame at 60 fps.
	/// </summary>
	private void SetHeadRotation()
	{
		Quaternion headBob = Quaternion.AngleAxis(Mathf.Sin(m_headAngle.y) * 5.0f,Vector3.up);
		Quaternion headBob1 = Quaternion.AngleAxis(Mathf.Sin(m_headAngle.x) * 5.0f,Vector3.right);
		Quaternion headBob2 = Quaternion.AngleAxis(Mathf.Sin(m_headAngle.z) * 5.0f,Vector3.forward);

		Quaternion deltaRotation = Quaternion.LookRotation(-Vector3.forward);
		

		deltaRotation = deltaRotation * headBob * headBob1 * headBob2;
		
		FEMManager.Instance.HelmetTransform.rotation = Quaternion.Slerp(FEMManager.Instance.HelmetTransform.rotation,deltaRotation,4.0f * GameTime.Instance.DeltaTime());
	}

	/// <summary>
	/// The timer is stamped before the switch, so any case can overwrite it.
	/// </summary>
	private void SetFTUEState(FTUEState state)
	{
		m_ftueState = state;
		m_stateTimer = Time.time;

		switch(m_ftueState)
		{
			// None shows the credits instead of the tutorial screen and turns the Credits camera
			// off.
			case FTUEState.None:
				if(FEMManager.Instance)
				{
					FEMManager.Instance.CreditsRoot.gameObject.SetActive(true);
					FEMManager.Instance.TVScreen.gameObject.SetActive(false);
					FEMManager.Instance.CreditsRoot.transform.GetChild(0).transform.GetComponent<Credits>().ResetCamera();
					FEMManager.Instance.FTUERoot.gameObject.SetActive(false);
				}
				CameraManager.Instance.GetCameraByType(CameraManager.CameraType.Credits).gameObject.SetActive(false);
				break;

			case FTUEState.InitialPrompt:
				// A small positive time, so the first prompt plays on the first update after
				// Time.time passes it.
				m_stateTimer = 0.01f;
				m_index = 0;
				break;

			case FTUEState.FinishFTUE:
				PlayAudio(EndPractice2Audio_1);
				break;
		}

		CheckOptionsToEnable();
	}

	/// <summary>
	/// Nothing advances while a fade is running. ReadyForPractice, the practice states and
	/// End_Practice are not handled here; ReadyToStart and FinishedGame move them on.
	/// </summary>
	private void UpdateFTUEState()
	{
		if(!FadeManager.Instance.FinishedFading())
			return;

		switch(m_ftueState)
		{
			case FTUEState.None:
				break;

			case FTUEState.WaitForPrompt:
				if(FadeManager.Instance.FinishedFading())
				{
					if(GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend)
					{
						// Measured from the stamp SetFTUEState made when the state was entered.
						if(Time.time > m_stateTimer + TimeBeforeInitialPrompt)
						{
							MoveOntoNextState();
						}
					}
				}
				break;

			case FTUEState.InitialPrompt:
				if(FEMManager.Instance && FEMManager.Instance.CurrentOption == FEMManager.FEMOption.TV)
				{
					MoveOntoNextState();
				}
				else
				{
					// The prompt loop alternates: play a clip and set the timer to 0. Once the
					// audio stops, schedule the next clip. For example, a clip ending at t=30 with
					// a draw of 3.2 plays the next prompt at t=33.2.
					if(m_stateTimer > 0 && Time.time > m_stateTimer)
					{
						PlayAudio(PromptAudio[m_index]);
						m_index = (m_index + 1) % (PromptAudio.Length);
						m_stateTimer = 0;
					}
					
					if(FEMManager.Instance && FEMManager.Instance.TVAudioSource.isPlaying == false && m_stateTimer == 0)
					{
						m_stateTimer = Time.time + Random.Range(MinTimeBeforeNextPrompt,MaxTimeBeforeNextPrompt);
					}
				}
				break;

			case FTUEState.Welcome:
				// Plays the welcome and moves to ReadyForPractice in the same frame.
				PlayAudio(WelcomeFullGameAudio);
				MoveOntoNextState();
				break;

			case FTUEState.FinishFTUE:
				if(FEMManager.Instance.TVAudioSource.isPlaying == false)
				{
					if( m_playingAudioPart2 == false )
					{
						m_playingAudioPart2 = true;
						PlayAudio(EndPractice2Audio_2);
						break;
					}
					else
					{
						ProfileManager.Instance.FTUE = 0;
						ProfileManager.Instance.SaveProfileData();
						
						SetFTUEState(FTUEState.None);
						if(FEMManager.Instance)
						{
							FEMManager.Instance.EnableOption(FEMManager.FEMOption.Customise,true);
							FEMManager.Instance.EnableOption(FEMManager.FEMOption.Online,true);
							FEMManager.Instance.EnableOption(FEMManager.FEMOption.Race,true);
							FEMManager.Instance.EnableOption(FEMManager.FEMOption.Radio,true);
							FEMManager.Instance.EnableOption(FEMManager.FEMOption.Championship,true);
						}
					}
				}
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// m_ftueTargets exists only once Practice3 has started.
	/// </summary>
	public void HitBalloon()
	{
		m_ftueTargets.Hit();
	}

	/// <summary>
	/// The player list is cached on the first call. From ReadyForPractice the practice starts at
	/// once; otherwise the screen fades out over two seconds and Update continues afterwards.
	/// </summary>
	public void ReadyToStart()
	{
		if(m_playerList == null)
		{
			m_playerList = PlayerManager.Instance.GetPlayerList();
		}

		if(m_ftueState == FTUEState.ReadyForPractice)
		{
			m_waitForReadyToStart = false;
			ContinueWithStart();
		}
		else
		{
			m_waitForReadyToStart = true;
			FadeManager.Instance.FadeOut(2.0f);
		}
	}

	/// <summary>
	/// Advances one state, then sets up that practice. For example, ReadyForPractice becomes
	/// Practice1, which plays its voice and hides the AI cars. From End_Practice onward, the setup
	/// and fade-in are skipped.
	/// </summary>
	private void ContinueWithStart()
	{
		if(m_mainPlayer == null)
		{
			PlayerManager.Instance.GetHumanPlayer(ref m_mainPlayer);
		}

		m_waitForReadyToStart = false;

		MoveOntoNextState();

		if(m_ftueState < FTUEState.End_Practice)
		{
			Gameplay.Instance.ShowBoard();

			if(m_ftueState == FTUEState.Practice1)
			{
				m_mainPlayer.PlayAudio(Practice1_Audio);
				HideAICars(true);
			}
			else if(m_ftueState == FTUEState.Practice2)
			{
				m_mainPlayer.PlayAudio(Practice2_Audio);
				HideAICars(false);
			}
			else if(m_ftueState == FTUEState.Practice3)
			{
				m_mainPlayer.PlayAudio(Practice3_Audio);

				// The targets must exist before HideAICars, which hands them the human player in
				// Practice3.
				if(FTUETargets && m_ftueTargets == null)
				{
					Transform t = Instantiate(FTUETargets) as Transform;
					t.parent = Gameplay.Instance.SceneryRoot.transform;
					m_ftueTargets = t.GetComponent<FTUETargets>();
				}
				HideAICars(true);
			}
			else if(m_ftueState == FTUEState.Practice4)
			{
				m_mainPlayer.PlayAudio(Practice4_Audio);
				HideAICars(false);
			}
			FadeManager.Instance.FadeIn(2.0f);
		}
	}

	/// <summary>
	/// Puts every player back on its grid slot with zero velocity and reset waypoints. AI cars are
	/// deactivated when hide is true and reactivated otherwise. The human's start boost is reset,
	/// and when hiding the human is moved to grid slot 2 in Practice3, otherwise slot 0.
	/// </summary>
	private void HideAICars(bool hide)
	{
		for(int i = 0; i < m_playerList.Count; ++i)
		{
			m_playerList[i].transform.position = PlayerManager.Instance.GridStartPositions[m_playerList[i].NewGridPosition].transform.position;
			m_playerList[i].transform.rotation = PlayerManager.Instance.GridStartPositions[m_playerList[i].NewGridPosition].transform.rotation;
			m_playerList[i].GetComponent<Rigidbody>().velocity = Vector3.zero;
			m_playerList[i].ResetWayPoints();

			if(m_playerList[i].GetPlayerType() != Player.PlayerType.Human)
			{
				m_playerList[i].gameObject.SetActive(!hide);
			}
			else
			{
				m_playerList[i].GetComponent<KartUserControl>().ResetStartBoost();

				if(hide)
				{
					int index = (m_ftueState == FTUEState.Practice3) ? 2 : 0;
					m_playerList[i].transform.position = PlayerManager.Instance.GridStartPositions[index].transform.position;
					m_playerList[i].transform.rotation = PlayerManager.Instance.GridStartPositions[index].transform.rotation;
				}

				if(m_ftueState == FTUEState.Practice3)
				{
					// Practice3 gives the human a missile and registers it with the balloon
					// targets.
					m_playerList[i].GivePlayerWeapon(WeaponManager.WeaponType.Missile);
					m_ftueTargets.SetPlayer(m_playerList[i]);
				}
			}
		}
	}
}
