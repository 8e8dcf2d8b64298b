/*
 * Keeps a table that pairs online player numbers with local Player objects. Once NetworkLogin
 * reports a joined room, it runs update steps on two separate timers. The 0.1 second step does
 * frontend work, chosen by a three-state flag (None, Sending, Sent) that SendFrontendDetails sets,
 * and then the character step. The 1.5 second step runs only while a race is in progress.
 * ResetPlayerConnections clears both the table and the flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class NetworkServer : MonoBehaviour
{
    /// <summary>
    /// One table row: an online player number and the local Player it is paired with.
    /// </summary>
    public class PlayerConnectionData
    {
        public int OnlinePlayer;
        public Player GamePlayer;
    }

    /// <summary>
    /// Time before which the frontend and character step will not run again; zero lets the next
    /// Update run it.
    /// </summary>
    private float m_lastSentPacket = 0.0f;
    /// <summary>
    /// The same kind of gate for the extra gameplay step during a race.
    /// </summary>
    private float m_lastGameplayPacketSent = 0.0f;
    private float PacketLimitTimer = 0.1f;
    private float ExtraGameplayTimer = 1.5f;
    private List<PlayerConnectionData> m_playerConnection = new List<PlayerConnectionData>();

    private NetworkLogin m_networkLogin = null;

    private enum FEMDetailsStatus
    {
        None = 0,
        Sending,
        Sent
    };

    private FEMDetailsStatus m_sendDetailsNow = FEMDetailsStatus.None;

    public void ResetPlayerConnections()
    {
        m_sendDetailsNow = FEMDetailsStatus.None;
        m_playerConnection.Clear();
    }

    /// <summary>
    /// Returns the first row with this online number, skipping null rows; returns null when no row
    /// matches.
    /// </summary>
    public Player GetPlayerConnection(int onlinePlayer)
    {
        if (m_playerConnection == null)
        {
            return null;
        }

        foreach (PlayerConnectionData playerAndIndex in m_playerConnection)
        {
            if (playerAndIndex != null &&  playerAndIndex.OnlinePlayer == onlinePlayer)
            {
                return playerAndIndex.GamePlayer;
            }
        }
        return null;
    }

    /// <summary>
    /// Reverse lookup that returns 0 when the player has no row, which reads the same as a row
    /// stored with number 0.
    /// </summary>
    public int GetPlayerConnection(Player localPlayer)
    {
        foreach (PlayerConnectionData playerAndIndex in m_playerConnection)
        {
            if (playerAndIndex.GamePlayer == localPlayer)
            {
                return playerAndIndex.OnlinePlayer;
            }
        }
        return 0;
    }

    /// <summary>
    /// Removes the first matching row, if any. The break is needed because changing a List while a
    /// foreach walks it makes the loop's next step throw.
    /// </summary>
    public void RemovePlayerConnection(int onlinePlayer)
    {
        foreach (PlayerConnectionData playerAndIndex in m_playerConnection)
        {
            if (playerAndIndex.OnlinePlayer == onlinePlayer)
            {
                m_playerConnection.Remove(playerAndIndex);
                break;
            }
        }
    }

    /// <summary>
    /// The index must be from 0 to the row count minus one, or List indexing throws.
    /// </summary>
    public PlayerConnectionData GetPlayerConnectionByIndex(int index)
    {
        return m_playerConnection[index];
    }

    /// <summary>
    /// Upsert keyed by online number. A matching row is replaced in place and keeps its position;
    /// otherwise a row is appended, so a number never appears twice in the table.
    /// </summary>
    public void SetPlayerConnection(int onlinePlayer, Player player)
    {
        int i = 0;
        PlayerConnectionData newPlayer = new PlayerConnectionData();

        for (i = 0; i < m_playerConnection.Count; ++i)
        {
            if (m_playerConnection[i].OnlinePlayer == onlinePlayer)
            {
                break;
            }
        }
        newPlayer.OnlinePlayer = onlinePlayer;
        newPlayer.GamePlayer = player;
        // i equals Count only when the loop ran to the end without a match.
        if (i == m_playerConnection.Count)
        {
            m_playerConnection.Add(newPlayer);
        }
        else
        {
            m_playerConnection[i] = newPlayer;
        }
    }

    /// <summary>
    /// Zeroing the gate makes the next Update in a joined room run the 0.1 second step at once.
    /// </summary>
    public void ForceNetworkUpdate()
    {
        m_lastSentPacket = 0;
    }

    /// <summary>
    /// true sets the flag to Sending, so each frontend step runs UpdatePlayerHeader. false sets it
    /// to Sent, so each step runs UpdateGameSetupData instead while the room is in a race.
    /// </summary>
    public void SendFrontendDetails(bool send)
    {
        if (send)
        {
            m_sendDetailsNow = FEMDetailsStatus.Sending;
        }
        else
        {
            m_sendDetailsNow = FEMDetailsStatus.Sent;
        }
    }

    public void SetGameplayEvent(int playerToSet, NetworkClient.GameplayEvent ev)
    {
    }

    public void SetStartTime(float startTime)
    {
    }

    public void SetKillGameTime(float endTime)
    {
    }

    // Use this for initialization
    void Awake()
    {
        // Update reads this on every frame, so a NetworkLogin must sit on the same GameObject.
        m_networkLogin = GetComponent<NetworkLogin>();
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (!m_networkLogin.JoinedRoom())
        {
            return;
        }

        // Throttle: with PacketLimitTimer 0.1 and Time.time 5.0 the gate moves to 5.1, so this
        // runs at most about ten times a second.
        if (Time.time > m_lastSentPacket)
        {
            if ((GameEntry.Instance != null) && (GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend))
            {
                if (m_sendDetailsNow == FEMDetailsStatus.Sending)
                {
                    UpdatePlayerHeader();
                }
                else if ((m_sendDetailsNow == FEMDetailsStatus.Sent) &&
                         NetworkLogin.Instance.IsRoomInRace())
                {
                    UpdateGameSetupData();
                }

                UpdateOnlineEntry();
            }
            else if (m_sendDetailsNow != FEMDetailsStatus.None)
            {
                // Leaving the frontend resets the flag, so frontend steps stay off until
                // SendFrontendDetails is called again.
                m_sendDetailsNow = FEMDetailsStatus.None;
            }

            // While FEMManager is in its holding state the character step is skipped, not delayed,
            // and the gate still advances below.
            if (!FEMManager.Instance.InHoldingState)
            {
                UpdateCharacterController();
            }
            m_lastSentPacket = Time.time + PacketLimitTimer;
        }

        // A second gate, independent of the first. It runs only between race start and race
        // finish, at most once every 1.5 seconds.
        if (Gameplay.Instance && Gameplay.Instance.RaceStarted() && !Gameplay.Instance.RaceFinished())
        {
            if (Time.time > m_lastGameplayPacketSent)
            {
                UpdateExtraGameplayData();
                m_lastGameplayPacketSent = Time.time + ExtraGameplayTimer;
            }
        }
    }

    private void UpdatePlayerHeader()
    {
    }

    private void UpdateOnlineEntry()
    {
        // Only the master player gets past this check.
        if (!NetworkLogin.Instance.IsMasterPlayer())
        {
            return;
        }
    }

    private void UpdateGameSetupData()
    {
        if (!NetworkLogin.Instance.IsMasterPlayer())
        {
            return;
        }

        // Builds two arrays parallel to the frontend player list: grid position and online index
        // for each slot. A slot that is null or destroyed gets -1 in both, since a Unity object
        // tests false once destroyed.
        Player[] playerList = FEMManager.Instance.GetFrontendPlayerList();
        int[] levelList = new int[playerList.Length];
        int[] onlineList = new int[playerList.Length];

        for (int i = 0; i < playerList.Length; ++i)
        {
            if (playerList[i])
            {
                levelList[i] = playerList[i].NewGridPosition;
                onlineList[i] = playerList[i].OnlinePlayerIndex;
            }
            else
            {
                levelList[i] = -1;
                onlineList[i] = -1;
            }
        }
    }

    private void UpdateCharacterController()
    {
    }

    private void UpdateExtraGameplayData()
    {
        Player localPlayer = null;
        // GetHumanPlayer fills localPlayer by reference; it stays null when there is no
        // PlayerManager.
        if (PlayerManager.Instance)
        {
            PlayerManager.Instance.GetHumanPlayer(ref localPlayer);
        }

        if (!localPlayer)
        {
            return;
        }
    }
}
