using UnityEngine;
using System.Collections.Generic;

public class PlayerManager : MonoBehaviour
{
    private const int MaxSkidsPerWheel = 32; // Max skids for the racetrack, reduce for memory or accuracy

    [SerializeField]
    public float SpeedForHumanSlow = 28f;
    [SerializeField]
    public float SpeedForHumanMedium = 40f;
    [SerializeField]
    public float SpeedForHumanFast = 55f;
    [SerializeField]
    public float OffroadTimerFadeOut = 5f;
    [SerializeField]
    public float OffroadTimerFadeOutQuick = 1.5f;
    [SerializeField]
    public float OffroadTimerFadeIn = 1f;
    [SerializeField]
    public GameObject[] ExhaustList;
    [SerializeField]
    public float SlipstreamDistance = 20f;
    [SerializeField]
    public float SlipstreamAngleMin = 165f;
    [SerializeField]
    public float SlipstreamAngleMax = 195f;
    [SerializeField]
    public float SlipstreamTime = 1f;
    [SerializeField]
    public float SlipstreamSpeedIncrease = 10f;
    [SerializeField]
    public float SlipstreamDuration = 5f;
    [SerializeField]
    public Locator[] GridStartPositions; // For AI positions

    [SerializeField]
    private Transform skidTrailPrefab; // must have an emitter attached
    [System.NonSerialized]
    public float OffRoadDragFactor = 0.5f;
    [System.NonSerialized]
    public float OffRoadMaxSpeed = 20f;

    private string[] m_randomNames =
         {
        "Sonny", "Shiro", "Alfie", "Bubo", "Rosey", "Jinx",
        "MCP", "Auto", "Max", "F",
        "Joshua", "SICO", "Tron", "Max", 
        "Gerty", "Johnny", "Data",
        "Ash", "Gort", "Marvin", "T", "HAL"};

    private int m_namesChosen;
    private int m_hornsChosen;
    public static PlayerManager Instance;
    private AIManager m_AIManager;

    public static float BreadCrumbDistance = 10f; // Waypoint distance

    // The position data is shared by all karts, so that their positions update at the same time
    private List<Player> m_playerList = new List<Player>();
    private List<PositionData> m_positionDataList = new List<PositionData>();

    public static float MaxHeadAngle = 45f;
    public static float MaxHeadAngleX = 20f; // can also look up at mirror

    private Transform[] m_skidPool = new Transform[MaxSkidsPerWheel];
    // Current particle to use
    private int m_currentSkid;
    private GameObject m_skidRoot;

    // Two closest name tags in view
    private float[] m_nameTagDistanceList = new float[2];
    private int[] m_nameTagIndexList = new int[2];

    public int MaxPlayers { get; set; } // Max players allowed on track

    // Public because of how unity does editor stuff, don't modify outside of the inspector window
    public class PositionData : System.IComparable
    {
        public float position;
        public int index;

        public PositionData()
        {
        }

        /// <summary>
        /// Orders by position only, in ascending order. Equal positions compare as 0, so tied karts
        /// can appear in any order after List.Sort.
        /// </summary>
        public int CompareTo(object obj)
        {
            PositionData pd = obj as PositionData;
            return position.CompareTo(pd.position);
        }
    }

    /// <summary>
    /// Returns the first human in the list. refPlayer is left unchanged when none is found.
    /// </summary>
    public bool GetHumanPlayer(ref Player refPlayer)
    {
        for (int i = 0; i < m_playerList.Count; i++)
        {
            Player player = m_playerList[i];
            if (player != null && player.GetPlayerType() == Player.PlayerType.Human)
            {
                refPlayer = player;
                return true;
            }
        }
        return false;
    }

    public AIManager GetAIManager()
    {
        return m_AIManager;
    }

    public void AddPlayer(Player player)
    {
        m_playerList.Add(player);
    }

    public Player AddReplayKart()
    {
        Player kart = null;

        VRWaypointCircuit waypointC = UnityEngine.Object.FindObjectOfType<VRWaypointCircuit>();

        if (waypointC)
        {
            m_AIManager.AI.WayPointCircuit = waypointC;
        }

        // Uses waypointC without the null check above, so this needs a VRWaypointCircuit in the
        // scene.
        kart = KartManager.Instance.CreateKart(KartManager.KartType.AIKart, Player.PlayerType.AI, -1, 0, string.Empty, waypointC.GetRoutePoint(0).position, Quaternion.LookRotation(waypointC.GetRoutePoint(0).direction));
        kart.name = "ReplayKart"; // Name of gameObject

        kart.GetComponent<Player>().SetAITarget(waypointC);                 // Tell the car what track to use

        kart.transform.parent = this.gameObject.transform;
        
        kart.GetComponent<VRCarAIControl>().SetSpeedMultiplier(1.4f); // Faster than normal AI karts
        kart.GetComponent<KartController>().IsReplayKart = true;


        return kart.GetComponent<Player>();
    }

    public void DestroyNonHumanPlayers()
    {
        for (int i = 0; i < m_playerList.Count; i++)
        {
            if (m_playerList[i] && m_playerList[i].GetPlayerType() != Player.PlayerType.Human)
            {
                GameObject.Destroy(m_playerList[i].gameObject);
                // The slot is set to null rather than removed, so the indices kept in PositionData
                // stay valid.
                m_playerList[i] = null;
            }
        }

    }

    public Player FindPlayerByOnlineIndex(int onlineIndex)
    {
        // Look up in local data
        for (int i = 0; i < m_playerList.Count; i++)
        {
            if (m_playerList[i] && m_playerList[i].OnlinePlayerIndex == onlineIndex)
            {
                return m_playerList[i];
            }
        }
        return null;
    }

    public Player GetPlayerInPosition(int position)
    {
        for (int i = 0; i < m_playerList.Count; i++)
        {
            if (m_playerList[i] && m_playerList[i].CurrentRaceOrder == position)
            {
                return m_playerList[i];
            }
        }
        return null;
    }

    void Awake()
    {
        // Only the first PlayerManager becomes Instance. OnDestroy clears it from any instance
        // that is destroyed.
        if (!Instance) Instance = this;
        // The AIManager has to be on this object's first child.
        m_AIManager = this.transform.GetChild(0).GetComponent<AIManager>();
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {
        CreateSkids();
        ProfileManager.Instance.ResetColours();
        m_namesChosen = 0;
        int gridPosIndex = 0;
        // Defaults to six racers offline. In an online room it becomes the room's player count.
        MaxPlayers = 6;
        Player humanPlayer = null;

        if (NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom())
        {
            MaxPlayers = NetworkLogin.Instance.GetRoomPlayerCount();
        }

        int humanPlayerCount = -1;
        int usedGridPositions = 0;
        if (NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom())
        {
            // Counts the other humans in the room, not counting the local player. Offline it stays
            // -1.
            humanPlayerCount = NetworkLogin.Instance.GetRoomPlayerCount() - 1;
        }

        // Create AI karts and player
        for (int i = 0; i < MaxPlayers; i++)
        {
            // Stops once every grid locator has been used, so MaxPlayers can be larger than the
            // number of locators without going past the end of the array.
            if (gridPosIndex >= GridStartPositions.Length) break;

            int seatIndex = 0;
            int gridIndex = 0;

            bool useRandom = true;

            if (NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom())
            {

                // Later online slots fall through to a random seat. The seats taken by earlier
                // slots are already marked as used.
                if (i > 0 && humanPlayerCount < 1)
                {
                    useRandom = true;
                }
                else if (i == 0)
                {
                    int onlinePlayer = NetworkLogin.Instance.GetServer().GetPlayerConnectionByIndex(i).OnlinePlayer; // Online player index
                    seatIndex = GameSystem.Instance.GetPositionChooser().FindSeatPosition(onlinePlayer);
                    gridIndex = GameSystem.Instance.GetPositionChooser().FindGridPosition(onlinePlayer);
                    // Marks the chosen seat as taken so that later random picks skip it. Each seat
                    // is one bit, so seat 3 sets bit 3 (value 8).
                    usedGridPositions |= (1 << (seatIndex & 31));
                    useRandom = false;
                }
            }
            else
            {
                if (GameSystem.Instance.GetChampionshipMode().ModeInProgress())
                {
                    if (GameSystem.Instance.GetChampionshipMode().FindDriverPosition(ProfileManager.Instance.GetPlayerData(i).m_profileName, ref seatIndex))
                    {
                        // Check if index already used, and that the track has a locator for it
                        if ((usedGridPositions & (1 << (seatIndex & 31))) == 0 && seatIndex < GridStartPositions.Length)
                        {
                            usedGridPositions |= (1 << (seatIndex & 31));
                            gridIndex = seatIndex;
                            useRandom = false;
                        }

                    }
                }
                else
                {
                    useRandom = true; // Not clever enough for this yet
                }
            }

            // Chances are they'll be used by another grid position so use random
            if (useRandom)
            {
                int randomIndex = 0;
                do
                {
                    // Keeps drawing until it finds a seat whose bit in usedGridPositions is clear.
                    // Seats are drawn only from those the track has a locator for (and below
                    // MaxPlayers); the loop above stops once every locator is used, so one is
                    // still free. The bit index is masked to 0..31, so seats 32 and above share
                    // bits with lower seats.
                    randomIndex = Random.Range(0, System.Math.Min(MaxPlayers, GridStartPositions.Length));
                } while ((usedGridPositions & (1 << (randomIndex & 31))) != 0);
                seatIndex = randomIndex;
                gridIndex = seatIndex;

                usedGridPositions |= (1 << (seatIndex & 31));
            }


            gridPosIndex++;
            Player player = null;

            // If we create a player kart, link him with this manager to add cameras, reset atc.
            if (i == 0)
            {
                player = KartManager.Instance.CreateKart(KartManager.KartType.MainKart, Player.PlayerType.Human, i, seatIndex, ProfileManager.Instance.GetPlayerData(0).m_profileName, GridStartPositions[gridIndex].transform.position, GridStartPositions[gridIndex].transform.rotation);
                humanPlayer = player.GetComponent<Player>();

                if (NetworkLogin.Instance && NetworkLogin.Instance.JoinedRoom())
                {
                    NetworkLogin.Instance.GetServer().SetPlayerConnection(humanPlayer.OnlinePlayerIndex, humanPlayer);
                }

                // Set start speed for races
                float startSpeed = GetAIManager().GetPlayerStartSpeed();
                player.GetComponent<KartController>().MaxSpeed = startSpeed;
                player.GetComponent<KartController>().SetDefaultSpeed(startSpeed);

                humanPlayer.SetName(ProfileManager.Instance.GetPlayerData(0).m_profileName);
            }
            else
            {
                // In an online room, slots 1..humanPlayerCount belong to remote humans, so no kart
                // is created for them here.
                if (humanPlayerCount > 0 && (i <= humanPlayerCount))
                {
                    continue; // already sorted 
                }

                // Create AI players
                if (humanPlayerCount < 1)
                {
                    // A new name and horn are only picked for a fresh race or the first track of a
                    // championship. Later championship tracks keep the stored profile name and
                    // horn.
                    if (!GameSystem.Instance.GetChampionshipMode().ModeInProgress() || GameSystem.Instance.GetChampionshipMode().CurrentTrackProgress() == 0)
                    {
                        // Choose a new name
                        int randomNameIndex = 0;
                        do
                        {
                            // Random.Range with int arguments excludes its upper bound, so any
                            // name in the list can be drawn. The loop only ends while an unused
                            // name remains.
                            randomNameIndex = Random.Range(0, m_randomNames.Length);
                        } while ((m_namesChosen & (1 << (randomNameIndex & 31))) != 0); // Don't select an existing name
                        m_namesChosen |= (1 << (randomNameIndex & 31));
                        string botName = m_randomNames[randomNameIndex];
                        botName += "-";
                        botName += "Bot";

                        ProfileManager.Instance.SetPlayerName(i, botName);

                        // Choose a new horn indesx
                        int randomHornIndex = 0;
                        do
                        {
                            // The upper bound is exclusive, so the last horn is never chosen. If
                            // every other horn is already marked in m_hornsChosen, this loop never
                            // ends, and m_hornsChosen is not reset in Start.
                            randomHornIndex = UnityEngine.Random.Range(0, GameSystem.Instance.GetHornCustomisation().HornDataDescription.Length - 1);
                        } while ((m_hornsChosen & (1 << (randomHornIndex & 31))) != 0); // Don't select an existing horn

                        m_hornsChosen |= (1 << (randomHornIndex & 31));
                        ProfileManager.Instance.SetHornIndex(i, randomHornIndex);
                    }

                    // AI karts are placed by seatIndex, while the human kart is placed by
                    // gridIndex. Every path that sets useRandom leaves the two equal, except an
                    // online human kart.
                    player = KartManager.Instance.CreateKart(KartManager.KartType.AIKart, Player.PlayerType.AI, -1, seatIndex, ProfileManager.Instance.GetPlayerData(i).m_profileName, GridStartPositions[seatIndex].transform.position, GridStartPositions[seatIndex].transform.rotation);
                    // From here humanPlayer refers to this AI kart's Player. The shared code below
                    // reads its type to tell AI from human.
                    humanPlayer = player.GetComponent<Player>();
                    player.name = player.name + " " + i.ToString();
                    // Setup AI

                    VRWaypointCircuit waypointC = UnityEngine.Object.FindObjectOfType<VRWaypointCircuit>();

                    if (waypointC)
                    {
                        m_AIManager.AI.WayPointCircuit = waypointC;
                        humanPlayer.SetAITarget(waypointC);                 // Tell the car what track to use
                    }

                    humanPlayer.SetPlayerType(Player.PlayerType.AI);

                    player.GetComponent<VRCarAIControl>().SetSpeedMultiplier(GetAIManager().GetKartSpeed(i));
                    humanPlayer.SetName(ProfileManager.Instance.GetPlayerData(i).m_profileName);

                    if (Random.Range(0.0f, 1.0f) < 0.5f) // 50% chance to gain a speed boost
                    {
                        humanPlayer.GetComponent<KartUserControl>().EnableStartBoost();
                    }


                }
                else
                {
                    break;
                }
            }

            if (player)
            {
                player.transform.parent = this.gameObject.transform; // Set this as the parent
                if (humanPlayer.GetPlayerType() == Player.PlayerType.AI)
                {
                    // AI karts leave the grid in a stagger. A kart in seat 3 waits 3 ×
                    // AIGridStartOffset.
                    humanPlayer.SetGridTime(m_AIManager.AI.AIGridStartOffset * seatIndex);
                }

                if (!GameSystem.Instance.GetChampionshipMode().ModeInProgress() || GameSystem.Instance.GetChampionshipMode().CurrentTrackProgress() == 0)
                {
                    if (humanPlayer.GetPlayerType() == Player.PlayerType.AI)
                    {
                        ProfileManager.Instance.ChooseRandomColours(i);
                    }
                    ProfileManager.Instance.ResetChampionPoints(i);
                }

                if (GameSystem.Instance.GetChampionshipMode().ModeInProgress())
                {
                    ProfileManager.PlayerData playerData = ProfileManager.Instance.GetPlayerData(i);
                    // PlayerData is a struct: this clears the points on a copy that is never
                    // stored, so the championship points carry over from track to track.
                    playerData.m_championPoints = 0;
                }
                

                ProfileManager.Instance.SetColoursOnPlayer(ref humanPlayer, i); // Either human or AI

                // Need this to grab info from the database
                humanPlayer.LocalPlayerIndex = i;
                humanPlayer.NewGridPosition = gridIndex;
                
            }

            if (player)
            {
                // Add this player to the player list
                m_playerList.Add(player.GetComponent<Player>()); // Store separately if required
            }

        }

    }

    public void SetExhaust(int exhaustIndex, Player kart, int playerIndex)
    {
        // A null entry in ExhaustList means that index has no exhaust, and the kart keeps whatever
        // KartExhaust it already had.
        if (ExhaustList[exhaustIndex] != null)
        {
            KartExhaust skidMarksPrefab = ExhaustList[exhaustIndex].GetComponent<KartExhaust>();
            KartExhaust exhaust = Object.Instantiate(skidMarksPrefab) as KartExhaust;
            exhaust.transform.parent = kart.ExhaustLocator;
            exhaust.transform.localPosition = Vector3.zero;
            exhaust.transform.localRotation = Quaternion.identity;
            kart.KartExhaust = exhaust;
        }
    }

    void Update()
    {
        UpdateRaceOrder();
        UpdateNameTags();
    }

    void UpdateNameTags()
    {
        m_nameTagDistanceList[0] = float.PositiveInfinity;
        m_nameTagDistanceList[1] = float.PositiveInfinity;
        m_nameTagIndexList[0] = -1;
        m_nameTagIndexList[1] = -1;

        for (int i=0; i<m_playerList.Count;i++)
        {
            if (!m_playerList[i])
                continue;

            if(!m_playerList[i].NameObject)
                continue;

            Vector3 dirFromAtoB = m_playerList[i].transform.position - CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.position;

            Vector3 cameraForward = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.forward;

             // angle between
            
            float sqrMag = dirFromAtoB.sqrMagnitude;
            // Only karts within 80 units of the camera are considered, since 80² = 6400. Squared
            // distances avoid a square root.
            if (sqrMag < 6400f)
            {
                float angle = Vector3.Angle(cameraForward, dirFromAtoB.normalized);
                // Only karts within 40° of where the camera faces can get a badge.
                if (angle < 40f) // within camera's cone of vision
                {
                    // A nearer kart takes slot 0 and the old slot 0 moves down into slot 1, so
                    // the two kept karts are the two nearest.
                    if (sqrMag < m_nameTagDistanceList[0])
                    {
                        m_nameTagIndexList[1] = m_nameTagIndexList[0];
                        m_nameTagDistanceList[1] = m_nameTagDistanceList[0];
                        m_nameTagIndexList[0] = i;
                        m_nameTagDistanceList[0] = sqrMag;
                    }
                    else if (sqrMag < m_nameTagDistanceList[1])
                    {
                        m_nameTagIndexList[1] = i;
                        m_nameTagDistanceList[1] = sqrMag;
                    }
                }
            }
         }

        for (int i=0; i<m_playerList.Count;i++)
        {
            if (!m_playerList[i])
                continue;

            if (!m_playerList[i].NameObject)
                continue;


            // Exactly the karts chosen above grow their badge, and every other badged kart
            // shrinks, every frame.
            if (i == m_nameTagIndexList[0] || i == m_nameTagIndexList[1])
            {
                m_playerList[i].NameObject.GetComponent<NameBadge>().SetState(NameBadge.NameState.Grow);
            }
            else
            {
                m_playerList[i].NameObject.GetComponent<NameBadge>().SetState(NameBadge.NameState.Shrink);
            }
        }

     }

    public List<Player> GetPlayerList()
    {
        return m_playerList;
    }

    public void UpdateRaceOrder()
    {
        // Reset data before update
        m_positionDataList.Clear();

        for (int i = 0; i < m_playerList.Count; i++)
        {
            // DestroyNonHumanPlayers leaves null entries in the list, so the list indices stay
            // stable for pData.index.
            if (m_playerList[i] == null) continue; // Not in use
            m_playerList[i].PrevRaceOrder = m_playerList[i].CurrentRaceOrder;
            PositionData pData = new PositionData();
            pData.index = i;
            // The distance along the track is negated so that the ascending Sort puts the kart
            // furthest along first. That kart gets race order 0.
            pData.position = -m_playerList[i].PointOnTrack(false);
            m_positionDataList.Add(pData);
        }

        m_positionDataList.Sort();
        // Game and above should always run. Set the order on the player for quick access and unity inspector data
        // This is because when we are in the changer scene, the car is moved around the scene, messing the order up
        if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game)
        {
            Player humanPlayer = null;
            Instance.GetHumanPlayer(ref humanPlayer);

            for (int i = 0; i < m_positionDataList.Count; i++)
            {
                m_playerList[m_positionDataList[i].index].CurrentRaceOrder = i;
            }
        }
    }

    private void CreateSkids()
    {
        // First create a new GameObject to hold the skids in
        if (skidTrailPrefab != null)
        {
            m_skidRoot = new GameObject("SkidPool");
            m_skidRoot.transform.parent = gameObject.transform;

            // Up to MaxSkidsPerWheel trails are created once and kept inactive until used. Skids
            // are taken from this pool rather than created during the race.
            for (int i = 0; i < m_skidPool.Length; i++)
            {
                m_skidPool[i] = Instantiate(skidTrailPrefab) as Transform;

                if (m_skidPool[i] != null)
                {
                    // Set parent to the skid root
                    m_skidPool[i].parent = m_skidRoot.transform;

                    m_skidPool[i].gameObject.SetActive(false);
                }

            }
        }

    }

    // Find next skid particle available 
    public Transform FindSpareSkid()
    {
        int currentSkid = m_currentSkid;

        // A round-robin index: after the last pooled skid it wraps back to 0 and reuses the oldest
        // one, even if that one is still active.
        m_currentSkid = (m_currentSkid + 1) % (m_skidPool.Length);

        return m_skidPool[currentSkid];

    }

    public void FreeSkid(GameObject skidObject)
    {
        // The skid goes back under the pool root so it is not destroyed with the kart it was
        // attached to.
        skidObject.transform.parent = m_skidRoot.transform; // Parent to the root
        skidObject.SetActive(false);
    }

    public void DetachSkid(GameObject skidObject)
    {
        // Keep active, remove parenting
        skidObject.transform.parent = m_skidRoot.transform;
    }

    public List<PositionData> GetRaceOrder()
    {
        return m_positionDataList;
    }
}
