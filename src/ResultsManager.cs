/*
 * Runs the end-of-race results screen. Once the race is finished, each frame it moves players
 * marked ReadyForResults into results, orders them by total lap time onto grid positions and
 * awards championship points. Update calls CheckForFinishedPlayers, which calls
 * UpdateFinishPositions, and then UpdateResults, which counts down and steps through the exit
 * states None, WaitingToFade and Fading. On exit it either returns to the front end with a replay
 * kart or, mid-championship, loads the next track after a one-second camera pause. A first-time
 * tutorial profile skips the screen and loads the front end at once.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine;

public class ResultsManager : MonoBehaviour {

	/// <summary>
	/// Sorts ascending by LapDataEntry.totalTime, so the fastest total time comes first; CompareTo
	/// expects obj to be another FinishOrderData with its player set.
	/// </summary>
	public class FinishOrderData : System.IComparable {
		public Player player;
		public int CompareTo(object obj)
		{
			FinishOrderData other = obj as FinishOrderData;
			Player.LapData otherLapData = other.player.LapDataEntry;
			Player.LapData lapData = player.LapDataEntry;
			return lapData.totalTime.CompareTo(otherLapData.totalTime);
		}
	}
	public static ResultsManager Instance = null;
	[SerializeField] float ResultsTime = 6.0f; // How long to we show for
	[SerializeField] float TimeOut = 20.0f; // How many seconds to drag on if nobody has ended
	[SerializeField] Locator[] GridPositions = null;
	[SerializeField] ResultsTimer Timer = null;
	[SerializeField] GameObject ResultsScenery = null;
	[SerializeField] GameObject WinnerTrophy = null;
	[SerializeField] GameObject GreenlightRoot;
	public GameObject GetResultsScenery {
		get { return ResultsScenery; }
	}
	[SerializeField] Vector3 WinnerTrophyOffset = Vector3.up;
	[SerializeField] Vector3 HumanPlayerOffset = new Vector3(0.0f, -2.5f, 8.0f);
	/// <summary>
	/// Points for the next position to be scored; it drops by one after each award, so the first
	/// scored gets 10, the next 9, and so on.
	/// </summary>
	int m_championPointsToAdd = 10;
	float m_resultsTimer;
	float m_resultsDelayTime = 2.0f; 
	float m_loadingTimer = 0.0f;
	/// <summary>
	/// Bit i marks that finish position i has already been given points; the index is masked with
	/// &amp; 31 so the shift stays within an int.
	/// </summary>
	int m_pointsAddedToPlayerMask;
	bool m_playedFanFare = false;
	/// <summary>
	/// Per finish position, whether the kart there has been revealed with a puff; eight slots,
	/// cleared by arrival count and set by sorted index.
	/// </summary>
	bool[] m_playerInPosition = new bool[8];
	AudioSource m_audioSource;
	enum ExitResultsState
	{
		None,
		WaitingToFade,
		Fading,
		Wait,
	}

	ExitResultsState m_exitState;
	/// <summary>
	/// Time.time when the human entered results; offline, the countdown only starts TimeOut seconds
	/// after this.
	/// </summary>
	float m_resultsTimeOutTimer;
	bool m_playerFinished;
	public bool ResultsActive()
	{
		// Results count as active while the countdown is nonzero; OnDisable and the front-end exit
		// set it back to 0.
		return (m_resultsTimer != 0.0f);
	}
	public void SetWinner(Player winner)
	{
		// Puts the trophy at the winner plus WinnerTrophyOffset, with HumanPlayerOffset added for
		// a human winner, hands that local position to RotateAndBob as its base and plays the
		// championship fanfare; without a trophy only the winner is stored.
		m_winningPlayer = winner;
		if (WinnerTrophy != null)
		{
			if (!WinnerTrophy.activeSelf)
			{
				WinnerTrophy.SetActive(true);
			}
			WinnerTrophy.transform.position = m_winningPlayer.transform.position;
			WinnerTrophy.transform.position += WinnerTrophyOffset;
			if (m_winningPlayer.GetPlayerType() == Player.PlayerType.Human)
			{
				WinnerTrophy.transform.position += HumanPlayerOffset;
			}
			WinnerTrophy.GetComponent<RotateAndBob>().OverridePosition(WinnerTrophy.transform.localPosition);
			m_audioSource.clip = GameSystem.Instance.ChampionshipFanfareClip;
			m_audioSource.Play();
	
		}
	}
	int m_numResultsShown = 0;
	public void ResultsShown()
	{
		++m_numResultsShown;
	}
	public bool AnyResultsShown()
	{
		return m_numResultsShown > 0;
	}

	private void Awake()
	{
		if (!Instance)
		{
			Instance = this;
		}
	}
	
	// Use this for initialization
	void Start () {
		// Caches the first non-null human in the player list for the later finish checks.
		m_audioSource = GetComponent<AudioSource>();
		if (PlayerManager.Instance != null)
		{
			List<Player> playerList = PlayerManager.Instance.GetPlayerList();
			for (int index = 0; index < playerList.Count; index++)
			{
				Player player = playerList[index];
				if (player == null)
				{
					continue;
				}
				if (player.GetPlayerType() == Player.PlayerType.Human)
				{
					m_humanPlayer = player;
					break;
				}
			}
		}
	}

	void Update()
	{
		if (m_greenlightEnabled)
		{
			m_humanPlayer.transform.rotation = Quaternion.identity;
			return;
		}
		
		// While m_loadingTimer holds a time one second ahead, set just before the next
		// championship track loads, nothing else runs.
		if (Time.time < m_loadingTimer)
		{
			return;
		}
		
		CheckForFinishedPlayers();
		
		UpdateResults();
	}
	
	void CheckForFinishedPlayers()
	{
		if (PlayerManager.Instance == null)
		{
			return;
		}
		
		if (Gameplay.Instance != null && !Gameplay.Instance.RaceFinished())
		{
			return;
		}

		// If we are waiting for the human player to end we might need to wait for him to finish fading first
		if (m_humanPlayer != null)
		{
			// No one is moved into results until the human has at least started finishing.
			if (m_humanPlayer.PlayerFinishState == Player.PlayerFinishedState.None)
			{
				return;
			}
			if (m_humanPlayer.PlayerFinishState == Player.PlayerFinishedState.ReadyForResults && !FadeManager.Instance.FinishedFading())
			{
				return;
			}
		}
		
		m_playerList = PlayerManager.Instance.GetPlayerList();
		for (int index = 0; index < m_playerList.Count; ++index)
		{
			Player player = m_playerList[index];
			if (player == null)
			{
				continue;
			}
			if (player.PlayerFinishState == Player.PlayerFinishedState.InResults)
			{
				// Players already in results are held at their grid slot's rotation with zero
				// velocity each frame.
				player.transform.rotation = GridPositions[player.FinalPosition].transform.rotation;
				player.rigidbody.velocity = Vector3.zero;
				continue;
			}
			if (player.PlayerFinishState != Player.PlayerFinishedState.ReadyForResults)
			{
				continue;
			}
			// The arrival count is only a provisional position; UpdateFinishPositions replaces it
			// with the time-sorted index.
			player.FinalPosition = m_totalFinishedPlayers;
			player.rigidbody.isKinematic = false;
			player.rigidbody.detectCollisions = false;
			player.rigidbody.velocity = Vector3.zero;
			player.rigidbody.useGravity = false;
			player.PlayerFinishState = Player.PlayerFinishedState.InResults;
			
			player.StopExhaust();
			player.ForceEffectsOff();
			m_playerInPosition[m_totalFinishedPlayers] = false;
			player.DisableNameBadge();

			++m_totalFinishedPlayers;
			if (player.GetPlayerType() == Player.PlayerType.Human)
			{
				if (NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom())
				{
					NetworkLogin.Instance.GetServer().SetGameplayEvent(player.SeatIndex, NetworkClient.GameplayEvent.ShowingResults);
				}
				++m_numResultsShown;

				// In the first-time tutorial the results screen is skipped: this object is
				// disabled, a replay kart is set up and the front end is loaded straight away.
				if (FTUE.Instance && ProfileManager.Instance.FTUE == 1)
				{
					m_resultsTimer = 0.0f;
					gameObject.SetActive(false);
					PlayerManager.Instance.DestroyNonHumanPlayers();
					
					Player replayPlayer = PlayerManager.Instance.AddReplayKart();
					Gameplay.Instance.EnableReplay(replayPlayer);
					
					Gameplay.Instance.CleanUpEndOfRace(true);
					
					CameraManager.Instance.SetNearClip(0.05F);
					CameraManager.Instance.SetFarClip(1.0F);
					
					GameSystem.Instance.GetChampionshipMode().EndChampionshipMode();
					
					transform.parent.gameObject.SetActive(false);
					GameEntry.Instance.LoadFEM();
				}
				else
				{
					// Otherwise sky, scenery, floor and grid lights are hidden, the screen fades
					// in, and the countdown starts at ResultsTime.
					GameSystem.Instance.ReducedPowerMode(true);
					if (Gameplay.Instance.SkyBox)
					{
						Gameplay.Instance.SkyBox.gameObject.SetActive(false);
					}
					if (Gameplay.Instance.SceneryRoot)
					{
						Gameplay.Instance.SceneryRoot.SetActive(false);
					}
					if (Gameplay.Instance.SceneryFloor)
					{
						Gameplay.Instance.SceneryFloor.enabled = false;
					}
					Gameplay.Instance.GridLightObjects[0].transform.parent.gameObject.SetActive(false);
					FadeManager.Instance.FadeIn();

					m_resultsTimeOutTimer = Time.time;
					m_playerFinished = true;
					player.GetComponent<KartDashboard>().ResetPickups();
					m_resultsTimer = ResultsTime;
				}
			}
			else
			{
				// Give all other cars no controls and don't track them
				player.GetComponent<VRCarAIControl>().enabled = false;
				player.GetComponent<VRWaypointProgressTracker>().enabled = false;
			}
		}

		// Provide a brief delay after finishing before dropping the screen
		if (m_resultsDelayTime > 0.0f && m_humanPlayer.PlayerFinishState == Player.PlayerFinishedState.InResults)
		{
			// With the default 2 seconds, the fade-in fires on the first frame the remaining delay
			// reaches zero or below, after which the delay stops counting.
			m_resultsDelayTime -= GameTime.Instance.DeltaTime();
			if (m_resultsDelayTime <= 0.0f)
			{
				FadeManager.Instance.FadeIn();
			}
		}
		UpdateFinishPositions();
	}

	void UpdateFinishPositions()
	{
		// Tutorial runs keep the arrival order and award no points.
		if (ProfileManager.Instance.FTUE == 1)
		{
			return;
		}
		// Check the finished players for their position
		List<FinishOrderData> finishOrder = new List<FinishOrderData>();

		for (int index = 0; index < m_playerList.Count; ++index)
		{
			Player player = m_playerList[index];
			if (player && player.PlayerFinishState == Player.PlayerFinishedState.InResults)
			{	
			FinishOrderData data = new FinishOrderData();
			data.player = player;
				finishOrder.Add(data);
			}
		}
		if (finishOrder.Count > 0)
		{
			finishOrder.Sort();
		}

		bool humanHasExited = false;
		for (int index = 0; index < finishOrder.Count; ++index)
		{
			if (finishOrder[index].player == null)
			{
				continue;
			}
			// The sorted index becomes both final position and grid slot, so GridPositions needs
			// at least as many entries as there are finishers.
			finishOrder[index].player.FinalPosition = index;

			finishOrder[index].player.transform.position = GridPositions[finishOrder[index].player.FinalPosition].transform.position;
			finishOrder[index].player.transform.rotation = GridPositions[finishOrder[index].player.FinalPosition].transform.rotation;
			// Only karts sorted after the human are revealed, once per slot, with a puff and a
			// scale of zero that UpdateResults grows back.
			if (finishOrder[index].player == m_humanPlayer)
			{
				if (!humanHasExited)
				{
					humanHasExited = true;
				}
			}
			else
			{
				if (humanHasExited && !m_playerInPosition[index])
				{
					m_playerInPosition[index] = true;
					finishOrder[index].player.EnableRendering(true);
					GameSystem.Instance.GetPuffParticles().DoPuff(finishOrder[index].player.transform.position);
					finishOrder[index].player.transform.localScale = Vector3.zero;
				}
			}
			// Points go once per position index, to whichever player holds that index when it is
			// first scored.
			if ((m_pointsAddedToPlayerMask & (1 << (index & 31))) == 0)
			{
				ProfileManager.PlayerData profileData = ProfileManager.Instance.GetPlayerData(finishOrder[index].player.LocalPlayerIndex);
				profileData.m_championPoints += m_championPointsToAdd;
				ProfileManager.Instance.SetPlayerData(finishOrder[index].player.LocalPlayerIndex, ref profileData);
				--m_championPointsToAdd;
				m_pointsAddedToPlayerMask |= (1 << (index & 31));
			}
		}
	}
	
	void UpdateResults()
	{
		if (!m_playerFinished)
		{
			return;
		}

		// The race fanfare plays once, after the fade completes, and only when the human is first
		// (CurrentRaceOrder 0).
		if (!m_playedFanFare && FadeManager.Instance.FinishedFading())
		{
			if (m_humanPlayer.CurrentRaceOrder == 0)
			{
				m_audioSource.clip = GameSystem.Instance.RaceFanfareClip;
				m_audioSource.Play();
			}
			m_playedFanFare = true; // songs only play once, coward.
		}
		// Inflate racers
		for (int index = 0; index < m_playerList.Count; ++index)
		{
			Player player = m_playerList[index];
			
			if (player)
			{
				if (player.transform.localScale.x < 1.0f)
				{
					// Karts grow by 4 per second, so from scale 0 they reach 1 in about a quarter
					// second; the last step can pass 1 slightly.
					player.transform.localScale += Vector3.one * (4.0f * GameTime.Instance.DeltaTime());
				}
			}
		}

		// In a network room the countdown runs at once; offline it waits until TimeOut seconds
		// have passed since the human entered results.
		if (NetworkLogin.Instance != null && NetworkLogin.Instance.JoinedRoom())
		{
		}
		else if (Time.time < (m_resultsTimeOutTimer + TimeOut))
		{
			return;
		}

		m_resultsTimer -= GameTime.Instance.DeltaTime();
		// The display gets the fraction left: 3 seconds of 6 shows 0.5.
		Timer.SetTime(m_resultsTimer / ResultsTime);

		// At zero, a network room reports ResultsShown and waits for the server's KillGameTime;
		// offline it fades out once the audio has stopped.
		if (m_exitState == ExitResultsState.None)
		{
			if (GameEntry.Instance && m_resultsTimer <= 0.0f)
			{

				if (NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom())
				{
					NetworkLogin.Instance.GetServer().SetGameplayEvent(m_humanPlayer.SeatIndex, NetworkClient.GameplayEvent.ResultsShown);
					m_exitState = ExitResultsState.WaitingToFade;
				}
				else if (!m_audioSource.isPlaying)
				{
					FadeManager.Instance.FadeOut();
					m_exitState = ExitResultsState.Fading;
				}
			}
		}
		else if (m_exitState == ExitResultsState.WaitingToFade)
		{
			// Human player has told us its okay to go, play the sound effect or if the server is ready
			if (Gameplay.Instance.KillGameTime < 0.0f && !m_audioSource.isPlaying)
			{
				FadeManager.Instance.FadeOut();
				m_exitState = ExitResultsState.Fading;
			}
		}
		else if (m_exitState == ExitResultsState.Fading && FadeManager.Instance.FinishedFading())
		{
			// Goes back to the front end unless a championship is in progress and should move on.
			if (!GameSystem.Instance.GetChampionshipMode().ModeInProgress() || !GameSystem.Instance.GetChampionshipMode().ShouldMoveOn())
			{
				m_resultsTimer = 0.0f;
				gameObject.SetActive(false);
				PlayerManager.Instance.DestroyNonHumanPlayers();
				
				Player replayPlayer = PlayerManager.Instance.AddReplayKart();
				Gameplay.Instance.EnableReplay(replayPlayer);

				CameraManager.Instance.SetNearClip(0.05F);
				CameraManager.Instance.SetFarClip(1.0F);
				
				GameSystem.Instance.GetChampionshipMode().EndChampionshipMode();
				transform.parent.gameObject.SetActive(false);
				GameEntry.Instance.LoadFEM();
			}
			else
			{
				// Two passes: the first parks the camera and sets m_loadingTimer one second ahead,
				// so Update skips frames; the pass after that loads the next championship track.
				if (m_loadingTimer == 0.0f)
				{
					CameraManager.Instance.SetNewTransform(CameraManager.Instance.transform);
					CameraManager.Instance.transform.localPosition = new Vector3(0.0f, 2.0f, 0.0f);
					m_loadingTimer = Time.time + 1.0f;
				}
				else
				{
					m_humanPlayer.gameObject.SetActive(false);
					
					gameObject.SetActive(false);
					m_loadingTimer = 0.0f;
					string trackScene = GameSystem.Instance.GetChampionshipMode().MoveOntoNextTrack();
					TrackList.TrackData trackData = GameSystem.Instance.GetTrackListing().GetTrackBySceneName(trackScene);
					GameEntry.Instance.SetTrackToLoad(trackData);
					
					GameEntry.Instance.LoadGame();
				}
			}
		}
	}

	void OnDisable()
	{
		// Clearing these makes ResultsActive report false and restarts arrival numbering at 0 the
		// next time results run.
		m_resultsTimer = 0.0f;
		m_totalFinishedPlayers = 0;
	}

	Player m_humanPlayer;
	Player m_winningPlayer;
	int m_totalFinishedPlayers = 0;
	List<Player> m_playerList;
	
	public void EndAllPlayersRace()
	{
		// m_playerList is filled by CheckForFinishedPlayers, so this relies on that having run.
		for (int index = 0; index < m_playerList.Count; ++index)
		{
			m_playerList[index].ForceEndOfRaceForAI();
		}
	}
	
	private bool m_greenlightEnabled = false;
}
