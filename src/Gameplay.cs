/*
 * Runs one race session: Awake loads the results scene additively, Start sets up the start
 * countdown and per-track state, and each Update walks a fade-in state machine, waits until the
 * needed players sit on the grid, runs the red, amber and green start lights, and handles the
 * finish, the timeout back to the front end and the wrong-way warning. m_raceStartTimer is the
 * shared clock: UpdateGridLights counts it down, RaceStarted reads it and ShowBoard rewinds it for
 * the FTUE flow. Other components reach the session through the static Instance to fire weapons,
 * hand players to the AI, remove network players and mark the race finished, which switches Update
 * to results handling. Network play adds a start delay and a kill timer driven by the master, and
 * LateUpdate clears client gameplay events each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Gameplay : MonoBehaviour {

	/// <summary>
	/// Update's start-up steps: Initialising waits for loading, FadeIn waits two seconds and then
	/// starts the fade, WaitForFade waits for the fade and the human's audio, and None means no
	/// start-up work remains.
	/// </summary>
	public enum GameplayState
	{
		None,
		Initialising,
		FadeIn,
		WaitForFade,
	};

	/// <summary>
	/// Set on the first frame the master sees results, so the 20 second kill timer is assigned once
	/// and later frames only forward it to the server.
	/// </summary>
	private bool			m_initKillGameTime			= false;
	private GameplayState 	m_gameplayState				= GameplayState.Initialising;
	/// <summary>
	/// Seconds left before the race starts; RaceStarted is true once it is at or below zero, and
	/// the grid lights change as it passes 2, 1 and 0.
	/// </summary>
	private float 			m_raceStartTimer			= 0f;
	/// <summary>
	/// Length of the light sequence; any part of m_raceStartTimer above this value is holding time
	/// before the red light.
	/// </summary>
	private float 			m_totalRaceStartTime		= 3f;
	private bool			m_inFinishMode				= false;
	[SerializeField] private GameObject 	WeaponPrefab				= null;
	[SerializeField] private GameObject 	MinePrefab					= null;
	/// <summary>
	/// x is applied along the player's forward axis and y along its up axis when placing
	/// forward-fired weapons, so the default puts them 0.8 above the kart.
	/// </summary>
	[SerializeField] private Vector2 		WeaponOffset				= new Vector2 (0.0f, 0.8f);
	/// <summary>
	/// All entries are switched together: UpdateGridLights and ShowBoard loop over every one, and
	/// the waiting board is parented to the first.
	/// </summary>
	public GridLights[]		GridLightObjects			= new GridLights[3];
	[SerializeField] private GameObject 	WrongWaySign				= null;
	private float 			m_wrongWayTime 				= 0f;
	/// <summary>
	/// Applied along the camera's forward axis despite the name, so the sign sits 10 units ahead of
	/// and 2 units above the camera.
	/// </summary>
	private float 			m_wrongWayOffsetX 			= 10f;
	private float 			m_wrongWayOffsetY 			= 2f;
	/// <summary>
	/// Rate in radians per second at which the flash phase advances; the sign's alpha is the
	/// absolute sine of that phase.
	/// </summary>
	private float 			m_wrongWayFlashTimer 		= 2f;
	/// <summary>
	/// Start reads index 1 as the level music, so at least two entries are expected;
	/// CleanUpEndOfRace destroys their game objects.
	/// </summary>
	[SerializeField] AudioSource[] 	LevelAudio					= null;
	/// <summary>
	/// Index 0 plays on the red and amber steps and index 1 on green.
	/// </summary>
	[SerializeField] AudioSource[] 	GridStartAudio				= new AudioSource[2];
	/// <summary>
	/// Cleared after all level audio is started for the first time, once players are ready and the
	/// fade is done.
	/// </summary>
	private bool 			m_playAllAudio				= true;
	public AudioClip FinalLapClip;
	/// <summary>
	/// False holds the grid lights at the FTUE practice start until the player accelerates.
	/// </summary>
	private bool			m_proceedWithGridLights		= true;
	[SerializeField] private MeshRenderer 		SkyboxGameObject			= null;
	[SerializeField] private GameObject 		SceneryRootObject			= null;
	public MeshRenderer		SceneryFloor				= null;
	[SerializeField] private GameObject 		WaitingForPlayersBoardObject= null;
	/// <summary>
	/// Online only: clients that are not the master wait for this before counting down
	/// m_onlineStartTimer.
	/// </summary>
	private bool 			m_onlineStartTimeSet		= false;
	private float 			m_onlineStartTimer			= 0.0f;
	private float 			m_loadingWaitTimer			= 0.0f;

	/// <summary>
	/// Claimed in Awake only when no live instance is held.
	/// </summary>
	public static Gameplay Instance = null;
	public List<Mine_Proximity> MineList						{ get; set;}
	public MeshRenderer 		SkyBox							{ get { return SkyboxGameObject; } }
	public GameObject 			SceneryRoot						{ get { return SceneryRootObject; } }
	public GameplayState 		GetGameplayState				() { return m_gameplayState; }
	public float 				KillGameTime					{ get; set; }
	public bool 				GoingWrongWay					{ get; set; }
	/// <summary>
	/// Time.time when Update first sees the countdown below zero; zero means not yet recorded, and
	/// ShowBoard clears it so it is recorded again.
	/// </summary>
	public float 				RaceStartTime					{ get; set; }
	public int 					ToxicRefCount					{ get; set; }
	/// <summary>
	/// Time.time on the frame the green light came on.
	/// </summary>
	public float				StartTimeOfRace					{ get; set; }

	/// <summary>
	/// Counts down 1.5 seconds of suspected wrong-way driving; zero means not armed.
	/// </summary>
	private float 				m_wrongWayTimer 				= 0f;

	private Player 				m_mainHumanPlayer 				= null;
	private VRWaypointCircuit 	m_circuitPath 					= null;
	private GameObject 			m_resultsRoot 					= null;
	private GameObject 			m_gameRoot 						= null;
	private GameObject 			m_waitingForPlayerBoard 		= null;

	public enum HitByType
	{
		None,
		NormalWeapon,
		Toxic,
		Shockwave,
	}

	// Use this for initialization
	void Awake()
	{
		// Only the first instance claims the singleton, but every instance still starts loading
		// the results scene.
		if( !Instance )
		{
			Instance = this;
		}

		StartCoroutine(LoadResults());
	}

	void Start () 
	{
		KillGameTime = 0f;
		// The master also clears the server-side kill timer, so the server starts from zero as
		// well.
		if( NetworkLogin.Instance && NetworkLogin.Instance.IsMasterPlayer() )
		{
			NetworkLogin.Instance.GetServer().SetKillGameTime(0f);
		}

		m_gameplayState = GameplayState.Initialising;
				
		string trackScene;
		// Without GameEntry the loaded level's own name selects the occlusion zones.
		if( GameEntry.Instance == null )
		{
			trackScene = Application.loadedLevelName;
		}
		else
		{
			trackScene = GameEntry.Instance.GetLoadedTrack().Scene;
		}
		GetOcclusionZoneManager().LoadOcclusionZones( trackScene );

		if( WrongWaySign != null )
		{
			WrongWaySign.SetActive(false);
		}

		m_circuitPath = FindObjectOfType<VRWaypointCircuit>();

		// Three start lengths: FTUE ready-for-practice uses 3 seconds with the lights held, a
		// joined room uses 3 seconds, and anything else adds GridHoldingTime for 3 + 5 = 8
		// seconds, the first 5 of which show no light.
		if( ( ProfileManager.Instance.FTUE == 1 ) &&
			FTUE.Instance &&
			FTUE.Instance.State == FTUE.FTUEState.ReadyForPractice )
		{
			m_raceStartTimer = m_totalRaceStartTime;
			m_proceedWithGridLights = false;
		}
		else if( NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom() )
		{
			m_raceStartTimer = m_totalRaceStartTime;
		}
		else
		{
			m_raceStartTimer = m_totalRaceStartTime + GridHoldingTime;
		}
		// Clears the wrong-way state and hides the sign before racing.
		ResetWrongWay();

		m_inFinishMode				= false;
		RaceStartTime				= 0f;
		ToxicRefCount				= 0;
		m_mainHumanPlayer			= null;
		MineList					= new List<Mine_Proximity>();

		if( GameEntry.Instance != null )
		{
			m_gameRoot = GameObject.Find( GameEntry.Instance.GameRootName );
		}

		if( WaitingForPlayersBoardObject )
		{
			// The board is only created in a joined room or the FTUE; otherwise
			// m_waitingForPlayerBoard stays null and Update's board checks skip it.
			if( ( NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom() ) ||
				( ProfileManager.Instance.FTUE == 1 ) )
			{
				m_waitingForPlayerBoard = Instantiate(WaitingForPlayersBoardObject) as GameObject;
				// Parented under the first grid light, so it sits 3 units below and 1.5 in front
				// of it, turned 180 degrees to face back.
				m_waitingForPlayerBoard.transform.parent 			= GridLightObjects[0].transform;
				m_waitingForPlayerBoard.transform.localPosition 	= new Vector3(0f, -3f, 1.5f);
				m_waitingForPlayerBoard.transform.localEulerAngles 	= new Vector3(0f, 180f, 0f);
				m_waitingForPlayerBoard.transform.localScale 		= Vector3.one;
				m_waitingForPlayerBoard.gameObject.SetActive(true);
			}
		}

		GameSystem.Instance.SetupLevelMusic(LevelAudio[1]);
	}

	void CheckKillGameTime()
	{
		// Only runs once any results screen is showing.
		if( ResultsManager.Instance != null && ResultsManager.Instance.AnyResultsShown() )
		{
			if( NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom() && NetworkLogin.Instance.IsMasterPlayer() )
			{
				// On the first frame the master starts a 20 second timer; on each later frame it
				// sends the remaining time plus 0.5 seconds to the server.
				if( m_initKillGameTime == false )
				{
					const float killGameTimer = 20f;
					KillGameTime = killGameTimer;
					m_initKillGameTime = true;
				}
				else
				{
					const float delayBuffer = 0.5f;
					NetworkLogin.Instance.GetServer().SetKillGameTime(KillGameTime+delayBuffer);
				}
			}
			// Every instance counts down whatever value KillGameTime holds; for example, 20
			// seconds at a 0.02 second step takes 1000 frames to go negative.
			if( KillGameTime > 0f )
			{
				KillGameTime -= GameTime.Instance.DeltaTime();
				if( KillGameTime < 0f )
				{
					// Only a human who has not finished is sent back: non-human players are
					// destroyed, the race is cleaned up as a quit, championship mode is ended, the
					// parent object is disabled and the front end is loaded.
					Player humanPlayer = null;
					if( PlayerManager.Instance.GetHumanPlayer(ref humanPlayer) )
					{
						if( humanPlayer.PlayerFinishState == Player.PlayerFinishedState.None )
						{
							PlayerManager.Instance.DestroyNonHumanPlayers();
							Instance.CleanUpEndOfRace(true);

							GameSystem.Instance.GetChampionshipMode().EndChampionshipMode();
							gameObject.transform.parent.gameObject.SetActive(false);

							GameEntry.Instance.LoadFEM();
						}
					}
				}
			}		
		}
	}


	// Update is called once per frame
	void Update () 
	{
		// The human player is fetched once per frame; the Initialising and WaitForFade steps rely
		// on it being present.
		Player humanPlayer = null;
		PlayerManager.Instance.GetHumanPlayer(ref humanPlayer);

		// Runs before the menu-state check, so the kill timer keeps counting even when the early
		// return below is taken.
		CheckKillGameTime();
		
		// Check main menu state
		if( GameEntry.Instance != null && GameEntry.Instance.GetCurrentState() != GameEntry.GameState.Game )
		{
			// Back in the front end, the additively loaded results hierarchy is destroyed once and
			// the finish flag dropped; nothing else runs while not in game.
			if( GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend && m_resultsRoot != null )
			{
				GameObject.Destroy( m_resultsRoot );
				m_resultsRoot = null;
			}
			m_inFinishMode = false;
			return;
		}

		if( m_gameplayState == GameplayState.Initialising )
		{
			if( GameEntry.Instance != null && !GameEntry.Instance.FinishedLoading() )
			{
				// still loading for some reason.... so go away until fin!
				return;
			}

			CameraManager.Instance.UpdateFollow(humanPlayer.gameObject);

			// Gives the session two seconds of game time after loading before the fade-in starts.
			m_loadingWaitTimer = GameTime.Instance.CurrentTime() + 2f;
			m_gameplayState = GameplayState.FadeIn;
		}
		else if( m_gameplayState == GameplayState.FadeIn )
		{
			// Give the game session time to buzz through its initialising
			if( GameTime.Instance.CurrentTime() > m_loadingWaitTimer )
			{
				GameSystem.Instance.ReducedPowerMode(false);
				GameSystem.Instance.ResetVRMode();

				if( ProfileManager.Instance.FTUE == 1 )
				{
					FTUE.Instance.ReadyToStart();
				}

				FadeManager.Instance.FadeIn();
				m_gameplayState = GameplayState.WaitForFade;
			}
		}
		else if( m_gameplayState == GameplayState.WaitForFade )
		{
			// Start-up ends only after both the fade and any audio the human player is playing
			// have finished.
			if( FadeManager.Instance.FinishedFading() && !humanPlayer.IsPlayingAudio() ) 
			{
				m_gameplayState = GameplayState.None;

				if( ( ProfileManager.Instance.FTUE == 1 ) &&
					( FTUE.Instance.State == FTUE.FTUEState.Practice1 ) &&
					( humanPlayer ) )
				{
					AudioSource snd = humanPlayer.GetComponent<AudioSource>();
					snd.clip = FTUE.Instance.StartYourEngines;
					snd.Play();
				}
			}
		}

		// While the countdown runs, the lights advance only once enough players are placed on the
		// grid.
		if( m_raceStartTimer >= 0f )
		{
			List<Player> playerList = PlayerManager.Instance.GetPlayerList();
			int playerReadyCount = 0;
			// Offline the whole player list must be ready; in a room with a positive player count,
			// that count is required instead.
			int requiredCount = playerList.Count;
			if( NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom() && NetworkLogin.Instance.GetRoomPlayerCount() > 0 )
			{
				requiredCount = NetworkLogin.Instance.GetRoomPlayerCount();
			}
			// The loop stops at the first player not yet placed, and null entries are passed over
			// as if ready. If the room expects more players than the list holds, the loop is
			// skipped and the count stays 0, so 4 expected with 3 listed keeps waiting.
			if( requiredCount <= playerList.Count )
			{
				for( playerReadyCount = 0; playerReadyCount < requiredCount; playerReadyCount++ )
				{
					if( playerList[playerReadyCount] != null )
					{
						if( playerList[playerReadyCount].PlacedOnGrid() == false )
						{
							break;
						}
					}
				}
			}

			if( playerReadyCount == requiredCount ) // If we have enough players
			{
				// Hide the "loading" board
				if( m_waitingForPlayerBoard )
				{
					// In the FTUE the board is hidden only once the countdown has dropped below 3
					// seconds.
					if( ( NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom() ) ||
						( ProfileManager.Instance.FTUE == 1 && m_raceStartTimer < m_totalRaceStartTime ) )
					{
						m_waitingForPlayerBoard.GetComponent<WaitingForPlayersBoard>().HideBoard();
					}
				}

				UpdateGridLights();
				// Level audio starts once, when players are ready and the fade has finished;
				// sources already playing are left alone.
				if( m_playAllAudio && FadeManager.Instance && FadeManager.Instance.FinishedFading() )
				{
					if(LevelAudio != null && LevelAudio.Length > 0)
					{
						for(int i=0; i<LevelAudio.Length; i++)
						{
							if(!LevelAudio[i].isPlaying)
							{
								LevelAudio[i].Play();
							}
						}
					}

					m_playAllAudio = false;
				}
			}
			else if( m_waitingForPlayerBoard && NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom() )
			{
				// Show the "loading" board
				m_waitingForPlayerBoard.GetComponent<WaitingForPlayersBoard>().ShowBoard();
			}
		}
		else if( RaceStartTime == 0f )
		{
			RaceStartTime = Time.time;
		}

		if( RaceFinished() == true )
		{
			// On finish, the first frame only stores the human as main player; a later frame with
			// the results scenery still hidden and the fade done runs cleanup, which shows the
			// scenery, so the branch does not run again while it stays shown.
			if( GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game ) // Make sure we weren't in the FE when we got here
			{
				if( humanPlayer && m_mainHumanPlayer == null )
				{
					m_mainHumanPlayer = humanPlayer;
				}
				else if( ResultsManager.Instance && 
						 ResultsManager.Instance.GetResultsScenery != null && 
						 ResultsManager.Instance.GetResultsScenery.activeSelf == false &&
						 FadeManager.Instance.FinishedFading() )
				{
					CleanUpEndOfRace(false);
				}
			}
		}
		else if( ( GameEntry.Instance != null && GameEntry.Instance.IsLoading() ) && FadeManager.Instance.GetFadeAlpha() == 1.0f )
		{	// If we are loading, clean up end of race
			CleanUpEndOfRace(true);
		}

		// Before the start, and with no results active, level music is held at 0.2 volume each
		// frame.
		if( RaceStarted() == false )
		{
			if( ResultsManager.Instance == null || 
				ResultsManager.Instance.ResultsActive() == false )
			{
				for(int i=0; i<LevelAudio.Length; i++)
				{
					if(LevelAudio[i] != null)
					{			
						if( LevelAudio[i].GetComponent<GameMusic2D>() )
						{
							LevelAudio[i].GetComponent<GameMusic2D>().OverrideDefaultVolume( 0.2f );
						}
					}
				}
			}
		}

		CheckForWrongWay();
	}

	void LateUpdate()
	{
		// Reset any network events on the client
		if(NetworkLogin.Instance != null)
		{
			// LateUpdate runs after every Update in the frame, so client gameplay events are
			// cleared once this frame's Update calls have read them.
			NetworkLogin.Instance.GetClient().ResetGameplayEvents();
		}
	}

	/// <summary>
	/// quitting true skips showing the results scenery; in both cases force feedback is reset,
	/// weapons are repooled and the level audio objects are destroyed.
	/// </summary>
	public void CleanUpEndOfRace(bool quitting)
	{
		if( ForceFeedback.Instance )
		{
			ForceFeedback.Instance.ResetFeedback();
		}

		if(!quitting)
		{
			ResultsManager.Instance.GetResultsScenery.SetActive(true);
		}

		WeaponManager.Instance.RepoolAllObjects();

		if(LevelAudio != null && LevelAudio.Length > 0)
		{
			for(int i=0; i<LevelAudio.Length; i++)
			{
				if( LevelAudio[i] )
				{
					Destroy( LevelAudio[i].gameObject );
				}
			}
		}
	}

	/// <summary>
	/// Turns on the replay system and picks its target: the given player, who is handed to the AI
	/// if human, or else the first entry in the player list, which must then be non-empty.
	/// </summary>
	public void EnableReplay(Player mainPlayer = null)
	{
		ReplaySystem.Instance.enabled = true;

		if(mainPlayer != null)
		{
			ReplaySystem.Instance.SetTarget( mainPlayer.gameObject );
			if( mainPlayer.GetPlayerType() == Player.PlayerType.Human )
			{
				SetPlayerToAI(mainPlayer);
			}
		}
		else
		{
			// Choose 1st player
			ReplaySystem.Instance.SetTarget( PlayerManager.Instance.GetPlayerList()[0].gameObject );
		}
	}

	/// <summary>
	/// Added to the countdown in Start for races outside a room and the FTUE, giving 5 seconds on
	/// the grid before the lights start.
	/// </summary>
	private float GridHoldingTime = 5f;

	public bool RaceStarted()
	{
		// True from the frame the countdown reaches zero, including the exact-zero frame on which
		// Update still runs the grid branch.
		return m_raceStartTimer <= 0f;
	}

	public bool RaceFinished()
	{
		return m_inFinishMode;
	}

	public float PreRaceStartTimer()
	{
		return m_raceStartTimer;
	}

	/// <summary>
	/// Sets the flag Update checks for results handling, starts a 2 second fade out and asks the
	/// server, if there is one, for an immediate network update.
	/// </summary>
	public void SetRaceFinished()
	{
		m_inFinishMode = true;
		FadeManager.Instance.FadeOut( 2f );

		if( NetworkLogin.Instance != null )
		{
			NetworkLogin.Instance.GetServer().ForceNetworkUpdate();
		}
	}

	public void Horn(Player player)
	{
		ProfileManager.PlayerData playerData = ProfileManager.Instance.GetPlayerData( player.LocalPlayerIndex );
		// The player's stored horn index selects the horn sound from the customisation data.
		player.SetHornClip( GameSystem.Instance.GetHornCustomisation().HornDataDescription[playerData.m_hornIndex].HornSFX );
	}

	public void FireWeapon(Player player, Player target, WeaponManager.WeaponType weaponType)
	{
		// Get outta here if nothing to shoot
		if( WeaponPrefab == null  || MinePrefab == null )
		{
			return;
		}

		if( ResultsManager.Instance != null && ResultsManager.Instance.ResultsActive() )
		{
			return;
		}

		if( player.PlayerFinishState != Player.PlayerFinishedState.None )
		{
			return;
		}

		if( RaceFinished() )
		{
			return;
		}

		// Forward-fired weapons start at the kart, offset by WeaponOffset; the default (0, 0.8)
		// puts a missile 0.8 above the kart, and a bombhead another 2 higher, at 2.8.
		if( weaponType == WeaponManager.WeaponType.Missile || 
			weaponType == WeaponManager.WeaponType.Reverse || 
			weaponType == WeaponManager.WeaponType.Bombhead )
		{
			Vector3 firePosition = player.transform.position;
			firePosition += player.transform.forward * WeaponOffset.x;
			firePosition += player.transform.up * WeaponOffset.y;

			GameObject weaponGO = null;
			if( weaponType == WeaponManager.WeaponType.Missile )
			{
				weaponGO = GetWeaponManager().GetMissile();
				weaponGO.GetComponent<WeaponFiring>().SetPlayer( player, target );
			}
			else if( weaponType == WeaponManager.WeaponType.Reverse )
			{
				weaponGO = GetWeaponManager().GetReverse();
				weaponGO.GetComponent<WeaponFiring>().SetPlayer( player, target );
			}
			else if( weaponType == WeaponManager.WeaponType.Bombhead )
			{
				weaponGO = GetWeaponManager().GetBombhead();
				weaponGO.GetComponent<BombheadWeapon>().SetPlayer( player, target );
				firePosition += player.transform.up * 2f;
			}
			weaponGO.transform.position = firePosition;
			weaponGO.transform.rotation = Quaternion.identity;
			if( m_gameRoot )
			{
				weaponGO.transform.parent = m_gameRoot.transform;
			}
		}
		else if( weaponType == WeaponManager.WeaponType.Mine )
		{
			// Mines and stingers are dropped at the kart's x and z, with y forced to 0.
			Vector3 firePosition = new Vector3( player.transform.position.x, 0.0f, player.transform.position.z );
			GameObject weaponGO = GetWeaponManager().GetMine();
			weaponGO.transform.position = firePosition;
			weaponGO.transform.rotation = Quaternion.identity;
			weaponGO.GetComponent<Mine_Proximity>().SetPlayer(player);
			// Each mine is tracked in MineList, which Start recreates empty.
			MineList.Add( weaponGO.GetComponent<Mine_Proximity>() );
			if( m_gameRoot )
			{
				weaponGO.transform.parent = m_gameRoot.transform;
			}
		}
		else if( weaponType == WeaponManager.WeaponType.Stinger )
		{
			Vector3 firePosition = new Vector3( player.transform.position.x, 0.0f, player.transform.position.z );
			GameObject weaponGO = WeaponManager.Instance.GetStinger();
			weaponGO.transform.position = firePosition;
			weaponGO.transform.rotation = Quaternion.identity;
			weaponGO.GetComponent<StingerWeapon>().SetPlayer(player);
			if( m_gameRoot )
			{
				weaponGO.transform.parent = m_gameRoot.transform;
			}

		}
		else if( weaponType == WeaponManager.WeaponType.Toxic )
		{
			// Toxic, shield, nitro, portal, bees and shockwave get no position here; they are only
			// bound to the player and parented under the game root.
			GameObject weaponGO = WeaponManager.Instance.GetToxic();
			weaponGO.GetComponent<ToxicWeapon>().SetPlayer(player);
			if( m_gameRoot )
			{
				weaponGO.transform.parent = m_gameRoot.transform;
			}
			WeaponManager.Instance.PlayToxicFireAudio();
		}
		else if( weaponType == WeaponManager.WeaponType.Shield )
		{
			GameObject weaponGO = WeaponManager.Instance.GetShield();
			weaponGO.GetComponent<ShieldWeapon>().SetPlayer(player);
			if( m_gameRoot )
			{
				weaponGO.transform.parent = m_gameRoot.transform;
			}

		}
		else if( weaponType == WeaponManager.WeaponType.Nitro )
		{
			GameObject weaponGO = WeaponManager.Instance.GetNitro();
			weaponGO.GetComponent<NitroWeapon>().SetPlayer(player);
			if( m_gameRoot )
			{
				weaponGO.transform.parent = m_gameRoot.transform;
			}
		}
		else if( weaponType == WeaponManager.WeaponType.Portal )
		{
			GameObject weaponGO = WeaponManager.Instance.GetPortal();
			weaponGO.GetComponent<PortalWeapon>().SetPlayer(player);
			if( m_gameRoot )
			{
				weaponGO.transform.parent = m_gameRoot.transform;
			}
		}
		else if( weaponType == WeaponManager.WeaponType.Bees )
		{
			GameObject weaponGO = WeaponManager.Instance.GetBeehive();
			weaponGO.GetComponent<BeeWeapon>().SetPlayer(player, target);
			if( m_gameRoot )
			{
				weaponGO.transform.parent = m_gameRoot.transform;
			}
		}
		else if( weaponType == WeaponManager.WeaponType.Shockwave )
		{
			GameObject weaponGO = WeaponManager.Instance.GetShockwave();
			weaponGO.GetComponent<ShockwaveWeapon>().SetPlayer(player);
			if( m_gameRoot )
			{
				weaponGO.transform.parent = m_gameRoot.transform;
			}
		}

		// Put pickup away ready for next time
		player.EnableWeapon(false);
	}

	public WeaponManager GetWeaponManager()
	{
		return WeaponManager.Instance;
	}

	public VRWaypointCircuit GetCircuitPath()
	{
		return m_circuitPath;
	}

	public Player GetMainHumanPlayer()
	{
		return m_mainHumanPlayer;
	}

	public void SetPlayerToAI( Player player )
	{
		// Switching the type, assigning the circuit and enabling the self-righting, AI, progress
		// and kart controller components together hand the kart fully to the AI.
		player.SetPlayerType( Player.PlayerType.AI );
		AssignAICircuit( player );

		player.GetComponent<KartSelfRighting>().enabled = true;
		player.GetComponent<VRCarAIControl>().enabled = true;
		player.GetComponent<VRWaypointProgressTracker>().enabled = true;
		player.GetComponent<KartController>().enabled = true;
	}

	public void AssignAICircuit(Player player)
	{
		if( m_circuitPath )
		{
			player.SetAITarget( m_circuitPath );
			// The AI kart's top speed is capped to the replay speed setting; without a circuit,
			// neither the target nor the cap is set.
			player.GetComponent<KartController>().OverrideMaxSpeed( ReplaySystem.Instance.PlayerCarSpeedForReplay );
		}
	}

	public void SnapPlayerOnTrack(Player mainPlayer) 
	{
		Vector3 dirToNext		= Vector3.zero;
		// The kart is first placed at route distance 0 so the AI control chooses its destination
		// from the start of the circuit; it is then moved there and turned to face opposite
		// dirToNext.
		Vector3 centerPos		= m_circuitPath.GetRoutePosition( 0f );

		mainPlayer.transform.position 	= centerPos;
		Vector3 centrePos 				= mainPlayer.GetComponent<VRCarAIControl>().ChooseDestinationPath( ref dirToNext );
		mainPlayer.transform.position	= centrePos;
		mainPlayer.transform.LookAt( centrePos-dirToNext );
	}

	public void HumanPlayerLeft()
	{
		// Change the player to bot
		Player humanPlayer = null;
		// The human's seat is flagged as having left the room before the AI takes over the kart.
		if( PlayerManager.Instance.GetHumanPlayer( ref humanPlayer ) )
		{
			NetworkLogin.Instance.GetClient().SetCharacterListEvent( humanPlayer.SeatIndex, NetworkClient.EventMask.LeftRoom );
			SetPlayerToAI( humanPlayer );
		}
	}

	public void RemoveNetworkPlayer( int onlinePlayerID )
	{
		// The connection's player is matched against the list; the first match is handed to the
		// AI, its connection removed and its seat's character list reset. No match changes
		// nothing.
		Player player				= NetworkLogin.Instance.GetServer().GetPlayerConnection( onlinePlayerID );
		List<Player> playerList 	= PlayerManager.Instance.GetPlayerList();
		foreach (Player currentPlayer in playerList) 
		{
			if (currentPlayer != null && currentPlayer == player)
			{
				SetPlayerToAI( currentPlayer );
				NetworkLogin.Instance.GetServer().RemovePlayerConnection( onlinePlayerID );

				NetworkLogin.Instance.GetClient().ResetCharacterList( currentPlayer.SeatIndex );
				break;
			}
		}
	}

	public OcclusionZoneManager GetOcclusionZoneManager()
	{
		return GetComponent<OcclusionZoneManager>();
	}

	public void SetStartTime( float startTime )
	{
		// The master calls this locally with 2 seconds; the flag lets other clients leave their
		// wait in UpdateGridLights.
		m_onlineStartTimer	= startTime;
		m_onlineStartTimeSet	= true;
	}

	void UpdateGridLights()
	{
		Player humanPlayer = null;
		PlayerManager.Instance.GetHumanPlayer( ref humanPlayer );

		// While the human player's audio plays in the FTUE, the countdown is paused.
		if( ( ProfileManager.Instance.FTUE == 1 ) && 
			( humanPlayer.IsPlayingAudio() ) )
		{
			return;
		}

		if( m_proceedWithGridLights == false )
		{
			// Held lights resume when the FTUE is in Practice1 and the player presses acceleration
			// above 0.25; the board is hidden at the same time.
			if( ( ProfileManager.Instance.FTUE == 1 ) && 
				( FTUE.Instance.State == FTUE.FTUEState.Practice1 ) && 
				( humanPlayer ) &&
				( humanPlayer.GetComponent<KartUserControl>().GetAcceleration() > 0.25f )  )
			{
				m_proceedWithGridLights = true;

				if( m_waitingForPlayerBoard )
				{
					m_waitingForPlayerBoard.GetComponent<WaitingForPlayersBoard>().HideBoard();
				}
			}
			return;
		}

		// Online, the master publishes a 2 second delay and applies it locally; other clients
		// return until it arrives, then every client counts that delay down before the lights
		// advance.
		if( NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom() )
		{
			if( m_onlineStartTimeSet == false )
			{
				if( NetworkLogin.Instance.IsMasterPlayer() )
				{
					NetworkLogin.Instance.GetServer().SetStartTime(2f);
					SetStartTime(2);
				}
				else
				{
					return;
				}
			}

			if( m_onlineStartTimer > 0 )
			{
				m_onlineStartTimer -= GameTime.Instance.DeltaTime();
				return;
			}
		}

		float fromValue	= 0f;
		float toValue 	= 0f;
		
		// fromValue and toValue are the elapsed light time before and after this frame's step, so
		// a light changes only on the frame that crosses its mark. For example, a timer going from
		// 2.01 to 1.99 gives 0.99 to 1.01, crossing 1 and turning on red; crossing 2 gives amber
		// and crossing 3 gives green.
		fromValue = m_totalRaceStartTime - m_raceStartTimer;
		m_raceStartTimer -= GameTime.Instance.DeltaTime();
		toValue = m_totalRaceStartTime - m_raceStartTimer;

		// Green is tested first, so if one frame's step crosses several marks only the latest
		// light in the sequence is shown.
		if( fromValue < m_totalRaceStartTime &&
			toValue >= m_totalRaceStartTime )
		{
			for( int i = 0; i < GridLightObjects.Length; ++i )
			{
				GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Green, true );
				GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Red, false );
				GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Amber, false );
			}

			GridStartAudio[1].Play();

			StartTimeOfRace = Time.time;
		}
		else if( fromValue < m_totalRaceStartTime-1.0f &&
					toValue >= m_totalRaceStartTime-1.0f)
		{
			for( int i = 0; i < GridLightObjects.Length; ++i )
			{
				GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Amber, true );
				GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Red, false );
				GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Green, false );
			}

			GridStartAudio[0].Play();
		}
		else if( fromValue < m_totalRaceStartTime-2.0f &&
					toValue >= m_totalRaceStartTime-2.0f)
		{
			for( int i = 0; i < GridLightObjects.Length; ++i )
			{
				GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Red, true );
				GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Amber, false );
				GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Green, false );
			}

			GridStartAudio[0].Play();
		}
	}
	void CheckForWrongWay()
	{
		Player humanPlayer = null;
		if( !PlayerManager.Instance.GetHumanPlayer(ref humanPlayer) )
		{
			return;
		}

		if( WrongWaySign == null )
		{
			return;
		}

		// First, test for obviously wrong way by checking for negative dir on circuit path
		if( ( humanPlayer.LastPointOnTrack(false) > humanPlayer.PointOnTrack(false) ) &&
			(Vector3.Angle(humanPlayer.transform.forward, humanPlayer.ClosestDirOnTrack) > 120f) &&
			(m_wrongWayTimer == 0))
		{
			m_wrongWayTimer = 1.5f;
		}

		// Once armed, the timer runs out whatever the later progress, then sets GoingWrongWay.
		if( m_wrongWayTimer > 0f )
		{
			m_wrongWayTimer -= GameTime.Instance.DeltaTime();
			if( m_wrongWayTimer <= 0f )
			{
				GoingWrongWay			= true;
				m_wrongWayTimer 		= 0f;
			}
		}
		
		if( GoingWrongWay == true )
		{
			// Any forward progress clears the warning; otherwise the sign is kept in front of the
			// current camera.
			if( humanPlayer.PointOnTrack(false) > humanPlayer.LastPointOnTrack(false) )
			{
				ResetWrongWay();
			}
			else
			{
				if( WrongWaySign.activeInHierarchy == false )
				{
					WrongWaySign.SetActive(true);
				}

				Transform cameraTrans		= CameraManager.Instance.GetCurrentCamera().transform;
				WrongWaySign.transform.position 	= cameraTrans.position + (cameraTrans.forward * m_wrongWayOffsetX) + (cameraTrans.up * m_wrongWayOffsetY);
				WrongWaySign.transform.rotation 	= cameraTrans.rotation;
				
				// The phase wraps at 2π, and the absolute sine repeats every π, so at the default
				// rate of 2 the sign pulses every π/2, about 1.57 seconds.
				m_wrongWayTime += (m_wrongWayFlashTimer * GameTime.Instance.DeltaTime());
				m_wrongWayTime = m_wrongWayTime % (Mathf.PI * 2f);
				
				Color alphaChange		= WrongWaySign.GetComponent<Renderer>().material.color;
				alphaChange.a 			= Mathf.Abs(Mathf.Sin(m_wrongWayTime));
				WrongWaySign.GetComponent<Renderer>().material.color 	= alphaChange;
			}
		}
	}

	public void ResetWrongWay()
	{
		GoingWrongWay			= false;
		m_wrongWayTimer 		= 0.0f;

		if( WrongWaySign != null )
		{
			WrongWaySign.SetActive(false);
		}
	}

	IEnumerator LoadResults()
	{
		// Loads the Results scene additively alongside the track, then parents its root under this
		// object and hides the results scenery until the race ends.
		AsyncOperation async = Application.LoadLevelAdditiveAsync("Results");
		yield return async;
		
		m_resultsRoot = GameObject.Find("ResultsRoot");
		if( m_resultsRoot )
		{
			m_resultsRoot.transform.parent = gameObject.transform;
			if( ResultsManager.Instance && ResultsManager.Instance.GetResultsScenery )
			{
				ResultsManager.Instance.GetResultsScenery.SetActive(false);
			}
		}
	}

	// Continue FTUE
	public void ShowBoard()
	{
		// This assumes the board was created, so it applies only in a room or the FTUE.
		m_waitingForPlayerBoard.gameObject.SetActive(true);
		m_waitingForPlayerBoard.GetComponent<WaitingForPlayersBoard>().ShowBoard();

		if( ProfileManager.Instance.FTUE == 1 )
		{
			// In the FTUE the countdown is rewound to 5 seconds and the start time cleared, so
			// RaceStarted is false again and red comes on after 3 seconds of countdown.
			m_raceStartTimer = m_totalRaceStartTime + 2f;
			RaceStartTime = 0f;
		}

		// All lights go out so the sequence starts from dark.
		for( int i = 0; i < GridLightObjects.Length; ++i )
		{
			GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Red, false );
			GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Amber, false );
			GridLightObjects[i].GetComponent<GridLights>().EnableLight( GridLights.LightColour.Green, false );
		}
	}
}
