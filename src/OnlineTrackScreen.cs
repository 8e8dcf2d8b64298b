/*
 * Runs an online track board with two modes. While the game is in its holding state, it shows a
 * roster of players. Otherwise it steps through a "Next up" message, then the track name, then a
 * waiting spinner, all chosen from a holding timer supplied from outside. UpdateHoldingScreen
 * fills the HoldingScreenText rows in this order: racers in track order, then the local profile,
 * then waiting players added through AddHoldingPlayer, then placeholder dashes. SetHoldingTime
 * must receive both the current and the previous timer value, because Update fires grid and door
 * actions only on the tick the timer drops below a threshold.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class OnlineTrackScreen : MonoBehaviour
{
    [SerializeField]
    private Text OnlineNextUpText;
    [SerializeField]
    private Text OnlineTrackText;
    [SerializeField]
    private Text[] HoldingScreenText;
    [SerializeField]
    private GameObject HoldingScreenBoard;
    [SerializeField]
    private GameObject WaitingForPlayersObject;
    [SerializeField]
    private GameObject WaitingForPlayersIcon;
    [SerializeField]
    private GameObject Globe;
    [SerializeField]
    private Text LapNumberText;

    [SerializeField]
    private Color RacingColour = new Color(0.0f, 220.0f / 255.0f, 1.0f, 1.0f);
    [SerializeField]
    private Color HoldingColour = new Color(220.0f / 255.0f, 60.0f / 255.0f, 1.0f, 1.0f);

    /// <summary>
    /// Scratch list, cleared and rebuilt from the network character list on every holding update.
    /// </summary>
    private List<PlayerManager.PositionData> m_positionData = new List<PlayerManager.PositionData>();

    /// <summary>
    /// Timer value from the previous SetHoldingTime call; Update compares it with m_holdingTimer so
    /// that threshold actions run once, on the crossing tick.
    /// </summary>
    private float m_prevHoldingTime;

    /// <summary>
    /// Reset to zero in OnEnable and otherwise set only through SetHoldingTime; Update picks the
    /// board state from it.
    /// </summary>
    private float m_holdingTimer;
    private Transform m_playerTransform;
    /// <summary>
    /// Set by SetPlayerPosition and cleared once the board has turned toward that transform.
    /// </summary>
    private bool m_updateRequired;
    /// <summary>
    /// Spin angle of the waiting icon in degrees, kept below 360 by a modulo in Update.
    /// </summary>
    private float m_angle;
    /// <summary>
    /// Waiting players, one entry per ID; CheckForMissingPlayers drops an entry once its ID leaves
    /// the network player list.
    /// </summary>
    private List<HoldingPlayerData>    m_holdingPlayerData       = new List<HoldingPlayerData>();

    struct HoldingPlayerData
    {
        public string name;
        public int ID;
    }

    /// <summary>
    /// Below this timer value the track name is shown; it is also the base of the "Next up"
    /// thresholds in Update. Awake sets it to 8.
    /// </summary>
    public float TimeToDisplayLevelName
    {
        get;
        set;
    }

    public void SetHoldingTime(float time, float prevTime)
    {
        m_holdingTimer = time;
        m_prevHoldingTime = prevTime;
    }

    public void SetPlayerPosition(Transform transform)
    {
        m_playerTransform = transform;
        m_updateRequired = true;
    }

    /// <summary>
    /// A repeated ID is ignored, so the first name given for a player is the one kept.
    /// </summary>
    public void AddHoldingPlayer(string name, int ID)
    {
        if (IsHoldingPlayerPresent(ID))
            return;
        HoldingPlayerData data = new HoldingPlayerData();
        data.ID = ID;
        data.name = name;
        m_holdingPlayerData.Add(data);
    }

    private bool IsHoldingPlayerPresent(int ID)
    {
        for (int i = 0; i < m_holdingPlayerData.Count; i++)
        {
            if (m_holdingPlayerData[i].ID == ID)
                return true;
        }
        return false;
    }

    // Use this for initialization
    void Awake()
    {
        TimeToDisplayLevelName = 8.0f;
        m_holdingPlayerData.Clear();
    }

    void Start()
    {
    }

    /// <summary>
    /// Resetting to zero means the board reopens in the "Next up..." band (0 &lt; 8 + 14 by
    /// default), not in the waiting state.
    /// </summary>
    void OnEnable()
    {
        m_holdingTimer = 0;
    }

    /// <summary>
    /// Outside holding, the board is hidden and nothing else runs; SetActive is called only when
    /// the state actually changes.
    /// </summary>
    void UpdateHoldingScreen()
    {
        if (!FEMManager.Instance.InHoldingState)
        {
            if (HoldingScreenBoard.activeSelf)
                HoldingScreenBoard.SetActive(false);
            return;
        }
        else if (!HoldingScreenBoard.activeSelf)
            HoldingScreenBoard.SetActive(true);


        // Next free text row, shared by the racer, local-profile and waiting-player groups.
        int playerIndex = 0;
        m_positionData.Clear();
        NetworkClient.CharacterData[] characterList = NetworkLogin.Instance.GetClient().GetCharacterList();
        List<Player> playersWhoHaveFinished = FEMManager.Instance.GetPlayingPlayersInHolding();

        for (int i = 0; i < characterList.Length; i++)
        {
            // Characters with a playerIndex of -1 get no entry and so no row.
            if (characterList[i].playerIndex != -1)
            {
                PlayerManager.PositionData data = new PlayerManager.PositionData();
                data.index = characterList[i].playerIndex;
                // Track progress is negated, so a larger distance becomes a smaller position value
                // before the sort.
                data.position = -characterList[i].pointOnTrack;
                m_positionData.Add(data);
            }
        }
        m_positionData.Sort();

        // Only characters found among players in holding take a row, so racers fill the rows from
        // the top in race order and later rows start right after the last racer.
        for (int i = 0; i < m_positionData.Count; i++)
        {
            for (int j = 0; j < playersWhoHaveFinished.Count; j++)
            {
                if (playersWhoHaveFinished[j].SeatIndex == m_positionData[i].index)
                {
                    HoldingScreenText[playerIndex].text = playersWhoHaveFinished[j].GetDisplayName();
                    HoldingScreenText[playerIndex].color = RacingColour;
                    SetRacingText(playerIndex, true);
                    playerIndex++;
                    break;
                }
            }
        }

        // The profile in slot 0 always gets a row right after the racers, shown in the holding
        // colour.
        HoldingScreenText[playerIndex].text = ProfileManager.Instance.GetPlayerData(0).m_profileName;
        HoldingScreenText[playerIndex].color = HoldingColour;
        SetRacingText(playerIndex, false);
        playerIndex++;

        for (int i = 0; i < m_holdingPlayerData.Count; i++)
        {
            HoldingScreenText[playerIndex].text = m_holdingPlayerData[i].name;
            HoldingScreenText[playerIndex].color = HoldingColour;
            SetRacingText(playerIndex, false);
            playerIndex++;
        }

        // Pruning runs after the rows are written, so a player who has left still appears this
        // frame and drops out on the next update.
        CheckForMissingPlayers();

        // Unused rows show dashes in white, with both status markers hidden.
        for (int i = playerIndex; i < HoldingScreenText.Length; i++)
        {
            HoldingScreenText[i].text = "--------------";
            HoldingScreenText[i].color = Color.white;
            HoldingScreenText[i].gameObject.transform.GetChild(0).gameObject.SetActive(false);
            HoldingScreenText[i].gameObject.transform.GetChild(1).gameObject.SetActive(false);
        }

        int curLap = NetworkLogin.Instance.GetCurrentLap();

        // A reported lap below 1, such as 0, is shown as 1.
        if (curLap < 1)
            curLap = 1;

        LapNumberText.text = curLap.ToString();
    }

    /// <summary>
    /// Child 0 of each row is the racing marker and child 1 the holding marker; exactly one of them
    /// is left active.
    /// </summary>
    private void SetRacingText(int textIndex, bool racing)
    {
        HoldingScreenText[textIndex].gameObject.transform.GetChild(racing ? 0 : 1).gameObject.SetActive(true);
        HoldingScreenText[textIndex].gameObject.transform.GetChild(racing ? 1 : 0).gameObject.SetActive(false);
    }

    /// <summary>
    /// A waiting player is kept only if its ID appears in the network ID list; when no match is
    /// found, the inner loop leaves matchIndex equal to the list length.
    /// </summary>
    private void CheckForMissingPlayers()
    {
        int[] networkPlayerList = NetworkLogin.Instance.GetPlayerIDList();
        for (int holdingIndex = 0; holdingIndex < m_holdingPlayerData.Count; holdingIndex++)
        {
            int matchIndex = 0;
            for (matchIndex = 0; matchIndex < networkPlayerList.Length; ++matchIndex)
            {
                if (networkPlayerList[matchIndex] == m_holdingPlayerData[holdingIndex].ID)
                    break;
            }

            if (matchIndex == networkPlayerList.Length)
            {
                m_holdingPlayerData.RemoveAt(holdingIndex);
            }
        }
    }

    /// <summary>
    /// With the default TimeToDisplayLevelName of 8, a timer below 22 shows "Next up...", below 28
    /// "Next up..", below 34 "Next up.", below 40 "Next up", and 40 or more shows the spinning
    /// waiting icon.
    /// </summary>
    void Update()
    {
        UpdateHoldingScreen();

        if (m_updateRequired)
        {
            m_updateRequired = false;
            // Turns the board to face the stored player position once per SetPlayerPosition call.
            this.transform.LookAt(m_playerTransform.position);
        }

        // Returning here in holding state means the grid and door steps below run only outside
        // holding.
        if (FEMManager.Instance.InHoldingState)
        {
            OnlineNextUpText.text = string.Empty;
            OnlineTrackText.text = string.Empty;
            EnableWaitingNotification(false);
            EnableGlobe(false);
            return;
        }
        else if (m_holdingTimer < TimeToDisplayLevelName + 14.0f)
        {
            EnableWaitingNotification(false);
            EnableGlobe(true);
            OnlineNextUpText.text = "Next up...";
        }
        else if (m_holdingTimer < TimeToDisplayLevelName + 20.0f)
        {
            EnableWaitingNotification(false);
            EnableGlobe(true);
            OnlineNextUpText.text = "Next up..";
        }
        else if (m_holdingTimer < TimeToDisplayLevelName + 26.0f)
        {
            EnableWaitingNotification(false);
            EnableGlobe(true);
            OnlineNextUpText.text = "Next up.";
        }
        else if (m_holdingTimer < TimeToDisplayLevelName + 32.0f)
        {
            EnableWaitingNotification(false);
            EnableGlobe(true);
            OnlineNextUpText.text = "Next up";
        }
        else
        {
            EnableWaitingNotification(true);
            EnableGlobe(true);
            OnlineNextUpText.text = string.Empty;
            OnlineTrackText.text = string.Empty;
            // The icon turns 200 degrees per second of game time; the modulo keeps the angle
            // within one turn.
            m_angle += 200.0f * GameTime.Instance.DeltaTime();
            m_angle = m_angle % 360;

            WaitingForPlayersIcon.transform.localEulerAngles = new Vector3(0.0f, 0.0f, m_angle);
        }

        // When the holding timer passes its halfway point, recalculate the grid positions
        if (m_holdingTimer < TimeToDisplayLevelName * 0.5f && m_prevHoldingTime >= TimeToDisplayLevelName * 0.5f)
        {
            // With the default value of 8, this fires only on the tick the timer goes from 4 or
            // more to below 4.
            FEMManager.Instance.SetCurrentRoomCount();
            FEMManager.Instance.RandomiseGridPositions();
        }

        if (m_holdingTimer < TimeToDisplayLevelName)
        {
            // Doors lock once, on the tick the timer drops below TimeToDisplayLevelName, and only
            // if the room is not already in a race.
            if (m_prevHoldingTime >= TimeToDisplayLevelName && !NetworkLogin.Instance.IsRoomInRace())
                FEMManager.Instance.LockDoors();

            // The track name shows only while the timer is below TimeToDisplayLevelName; above it,
            // the text is cleared.
            string TrackName = FEMManager.Instance.GetOnlineTrackName();
            OnlineTrackText.text = TrackName;
        }
        else
        {
            OnlineTrackText.text = string.Empty;
        }
    }

    void EnableGlobe(bool enable)
    {
        if (Globe.activeSelf != enable)
            Globe.SetActive(enable);
    }

    /// <summary>
    /// The object and its icon are toggled together, keyed on the object's state alone.
    /// </summary>
    void EnableWaitingNotification(bool enable)
    {
        if (WaitingForPlayersObject.activeSelf != enable)
        {
            WaitingForPlayersObject.SetActive(enable);
            WaitingForPlayersIcon.SetActive(enable);
        }
    }
}
