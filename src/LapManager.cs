/*
 * Tracks the end of a race. Awake makes the first instance the shared Instance, and Update turns
 * the start and mid line markers into track distances once a circuit path exists. While the game
 * runs, each frame compares every player's lap count with NumLaps, sounds the start line horn and
 * flags the race finished when a human is done, and moves finished players to ReadyForResults.
 */
using UnityEngine;

public class LapManager : MonoBehaviour
{
    public static LapManager Instance = null;

    [SerializeField]
    private StartLine StartLineObject;
    [SerializeField]
    private MidLine MidLineObject;

    /// <summary>
    /// Finishing-order counter: SetFinalPosition hands out 0, 1, 2 in call order, and
    /// GetTotalFinishedPlayers reports the next value.
    /// </summary>
    private int m_nextLocatorIndex;
    [HideInInspector]
    public int NumLaps = 3;

    public StartLine GetStartLineObject
    {
        get { return StartLineObject; }
    }

    public MidLine GetMidLineObject
    {
        get { return MidLineObject; }
    }
    
	/// <summary>
	/// Only the first LapManager to wake becomes Instance; any later one keeps running but cannot
	/// be reached through it.
	/// </summary>
	void Awake () 
    { 
        if (!Instance)
        {
	        Instance = this;
        }
    }

    public float StartLinePoint
    {
        get; 
        private set;
    }

    public float MidLinePoint
    {
        get;
        private set;
    }

    public int GetNumLaps()
    {
        return NumLaps;
    }

    public int GetTotalFinishedPlayers()
    {
        return m_nextLocatorIndex;
    }
    
    void Start()
    {
        // -1 marks a line point as not yet found; Update then looks each point up once on the
        // circuit path.
        StartLinePoint = -1;
        MidLinePoint = -1;
        m_nextLocatorIndex = 0;
    }
	
	void Update () 
    {
	    Player player = null;
        PlayerManager.Instance.GetHumanPlayer(ref player);


        // The lookups wait for Gameplay to have a circuit path, so both points stay -1 until it
        // exists.
        if (Gameplay.Instance.GetCircuitPath())
        {
            if (StartLineObject != null && StartLinePoint == -1)
            {
                int waypoint = 0;
                int route = 0;
                StartLinePoint = Gameplay.Instance.GetCircuitPath().GetClosestPointOnTrack(StartLineObject.transform.position, ref waypoint, ref route);
            }

            if (MidLineObject != null && MidLinePoint == -1)
            {
                int waypoint = 0;
                int route = 0;
                MidLinePoint = Gameplay.Instance.GetCircuitPath().GetClosestPointOnTrack(MidLineObject.transform.position, ref waypoint, ref route);
            }
        }

        // With no GameEntry present, the end-of-race check runs every frame; otherwise it runs
        // only in the Game state.
        if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game)
        {
            CheckForEndOfRace();
        }        
    }
    
    private void CheckForEndOfRace()
    {
        var playerList = PlayerManager.Instance.GetPlayerList();
        for (int i = 0; i < playerList.Count; i++)
        {
            var player = playerList[i];
            if (player == null) continue;
            
            // With the default NumLaps of 3, a LapDataEntry.count of 3 or more enters this branch.
            if ( player.LapDataEntry.count >= NumLaps )
            {
                if (player.GetPlayerType() == Player.PlayerType.Human && !Gameplay.Instance.RaceFinished())
                {
                    AudioSource m_Horn = Instance.GetStartLineObject != null ? Instance.GetStartLineObject.GetComponent<AudioSource>() : null;
                    if (m_Horn != null)
                    {
                        m_Horn.Play();
                    }

                    Gameplay.Instance.SetRaceFinished();
                }

                // In a joined network room only human players are moved to ReadyForResults here,
                // while offline every finished player is; the None check keeps a state already set
                // from being overwritten.
                bool networked = NetworkLogin.Instance != null && NetworkLogin.Instance.JoinedRoom();

                if (player.PlayerFinishState == Player.PlayerFinishedState.None)
                {
                    if (!networked || player.GetPlayerType() == Player.PlayerType.Human)
                    {
                        player.PlayerFinishState = Player.PlayerFinishedState.ReadyForResults;
                    }
                }
            }
        }
    }

    private void SetFinalPosition(ref Player player)
    {
        player.FinalPosition = m_nextLocatorIndex;
        m_nextLocatorIndex++;
    }

    /// <summary>
    /// Truncates instead of rounding: 125.37 s gives mins 2, secs 125 - 120 = 5, and tenths (125.37
    /// - 120 - 5) * 10 = 3.7, stored as 3.
    /// </summary>
    public void ConvertTime(float timeInSecs, ref int mins, ref int secs, ref int tenths)
    {
        mins = (int)(timeInSecs / 60.0f);
        secs = (int)timeInSecs - mins * 60;
        tenths = (int)((timeInSecs - mins * 60.0f - secs) * 10.0f);
    }
}
