/*
 * Keeps per-player network state for an online race: a fixed table of CharacterData slots, one per
 * remote player, and per-event bitmasks recording which players triggered each gameplay event.
 * Slots are found by playerIndex and claimed on first use through FindCharacterListIndex, which
 * the event accessors and PopulateCharacterData all go through. PopulatePlayerHeader instead
 * applies a player's name and colours to the matching frontend player through ProfileManager.
 */
using UnityEngine;

public class NetworkClient : MonoBehaviour
{
    /// <summary>
    /// Each value indexes m_gameplayEvents; Max is the count used to size that array.
    /// </summary>
    public enum GameplayEvent
    {
        InGame,
        FireMissile,
        FireMine,
        FireStinger,
        Toxic,
        Shield,
        FireReverse,
        Bombhead,
        Portal,
        Bees,
        Horn,
        ResultsShown,
        ShowingResults,
        Max,
    }

    /// <summary>
    /// Bit positions within CharacterData.eventMask: Used is bit 0 (value 1), ReceivedNewData bit 1
    /// (value 2), LeftRoom value 4, KartPutOnTrack value 8.
    /// </summary>
    public enum EventMask
    {
        Used,
        ReceivedNewData,
        LeftRoom,
        KartPutOnTrack,
    }

    public struct CharacterData
    {
        public int playerIndex;
        public int targetIndex;
        public Quaternion rotation;
        public float steerAngle;
        public int eventMask;
        public float pointOnTrack;
        public float finalTime;
        public float avgTime;
    }

    /// <summary>
    /// A slot is free while its playerIndex is -1; Start sizes the table to the room's player
    /// limit.
    /// </summary>
    private CharacterData[] m_characterList;

    /// <summary>
    /// One int per GameplayEvent, with bit n set when the player at index n triggered it.
    /// </summary>
    [HideInInspector]
    public int[] m_gameplayEvents;

    [HideInInspector]
    public float m_startTime;

    public CharacterData[] GetCharacterList()
    {
        return m_characterList;
    }

    /// <summary>
    /// Copies the slot for the given player into data. If none matches, data is left unchanged and,
    /// unlike the event accessors, no slot is claimed.
    /// </summary>
    public void GetCharacterListByIndex(int index, ref CharacterData data)
    {
        for (int i = 0; i < m_characterList.Length; i++)
        {
            if (m_characterList[i].playerIndex == index)
            {
                data = m_characterList[i];
                break;
            }
        }
        
    }

    public void ResetGameplayEvents()
    {
        for (int i = 0; i < m_gameplayEvents.Length; i++)
        {
            m_gameplayEvents[i] = 0;
        }
    }

    /// <summary>
    /// Example: index 2 with FireMissile tests bit value 4 of m_gameplayEvents[1].
    /// </summary>
    public bool IsGameplayEventActive(int index, GameplayEvent ev)
    {
       return ( (m_gameplayEvents[(int)ev] & (1 << index)) != 0 );
    }

    /// <summary>
    /// Looking up an unseen player claims a free slot as a side effect, so even this read can
    /// change the table.
    /// </summary>
    public bool GetCharacterListEvent(int index, EventMask ev)
    {
        int charIndex = FindCharacterListIndex(index);
        return ((m_characterList[charIndex].eventMask & (1 << (int)ev)) != 0);
    }

    public void SetCharacterListEvent(int index, EventMask ev)
    {
        int charIndex = FindCharacterListIndex(index);
        m_characterList[charIndex].eventMask |= (1 << (int)ev);
    }

    public void UnSetCharacterListEvent(int index, EventMask ev)
    {
        int charIndex = FindCharacterListIndex(index);
        m_characterList[charIndex].eventMask &= ~(1 << (int)ev);
    }

    /// <summary>
    /// Frees the slot by resetting its playerIndex only. The other fields stay until the slot is
    /// claimed again, and claiming clears eventMask.
    /// </summary>
    public void ResetCharacterList(int index)
    {
        int charIndex = FindCharacterListIndex(index);
        m_characterList[charIndex].playerIndex = -1;
    }
    public void ResetAllCharacterLists()
    {
        for (int index = 0; index < m_characterList.Length; index++)
        {
            m_characterList[index].playerIndex = -1;
        }
    }

    /// <summary>
    /// Returns the slot holding onlineIndex, or else claims the first free slot for it and clears
    /// its eventMask. When the player is absent and no slot is free, it returns the table length,
    /// and the callers' array access then throws IndexOutOfRangeException. Example: with 6 slots
    /// where slot 0 holds player 3 and slot 1 is free, looking up player 5 claims and returns 1.
    /// </summary>
    private int FindCharacterListIndex(int onlineIndex)
    {
        int index = 0;
        for(index = 0; index < m_characterList.Length; index++)
        {
            if (m_characterList[index].playerIndex == onlineIndex)
            {
                break;
            }
        }

        if (index == m_characterList.Length)
        {
            for (index = 0; index < m_characterList.Length; index++)
            {
                if (m_characterList[index].playerIndex == -1)
                {
                    m_characterList[index].playerIndex = onlineIndex;
                    m_characterList[index].eventMask = 0;
                    break;
                }
            }
        }
        return index;
    }
    
	// Use this for initialization
	void Start ()
    {
        // Relies on NetworkLogin.Instance having been assigned, which NetworkLogin does in its
        // Awake.
        m_characterList = new CharacterData[NetworkLogin.Instance.MaxPlayersInRoom];
        m_gameplayEvents = new int[(int)GameplayEvent.Max];

        for (int i = 0; i < m_characterList.Length; i++)
        {
            m_characterList[i].playerIndex = -1;
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
	 
	}

    /// <summary>
    /// Overwrites the whole slot with received data, then sets Used and ReceivedNewData. Those bits
    /// must be set after eventMask is assigned, or the copy would wipe them.
    /// </summary>
    void PopulateCharacterData(int playerIndex, int targetIndex, Quaternion rotation, float steerAngle, int eventMask, float pointOnTrack, float finalTime, float avgTime)
    {
        int charIndex = FindCharacterListIndex(playerIndex);
        m_characterList[charIndex].playerIndex = playerIndex;
        m_characterList[charIndex].targetIndex = targetIndex;
        m_characterList[charIndex].rotation = rotation;
        m_characterList[charIndex].steerAngle = steerAngle;
        m_characterList[charIndex].eventMask = eventMask;
        m_characterList[charIndex].pointOnTrack = pointOnTrack;
        m_characterList[charIndex].finalTime = finalTime;
        m_characterList[charIndex].avgTime = avgTime;

        SetCharacterListEvent(playerIndex, EventMask.Used);
        SetCharacterListEvent(playerIndex, EventMask.ReceivedNewData);
    }

    /// <summary>
    /// Looks for the local frontend player whose OnlinePlayerIndex matches. If none does, the name
    /// is queued with FEMManager while it is in its holding state, and dropped otherwise.
    /// </summary>
    void PopulatePlayerHeader(int playerIndex, Vector3 HelmetPrimary, Vector3 HelmetSecondary, Vector3 KartPrimary, Vector3 KartSecondary, Vector3 RacerPrimary, Vector3 RacerSecondary, Vector3 Exhaust, string playerName, bool inOnlineRoom)
    {
        //find the character relevant to that ID
        int characterIndex = 0;
        for (characterIndex = 0; characterIndex < NetworkLogin.Instance.MaxPlayersInRoom; characterIndex++)
        {
            if (FEMManager.Instance.GetFrontendPlayer(characterIndex) != null &&
                FEMManager.Instance.GetFrontendPlayer(characterIndex).OnlinePlayerIndex == playerIndex)
            {
                break;
            }
        }

        if (characterIndex == NetworkLogin.Instance.MaxPlayersInRoom)
        {
            //means it is the be updated next cycle
            if (FEMManager.Instance.InHoldingState)
            {
                FEMManager.Instance.AddHoldingPlayer(playerName, playerIndex);
            }
            return;
        }

        ProfileManager.PlayerData data = ProfileManager.Instance.GetPlayerData(characterIndex);
        data.m_profileName = playerName;
        // Received colours are RGB vectors made opaque with alpha 1.
        data.m_playerColours.HelmetPrimary = new Color(HelmetPrimary.x, HelmetPrimary.y, HelmetPrimary.z, 1.0f);
        data.m_playerColours.HelmetSecondary = new Color(HelmetSecondary.x, HelmetSecondary.y, HelmetSecondary.z, 1.0f);
        data.m_playerColours.KartPrimary = new Color(KartPrimary.x, KartPrimary.y, KartPrimary.z, 1.0f);
        data.m_playerColours.KartSecondary = new Color(KartSecondary.x, KartSecondary.y, KartSecondary.z, 1.0f);
        data.m_playerColours.RacerPrimary = new Color(RacerPrimary.x, RacerPrimary.y, RacerPrimary.z, 1.0f);
        data.m_playerColours.RacerSecondary = new Color(RacerSecondary.x, RacerSecondary.y, RacerSecondary.z, 1.0f);
        data.m_playerColours.Exhaust = new Color(Exhaust.x, Exhaust.y, Exhaust.z, 1.0f);

        Player player = FEMManager.Instance.GetFrontendPlayer(characterIndex);
        if (player != null)
        {
            ProfileManager.Instance.SetPlayerData(characterIndex, ref data);
            ProfileManager.Instance.SetColoursOnPlayer(ref player, characterIndex);

            // The name label is set only while in an online room and in the frontend InRoom state.
            if (inOnlineRoom && GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend
                && FEMManager.Instance.GetOnlineState() == FEMManager.FEMOnlineState.InRoom)
            {
                player.SetName(playerName);
            }
        }
    }

}
