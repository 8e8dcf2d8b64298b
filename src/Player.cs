using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class Player : MonoBehaviour
{
    #region LocalVariables
    const float ShadowDistance = 40.0f;                  // Distance from camera to enable shadow
    const float TopSpeedForSpeedMultiplier = 40.0f;      // Above this speed, the speed multiplier will always be 1

    const float ReductionSpeedMultiplier = 0.2f;
    const float k_kartRespawnTrackOffset = 10.0f;
    const float ShieldFlashSpeed = 0.1f;         // Flash on/off every this many seconds
    const float ShieldTransitionTime = 0.5f;     // The time that the shield takes to switch between states
    const float ShieldColourTime = 10.0f;
    const float NumSpeedPickups = 10.0f;
    const float SpeedPickupReductionSpeed = 20.0f;

    [SerializeField]
    public Transform CameraLocator;             // The world point that the camera should follow

    [SerializeField]
    public GameObject NameObject;               // Game object that is visible only for network, used for multiple nametags

    [SerializeField]
    Text NameField;                             // Text component of the name object used for multiple nametags

    [SerializeField]
    public MeshRenderer NameColours;            // Underglow prefab, renderer used for setting colours of it

    [SerializeField]
    AudioSource HornSource;                     // Source of horn audio

    [SerializeField]
    AudioSource LightSwitchSource;              // Source of light switching on and off

    [SerializeField]
    public Transform ExhaustLocator;            // The Transform of the exhaust slot for a kart
    
    [SerializeField]
    GameObject HeadlightL;                      // Left headlight object
    
    [SerializeField]
    GameObject HeadlightR;                      // Right headlight object

    [SerializeField]
    TextMesh NamePlate;                         // Main nameplate on the back of the kart

    [SerializeField]
    GameObject BubbleShieldObject;              // Bubble shield object of the player

    [SerializeField]
    GameObject ReverseDisruptObject;            // Reverse disrupt object of the player

    [SerializeField]
    GameObject WarningLightFeedback;            // Special white light to warn the player about missiles locking on

    [SerializeField]
    Transform MirrorRoot;                       // The root of the mirror

    [SerializeField]
    KartGeometry DefaultGeometry;               // The default kart model

    [SerializeField]
    KartGeometry NetworkGeometry;               // The model for online

    [SerializeField]
    KartWheel BackLeft;                         // Left rear wheel cache

    [SerializeField]
    KartWheel FrontLeft;                        // Left front wheel cache

    [SerializeField]
    KartWheel FrontRight;                       // Right front wheel cache

    [SerializeField]
    public AudioSource PickupAudioSource;       // The audio source for picking up boosts
    
    [SerializeField]
    Subtitles SubtitleUI;                       // Popup text for subtitles
    
    [SerializeField]
    AudioClip ShieldPowerDownAudio;             // SFX for when the shield has been deflected by impacts and hits
    
    [SerializeField]
    AudioClip StartBoostSFX;                    // SFX for when a boost happens at the start of the race
    
    [SerializeField]
    AudioClip CurbImpactSFX;                    // SFX for when a kart hits a curb

    [SerializeField]
    AudioClip[] EngineSplutterSFX;              // SFX for exhaust burps when blown with a weapon

    [SerializeField]
    AudioClip[] SceneryImpactSFX;               // SFX for when a kart hits the scenery

    [SerializeField]
    AudioClip[] KartImpactSFX;                  // SFX for when a kart hits another kart

    [SerializeField]
    AudioSource ImpactAudioSource;              // The audio source for impacts

    public AudioSource MeterFillAudioSource;    // The audio source for the static / rising whine when picking up a boost

    public Transform MergeLocator;              // Locator to merge to from start line

    public WeaponControl WeaponControlObject;

    [SerializeField]
    Vector3 PlayerHeadAngle = new Vector3(30.0f, 45.0f, 30.0f); // Angle for head to turn when looking back

    [SerializeField]
    float CutoutTime = 6.0f;                    // Time in seconds that this kart is affected by weapon

    KartGeometry m_currentGeometry = null;      // Current geometry of the kart

    bool m_gameSeup = false;                    // Set up reference to circuit etc
    bool m_networkSetup = true;

    string m_nameString = System.String.Empty;    // String of the name of the player, used for nameplate on back of kart

    PlayerType m_playerType = PlayerType.AI;    // The type of player, not used much now

    float targetHelmetY = 0.0f;                 // The target y rotation for the helmet, used for when driver is looking back
    float targetHelmetX = 0.0f;                 // The target x rotation for the helmet

    Player m_overtakenPlayer = null;            // If another player was overtaken, we reference it here, so we can look back
    float m_lookAtOvertaken = 0.0f;             // Timer to rotate head
    bool m_tauntOvertaken = false;              // Taunt them with an air horn
    float m_startLineHornTime = 0.0f;           // For AI only, randomly spaced playback of horn
    float m_targetSteeringAngle = 0.0f;         // The target steering angle over the network

    LapData m_lapData;                          // Timer to record all lap times
    bool m_midLineCrossed = false;              // Check to see if mid line has been crossed, so lap is valid

    bool m_lapTimesStarted = false;             // Used for initial lap crossing, used for LapData above.

    int m_currentLineIndex = 0;                 // Current Waypoint index in the AI circuit
    int m_currentWayPointIndex = 0;             // Total waypoints passed over all laps

    float m_pointOnTrack = 0.0f;                // The distance along the AI circuit that the kart is, based on waypoints only
    float m_localPointOnTrack = 0.0f;           // Distance between current waypoint and next waypoint
    float m_singleLapPointOnTrack = 0.0f;       // Only the distance on the current lap
    float m_previousPointOnTrack = 0.0f;        // The previous frame's distance along the track
    float m_previousPointOnTrackSingle = 0.0f;  // The previous frame's distance along the track on just the current lap

    VRWaypointCircuit m_circuitPath = null;     // Reference to circuit path
    Vector3 m_closestPositionOnTrack;           // The closest position on the track
    Vector3 m_closestDirectionOnTrack;          // The closest forward direction on the track to this kart

    int m_finalPosition = 0;                    // Used for storing the final position of this kart found from the game

    Vector3 m_prevPosition;                     // Used for checked travelling distances in a single frame

    GameObject m_targetAIObject = null;         // GameObject which by nature of having a waypoint progress tracker and an AI control, locks into the track
        
    bool m_weaponEnabled = false;               // Has this player got a weapon now?
    float m_shieldTimer = 0.0f;                 // Timer that can be used for animating the player's shield

    ShieldState m_shieldState = ShieldState.None;
    Vector3 m_headlightZonePos = Vector3.zero;
    bool m_inHeadlightZone = false;
    Color m_shieldColour;

    AudioSource m_playerAudioSource;            // The secondary audio source on a player, used for announcers usually

    int m_targettedRefCount = 0;                // The reference count for the amount of times a weapon has been fired at this target

    float m_targetAlpha = 1.0f;                 // The shield fade target alpha
    float m_currentAlpha = 0.0f;                // The shield current alpha value used for fade in and out
    float m_choiceTimer = 0.0f;                 // The timer before the next weapon is shown during the roulette before selecting a weapon

    int m_onlinePlayerIndex = 0;                // The online player index received from the NetworkLogin class, used for setting up text
    bool m_placedOnGrid = false;                // Has the kart been placed on the grid yet? through a transition.
    float m_gridTimer = 0.0f;                   // Only used in online mode, is set in a coroutine in Gameplay.cs


    float m_ignitionTimer = 0.0f;               // Timer to start the engine
    bool m_engineStarted = false;               // Bool to see if engine is on

    bool[] m_offroad = null;                    // Array of per wheel offroad detection
    bool m_anyOffroad = false;                  // true if any in the above array are true

    float m_slipstreamTime = 0.0f;              // local var to help mitigate going behind for a short while
    float m_slipstreamDurationTimer = 0.0f;     // local var to check if the kart is doing a slipstream manoeuvre

    float m_speedBoostAmount = 0.0f;            // A speed boost that the player proceedings to consume

    bool m_correctOrientationNow = false;       // Sometimes a kart can become flipped at the start of the race, so correct it!
    Vector3 m_correctOrientation = Vector3.forward;

    PlayerFinishedState m_playerFinishState = PlayerFinishedState.None; // Which results state is the player in
    #endregion

    #region PublicStructsEnums
    public struct LapData
    {
        public int count;                 // Lap count, how many have been finished
        public float[] lapTime;           // Array of single lap times, to be used for proper last minute lap checks
        public float totalTime;           // Total race time at the end of the race, stored for updating network
        public float totalAvgTime;        // A pre-calculated time so that no additional calculations are used
    }
    
    public enum PlayerType
    {                           // Player type
        Human,                  // Typically 'LocalPlayer'
        AI,                     // AI case, no input from controller or network
        Network,                // Network case, uses network data for driver markers and steering, but uses the kart physics on device
        Network_Debug,          // Network case, for demos, but uses no network data! Basically for exterrnal NPC karts for effect and use in LAN testing
        NoType,                 // No type given yet, e.g. an online kart whose network data has not arrived
    };

    public enum PlayerSFXType
    {                      // Player SFX type
        ShieldPowerDown,   // Used for shield sputter and playing when a bomb head / player is hit
        StartBoost,        // Used for negative player for starting the race early
        EngineSplutter,    // Used for exhaust backfires when a boost is received
        SceneryImpact,     // For impacting things in the world
        KartImpact,        // For impacting another kart
        CurbImpact,        // For impacting a kerb - also used for wheel wells and similar
    }
    
    public enum PlayerFinishedState
    {                       // Determines the state of the player when and after the finish line has been crossed, used for results
        None = 0,           // Player has not finished yet
        ReadyForResults,    // We display the driver position, no helmets visible, plus return to show weapon choice.
        InResults,          // Player has no say on exhaust, helmets etc now comes from server
    };

    enum ShieldState
    {                       // Local rendering state of the bubble shield
        None,
        BecomingEnabled,
        Enabled,
        Hit,
        BecomingDisabled,
    };
    #endregion

    #region PublicFunctions
    public NameBadge NameBadge
    {
        // Reference to the NameBadge script which handles formatting.
        get;
        private set;
    }

    public int LocalPlayerIndex
    {
        // For multiple nametags, which player index in the login manager this player refers to and which nameplate to use
        get;
        set;
    }

    public bool InGame
    {
        get;
        set;
    }

    public KartGeometry GetKartGeometry()
    {
        return m_currentGeometry;
    }

    public LapData LapDataEntry
    {
        // Entry for other classes to read.
        get { return m_lapData; }
        set { m_lapData = value; }
    }

    public bool LapTimeStarted
    {
        // Entry for other classes to read.
        get { return m_lapTimesStarted; }
    }

    public float NetworkSteeringAngle
    {
        //Current steering angle over the network
        get;
        set;
    }

    public float ToxicTimer
    {
        // Set up by weapon manager, this is the timer that checks if the kart is within the toxic zone directly after the toxic weapon has been hit
        get;
        set;
    }

    public Vector3 ClosestDirOnTrack
    {
        // Used for AI on training track
        get { return m_closestDirectionOnTrack; }
    }

    public KartExhaust KartExhaust
    {
        // set from player manager
        get;
        set;
    }

    public int FinalPosition
    {
        get { return m_finalPosition; }
        set { m_finalPosition = value; }
    }

    public WeaponManager.WeaponType WeaponType
    {
        // Used for checking what weapon this player has for shooting it off
        get;
        set; 
    }

    public WeaponManager.WeaponType WeaponTypeToRender
    {
        // Depending on the last timer at the end of the random choices, this will be the deciding weapon
        get;
        set;
    }

    public WeaponManager.WeaponType LastWeaponType
    {
        // Used for checking what the last weapon was when a roulette is happening
        get;
        set;
    }

    public int PrevRaceOrder
    {
        // used for the horn taunting
        get;
        set;
    }

    public int CurrentRaceOrder
    {
        // used for the horn taunting
        get;
        set;
    }

    public void SetBeingTargetted(bool set)
    {
        if (set)
        {
            // This is a reference count rather than a flag, so several weapons can target the kart
            // at once. Releasing never takes the count below 0.
            m_targettedRefCount++;
        }
        else
        {
            if (m_targettedRefCount > 0)
                m_targettedRefCount--;
        }
    }

    public void PlayOneShotAudio(PlayerSFXType type)
    {
        // A pooled copy of the pickup source plays clips and is destroyed 0.5 s after the clip
        // ends. For impact types (played on ImpactAudioSource) the copy gets no clip and is
        // destroyed at once.
        AudioSource source = (AudioSource)Instantiate(PickupAudioSource);

        AudioClip clip = null;

        source.transform.parent = this.transform;
        source.transform.localPosition = Vector3.zero;

        switch (type)
        {
            case PlayerSFXType.ShieldPowerDown:
                clip = ShieldPowerDownAudio;
                break;
            case PlayerSFXType.StartBoost:
                clip = StartBoostSFX;
                break;
            case PlayerSFXType.EngineSplutter:
                // Random.Range with an int upper bound excludes that bound, so the index stays
                // valid. An empty clip array would throw here.
                clip = EngineSplutterSFX[UnityEngine.Random.Range(0, EngineSplutterSFX.Length)];
                break;
            case PlayerSFXType.SceneryImpact:
                ImpactAudioSource.clip = SceneryImpactSFX[UnityEngine.Random.Range(0, SceneryImpactSFX.Length)];
                ImpactAudioSource.Play();
                break;
            case PlayerSFXType.KartImpact:
                ImpactAudioSource.clip = KartImpactSFX[UnityEngine.Random.Range(0, KartImpactSFX.Length)];
                ImpactAudioSource.Play();
                break;
            case PlayerSFXType.CurbImpact:
                clip = CurbImpactSFX;
                break;
        }

        if (clip)
        {
            source.PlayOneShot(clip);
            GameObject.Destroy(source.gameObject, clip.length + 0.5f);
        }
        else
        {
            GameObject.Destroy(source.gameObject);
        }
    }

    public bool IsPlayingAudio()
    {
        if (m_playerAudioSource)
        {
            return m_playerAudioSource.isPlaying;
        }
        else
        {
            return false;
        }
    }

    public void PlayAudio(AudioClip audioClip)
    {
        if (m_playerAudioSource)
        {
            m_playerAudioSource.clip = audioClip;
            m_playerAudioSource.Play();
            if (SubtitleUI)
            {
                SubtitleUI.SetText(audioClip, m_playerAudioSource);
            }
        }
    }

    public float GetSteeringAngle()
    {
        //Current steering angle on the local machine through input
        return GetComponent<KartUserControl>().GetSteeringAngle();
    }

    public bool IsBeingTargetted()
    {
        return (m_targettedRefCount > 0);
    }	
    
    public void ResetWayPoints()
    {
        // Player doesn't need to know about waypoints and this is only really used for AI
        if (GetPlayerType() == PlayerType.Human)
            return;

        m_currentLineIndex = 0;
        m_currentWayPointIndex = 0;

        // Put the target object back on track with its waypoint progress
        if (GetComponent<VRWaypointProgressTracker>())
        {
            GetComponent<VRWaypointProgressTracker>().Reset();
        }
    }

    public void EnableReverseDisrupt(bool enable)
    {
        if (GetPlayerType() != PlayerType.Human)
            return;

        if (enable)
        {
            EnableWarningLightFeedback(false);
        }
        if (ReverseDisruptObject)
        {
            ReverseDisruptObject.SetActive(enable);
        }
    }

    public void EnableWarningLightFeedback(bool enable)
    {
        if (GetPlayerType() != PlayerType.Human)
            return;

        if (WarningLightFeedback)
        {
            WarningLightFeedback.SetActive(enable);
        }
    }


    public void SetShieldEnabled(bool enabled)
    {
        if (enabled)
        {
            SetShieldState(ShieldState.Enabled);
        }
        else
        {
            // If it's not being set to one shot only
            if (GetPlayerType() == PlayerType.Human)
            {
                PlayOneShotAudio(PlayerSFXType.ShieldPowerDown);
            }
            SetShieldState(ShieldState.BecomingDisabled);
        }

    }
    
    public void ForceEffectsOff()
    {
        BubbleShieldObject.SetActive(false);
        SetShieldState(ShieldState.None);
        EnableReverseDisrupt(false);
        EnableWarningLightFeedback(false);
        
        // Ensure this is disabled as it's an effect that only the local player has
        if (GetPlayerType() == PlayerType.Human)
        {
            CameraManager.Instance.EnableLowPassFilter(false);
        }
        m_inHeadlightZone = false;
        GetComponent<KartController>().EnableSpeedBoost(false, false);
    }

    public bool IsShieldEnabled()
    {
        return (m_shieldState != ShieldState.None);
    }

    public int CurrentOcclusionZone
    {
        get;
        set;
    }

    public float WeaponTypeTimer
    {
        // timer for randomly spinning weapon type slot for HUD
        get;
        set; 
    }
    
    public PlayerFinishedState PlayerFinishState
    {
        // State of player during race results
        get { return m_playerFinishState; }
        set { m_playerFinishState = value; }
    }

    public void DisableNameBadge()
    {
        if (NameObject)
        {
            NameObject.gameObject.SetActive(false);
        }
    }


    public void EnableNameBadge()
    {
        if (NameObject)
        {
            NameObject.gameObject.SetActive(true);
        }
    }

    public int GetCurrentLap()
    {
        return m_lapData.count;
    }

    public float LastPointOnTrack(bool singleLapOnly = false)
    {
        if (singleLapOnly)
        {
            return m_previousPointOnTrackSingle;
        }
        return m_previousPointOnTrack;
    }

    public float PointOnTrack(bool singleLapOnly = false)
    {
        if (singleLapOnly)
        {
            return m_singleLapPointOnTrack;
        }
        return m_pointOnTrack;
    }

    public bool GridTimerIsGo()
    {
        return (m_gridTimer <= 0.0f);
    }

    public void SetGridTime(float gridTime)
    {
        m_gridTimer = gridTime;
    }

    public int OnlinePlayerIndex
    {
        // Unified index so that nameplates can be linked
        get { return m_onlinePlayerIndex; }
        set { m_onlinePlayerIndex = value; }
    }

    public int SeatIndex
    {
        // Networked seat index
        get;
        set;
    }

    public bool MasterIsHappy
    {
        // Master is the player who has been the first to cross the finish line, this is used to tell the server whether the full race can be sent
        get;
        set;
    }

    public int NewGridPosition
    {
        // Used if waiting for a new grid position as sent from the server to match race position in last race
        get;
        set;
    }

    public int WeaponTargetIndex
    {
        // Used if a weapon has a target, actually it's a reference to the target player of this kart used for placing it in the portal or dropping on a bomb head
        get;
        set;
    }

    public bool PlacedOnGrid()
    {
        // Used in the Gameplay class to figure out if the karts have been put on the grid yet, especially transitions or first avaialble arrivals from multiplayer
        return m_placedOnGrid;
    }

    public PlayerType GetPlayerType()
    {
        return m_playerType;
    }

    public void SetPlayerType(PlayerType type)
    {
        m_playerType = type;
    }

    public Vector3 GetPreviousPosition()
    {
        return m_prevPosition;
    }

    public void SetHornClip(AudioClip clip)
    {
        HornSource.clip = clip;
        HornSource.Play();
    }

    public void SetAITarget(VRWaypointCircuit path)
    {
        // AI specific
        GetComponent<VRWaypointProgressTracker>().SetCircuit(path);
        GetComponent<VRWaypointProgressTracker>().target = m_targetAIObject.transform;
        GetComponent<VRCarAIControl>().SetTarget(m_targetAIObject.transform);
    }

    public void EnableWeapon(bool enable)
    {
        m_weaponEnabled = enable;

        if (enable)
        {
            // on weapon enabled, randomly show a weapon for two secs
            WeaponTypeTimer = 2.0f;
            m_choiceTimer = 0.0f;

            // Choose an initial weapon type.
            WeaponType = WeaponManager.Instance.ChooseRandomWeapon(this);
            WeaponTypeToRender = WeaponType;
        }
    }

    public void GivePlayerWeapon(WeaponManager.WeaponType weapon)
    {
        WeaponTypeTimer = 0.02f;
        WeaponType = weapon;
        WeaponTypeToRender = weapon;
        m_weaponEnabled = true;
    }

    public bool WeaponEnabled()
    {
        return m_weaponEnabled;
    }

    public string GetDisplayName()
    {
        return m_nameString;
    }

    public void SetName(string name)
    {
        m_nameString = name;
        if (NameField)
        {
            NameField.text = m_nameString;
            if (NamePlate != null)
            {
                NamePlate.text = NameField.text;
            }
        }
    }

    public void StopExhaust()
    {
        //for animating the exhaust
        KartExhaust.StopExhaust();
        GetComponent<KartController>().StopAllParticles();
    }

    // returns true if effect was applied to player
    public bool HitByWeapon(Gameplay.HitByType hitType= Gameplay.HitByType.NormalWeapon)
    {
        // In the Practice3 tutorial step a hit only pops a balloon and counts as applied, even
        // through a shield.
        if (FTUE.Instance.State == FTUE.FTUEState.Practice3) {
            FTUE.Instance.HitBalloon();
            return true;
        }
        if (IsShieldEnabled())
        {
            // Keep the shield
            SetShieldState(ShieldState.Hit);
            return false;
        }
        GetComponent<KartController>().Immobilize(CutoutTime, hitType);
        return true;
    }

    public void SetOffroad(bool offroad, int index)
    {
        m_offroad[index] = offroad;
    }

    public bool IsOffroad()
    {
        return m_anyOffroad;
    }

    public float GetSpeedPickupAmount()
    {
        return m_speedBoostAmount;
    }

    public bool AddBoostAmount()
    {
        // Once the jar is full the pickup is refused, and the false result tells the caller the
        // pickup was not used.
        if (m_speedBoostAmount < 1.0f)
        {
            // 0.1f is 10 boosts required often, sometimes fewer
            float val = ShieldFlashSpeed;

            // just after using a boost, add an extra 50% boost to the top of the jar
            if (m_speedBoostAmount < 0.01f)
            {
                val += (val * 0.5f);
            }

            m_speedBoostAmount += val;

            if (m_speedBoostAmount > 1.0f)
            {
                m_speedBoostAmount = 1.0f;
            }

            return true;
        }

        // return false if too many boosts for now
        return false;
    }

    public void AddBoostAmount(float amountToAdd)
    {
        m_speedBoostAmount += amountToAdd;

        if (m_speedBoostAmount > 1.0f)
        {
            m_speedBoostAmount = 1.0f;
        }
    }

    public void ForceEndOfRaceForAI()
    {
        // Brings the AI into the race results with approximated data, runs on network
        if (PlayerFinishState != PlayerFinishedState.None)
            return;

        Player player = null;
        PlayerManager.Instance.GetHumanPlayer(ref player);
        PlayerFinishState = PlayerFinishedState.ReadyForResults;
        // The AI keeps its own running total (the time raced so far), at least the human player's
        // total time. A lap count of 0 gives an infinite or NaN average here.
        m_lapData.totalTime = Mathf.Max(m_lapData.totalTime, player.m_lapData.totalTime);
        // This runs once, because the state is set to ReadyForResults on the first call.
        m_lapData.totalAvgTime = m_lapData.totalTime / (float)m_lapData.count;
    }
    #endregion
    #region Unity
    void Awake()
    {
        NewGridPosition = -1;
        MasterIsHappy = false;

        // Get the correct geometry for either network or standard karts
        SetupKartGeometry();

        InGame = true;

        SeatIndex = -1;

        // SetOffroad and CheckForOffroad use indices 0..3.
        m_offroad = new bool[4]; // four wheels per kart

        // Construct the GameObject target to move around a pseudo circuit
        m_targetAIObject = new GameObject();
        m_targetAIObject.transform.parent = this.transform;

        if (BubbleShieldObject)
        {
            if (BubbleShieldObject.activeSelf)
            {
                BubbleShieldObject.SetActive(false);
            }
            // The base tint is saved once, and all shield fades and flashes are computed from it.
            m_shieldColour = BubbleShieldObject.GetComponent<Renderer>().material.GetColor("_TintColor");
        }

        // Name badge used for formatting the nametag
        if (NameObject)
        {
            NameBadge = NameObject.GetComponent<NameBadge>();
        }

        // The last weapon type to be shot
        LastWeaponType = WeaponManager.WeaponType.Max;
    }
	
    void Start()
    {
        // Start setup
        m_ignitionTimer = 0.0f;
        m_engineStarted = false;

        m_midLineCrossed = false;
        m_lapTimesStarted = false;
        m_placedOnGrid = false;

        m_targetAIObject.transform.parent = this.transform;

        if (NameObject && GetPlayerType() == PlayerType.Human)
        {
            NameObject.gameObject.SetActive(false);
        }

        if (HeadlightL && HeadlightR && GameEntry.Instance)
        {
            // The headlights follow the setting of the loaded track
            HeadlightL.SetActive(GameEntry.Instance.GetLoadedTrack().EnableHeadlights);
            HeadlightR.SetActive(GameEntry.Instance.GetLoadedTrack().EnableHeadlights);
        }

        m_weaponEnabled = false;

        m_playerAudioSource = GetComponent<AudioSource>();

        m_ignitionTimer = Time.time + UnityEngine.Random.Range(0.5f, 3.0f);

        m_slipstreamTime = 0.0f;
        m_slipstreamDurationTimer = 0.0f;

        if (Gameplay.Instance)
        {
            m_circuitPath = Gameplay.Instance.GetCircuitPath();
        }
    }

    void Update()
    {
        // For FEM network reasons
        if (FEMManager.Instance && FEMManager.Instance.InHoldingState && GetPlayerType() == PlayerType.Network)
            return;
     
        // Set up lap data, so there's no null reference exceptions, in online case where not all karts reach race
        // Also constructs an empty array of lap data
        if (!m_gameSeup && Gameplay.Instance)
        {
            m_gameSeup = true;

            if (LapManager.Instance != null)
            {
                m_lapData = new LapData();
                m_lapData.lapTime = new float[LapManager.Instance.GetNumLaps()];
                m_lapData.count = 0;
                m_lapData.totalTime = 0.0f;
                m_lapData.totalAvgTime = 0.0f;

                for (int i = 0; i < LapManager.Instance.GetNumLaps(); i++)
                {
                    m_lapData.lapTime[i] = 0.0f;
                }
            }
            
            if (m_networkSetup == false)
            {
                if (m_circuitPath == null)
                {
                    VRWaypointCircuit foundRace = GameObject.FindObjectOfType<VRWaypointCircuit>();
                    if (foundRace)
                    {
                        SetAITarget(foundRace);

                        if (Gameplay.Instance)
                        {
                            m_circuitPath = Gameplay.Instance.GetCircuitPath();
                        }
                    }
                }
                m_networkSetup = true;
            }


            // Exhaust slot 0 is applied only when the exhaust list is not empty.
            if (PlayerManager.Instance.ExhaustList.Length > 0)
            {
                PlayerManager.Instance.SetExhaust(0, this, LocalPlayerIndex);
            }
        }

        // Update head rotation looking at target, or if online hold var for the look direction of the current character
        UpdateUserHeadRotation();

        if (!Gameplay.Instance)
            return;

        // Used by weapon manager, an impaired rendering effect.
        if (ToxicTimer > 0.0f)
        {
            ToxicTimer -= GameTime.Instance.DeltaTime();
        }

        CheckForIgnition();

        // update offline state
        if (LapManager.Instance != null)
        {
            // Race is active
            UpdateTiming();

            // Always updates even offline as it checks where the kart is on the track
            CheckStartLineCrossing();

            // Only used if a mid line has been assigned into the scene
            CheckMidLineCrossing();
        }

        UpdateSpeedPickups();

        // Check the kart shadow is off unless enable in the scene's game system
        UpdateKartShadow();

        if (KartExhaust)
        {
            KartExhaust.EnableIdleExhaust(GetComponent<KartController>().CurrentSpeed < 2.0f);
        }
        
        // The grid countdown runs only after the race has started, and GridTimerIsGo is true once
        // it reaches 0.
        if (Gameplay.Instance && Gameplay.Instance.RaceStarted() && m_gridTimer > 0.0f)
        {
            m_gridTimer -= GameTime.Instance.DeltaTime();
        }

        //Determine when the player is on the grid and set basic race and nametags
        if (!m_placedOnGrid)
        {
            if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game)
            {
                // Network match should see lobby first, then call this function
                if (GetPlayerType() == PlayerType.Network && NetworkLogin.Instance.JoinedRoom())
                {
                    // Network karts stay hidden until they are in the game, then appear with a
                    // puff.
                    if (InGame)
                    {
                        m_placedOnGrid = true;

                        //Puff when player is placed on grid
                        GameSystem.Instance.GetPuffParticles().DoPuff(transform.position);
                        EnableRendering(true);
                        EnableNameBadge();
                    }
                }
                else
                {
                    m_placedOnGrid = true;
                }

                m_prevPosition = transform.position;
                SetDefaultLineIndex();
            }
        }

        // Animate riders with the steering input
        UpdateAnimations();

        //Checks if the headlights should be switched on depending on the location
        if (GameEntry.Instance == null || GameEntry.Instance.GetLoadedTrack().EnableHeadlights == false)
        {
            // The zone-driven headlights apply only on tracks without always-on headlights. With
            // no GameEntry the zones are always checked.
            CheckForHeadlights();
        }

        // Get the steering angle for a network kart
        if (NetworkLogin.Instance != null && NetworkLogin.Instance.JoinedRoom())
        {
            if (GetPlayerType() == PlayerType.Network)  
            {
                //Receive and inject all network data associated with this kart
                NetworkClient.CharacterData data = new NetworkClient.CharacterData();
                NetworkLogin.Instance.GetClient().GetCharacterListByIndex(SeatIndex, ref data);
                bool receivedData = NetworkLogin.Instance.GetClient().GetCharacterListEvent(SeatIndex, NetworkClient.EventMask.ReceivedNewData);
                if (receivedData)
                {
                    ReceivedNetworkData(ref data);
                    NetworkLogin.Instance.GetClient().UnSetCharacterListEvent(SeatIndex, NetworkClient.EventMask.ReceivedNewData);
                }

                // fancify the jagged network data!
                NetworkSteeringAngle = Mathf.Lerp(NetworkSteeringAngle, m_targetSteeringAngle, 6.0f * GameTime.Instance.DeltaTime());
            }
            else if (GetPlayerType() == PlayerType.Human && CurrentRaceOrder == 0)
            {
                // Next lap update requirements
                NetworkLogin.Instance.SetCurrentLap(LapManager.Instance.GetNumLaps() - GetCurrentLap());
            }
        }

        if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game)
        {
            if (Gameplay.Instance != null && Gameplay.Instance.RaceStarted() && PlayerManager.Instance != null)
            {
                // Any kart can perform this.
                CheckForSlipStream();
            }
        }

        CheckForGameplayEvents();


        // Update the shield state local for the mesh and transparency value, independant of the logic in weapon manager
        UpdateShieldState();

        //Update the race position while skipping updates for karts that are in the finished race state
        if (PlayerFinishState == PlayerFinishedState.None)
        {
            UpdateRacePosition();
        }

        // The weapon roulette is shown only for the human kart, and not in bomb-head mode.
        if (GetPlayerType() == PlayerType.Human && !GameSystem.Instance.BombHeadMode)
        {
            UpdateWeaponChoice();
        }
    }

    void CheckForHeadlights()
    {
        // Only the left light's state is compared. The right light is assumed to be in step with
        // it.
        if (HeadlightL && HeadlightL.activeSelf != m_inHeadlightZone)
        {
            // Set the state on and off for the headlight objects
            if (LightSwitchSource)
            {
                LightSwitchSource.Play();
            }
            
            HeadlightL.SetActive(m_inHeadlightZone);
            HeadlightR.SetActive(m_inHeadlightZone);
        }
    }

    void UpdateWeaponChoice()
    {
        if (WeaponTypeTimer > 0.0f)
        {
            // The roulette runs 2.5 times faster than real time, so the 2 s set in EnableWeapon
            // lasts about 0.8 s. The 0.02 s set in GivePlayerWeapon ends it almost at once.
            WeaponTypeTimer -= 2.5f * GameTime.Instance.DeltaTime();

            // Wait a small while before changing the weapon type, so the user knows when it's landed!
            if (m_choiceTimer > 0.0f)
            {
                m_choiceTimer -= GameTime.Instance.DeltaTime();
            }
            else
            {
                // By offsetting this timer by nearly a frame, this keeps the rate slow and rising
                m_choiceTimer += 0.05f;
                
                int i = (int)WeaponTypeToRender;
                // This cycles through every weapon type below Max and wraps back to 0.
                i = (i + 1) % (int)WeaponManager.WeaponType.Max;
                WeaponTypeToRender = (WeaponManager.WeaponType)i;
            }
        }
        else
        {
            if (WeaponTypeToRender != WeaponType)
                WeaponTypeToRender = WeaponType;
        }
    }

    private void SetDefaultLineIndex()
    {
        // Find which lap generator line the player is closest to, to evaluate which is the current lap
        if (Gameplay.Instance == null)
            return;

        // Some arbitrary massive number which might be faster in the future if more laps are used
        float closestDistSqr = 10000.0f;
        m_currentLineIndex = 0;

        for (int i = 0; i < Gameplay.Instance.GetCircuitPath().Waypoints.Length; i++)
        {
            Vector3 diff = transform.position - Gameplay.Instance.GetCircuitPath().Waypoints[i].position;
            if (diff.sqrMagnitude < closestDistSqr)
            {
                closestDistSqr = diff.sqrMagnitude;
                m_currentLineIndex = i;
            }
        }

        // Check to see which side of the waypoint line the current position is, move to previous if it's on the opposite sides
        Vector3 currentPosNormalized = transform.position - Gameplay.Instance.GetCircuitPath().Waypoints[m_currentLineIndex].position;
        currentPosNormalized.Normalize();

        Vector3 waypointDir = Gameplay.Instance.GetCircuitPath().Waypoints[m_currentLineIndex].forward;

        // The nearest waypoint may lie just ahead of the kart. If the kart is behind that
        // waypoint's plane, the index drops to the previous one, wrapping to the last waypoint
        // when it goes below 0.
        if (Vector3.Dot(currentPosNormalized, waypointDir) < 0.0f)
        {
            m_currentLineIndex--;

            //Keep shifted into the waypoints which are on the circle
            if (m_currentLineIndex < 0)
                m_currentLineIndex = Gameplay.Instance.GetCircuitPath().Waypoints.Length - 1;

        }
    }

    public void UpdateCurrentWayPoint()
    {
        int pointInIndex = 0;
        int segmentIndex = 0;

        Gameplay.Instance.GetCircuitPath().GetClosestPointOnTrack(transform.position, ref pointInIndex, ref segmentIndex);
        int waypointLapDiff = 0;
        
        // How far round the lap did the player progress between the last frame and the current frame, wrapped to lap size (for AI)
        if (pointInIndex < m_currentLineIndex)
        {
            waypointLapDiff = Gameplay.Instance.GetCircuitPath().Waypoints.Length - m_currentLineIndex;
            waypointLapDiff += pointInIndex;
        }
        else
        {
            // Moving backwards is never counted as negative here, because a lower index is read as
            // a forward wrap.
            waypointLapDiff = pointInIndex - m_currentLineIndex;
        }

        // Add this to the total distance
        m_currentLineIndex += waypointLapDiff;
        m_currentWayPointIndex += waypointLapDiff;

        // Keep in the bounds of the lap
        m_currentLineIndex = m_currentLineIndex % Gameplay.Instance.GetCircuitPath().Waypoints.Length;
    }

    private void CheckForOffroad()
    {
        m_anyOffroad = false;

        // The loop runs over exactly four wheels, matching the array created in Awake. SetOffroad
        // indices must be in 0..3.
        for (int i = 0; i < 4; i++)
        {
            if (m_offroad[i])
            {
                m_anyOffroad = true;
                break;
            }
        }

        if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game)
        {
            if (Gameplay.Instance.RaceStarted() && Gameplay.Instance.RaceFinished() == false)
            {
                if (m_anyOffroad && ForceFeedback.Instance)
                {
                    ForceFeedback.Instance.SetFeedback(ForceFeedback.FeedbackType.Offroad);
                }

                if (GetComponent<VRKartaudio>())
                {
                    GetComponent<VRKartaudio>().EnableOffroadAudio(m_anyOffroad);
                }

                // initially offroad bool, then check if going wrong way
                bool fadeDown = m_anyOffroad;

                if (Gameplay.Instance.GoingWrongWay)
                {
                    fadeDown = true;
                }

                UpdateFadeToReset(fadeDown);
            }
        }
    }

    public void UpdateFadeToReset(bool fadeDown) 
    {
        if (fadeDown)
        {
            // The kart is reset only once the screen has fully faded out. Until then each frame
            // keeps requesting a fade-out, which is quick for karts under 5 speed or going the
            // wrong way.
            if (FadeManager.Instance.GetFadeAlpha() == 1.0f)
            {
                PutKartBackOnTrack();
                GetComponent<KartUserControl>().SuddenStop();

                // The wheel flags are cleared because the kart has just been moved. Otherwise the
                // stale flags would start another fade straight away.
                for (int i = 0; i < 4; i++)
                {
                    m_offroad[i] = false;
                }

                // Online, the reset is signalled so other clients run the same PutKartBackOnTrack
                // through the KartPutOnTrack event.
                if (NetworkLogin.Instance != null && NetworkLogin.Instance.JoinedRoom())
                {
                    NetworkLogin.Instance.GetClient().SetCharacterListEvent(SeatIndex, NetworkClient.EventMask.KartPutOnTrack);
                }
            }
            else
            {
                // Slow karts and karts going the wrong way fade out quickly
                FadeManager.Instance.FadeOut(GetComponent<KartController>().CurrentSpeed < 5.0f || Gameplay.Instance.GoingWrongWay ? PlayerManager.Instance.OffroadTimerFadeOutQuick : PlayerManager.Instance.OffroadTimerFadeOut);
            }
        }
        else
        {
            if (FadeManager.Instance.GetFadeAlpha() > 0.0f)
            {
                FadeManager.Instance.FadeIn(PlayerManager.Instance.OffroadTimerFadeIn);
            }
        }
    }

    private void PutKartBackOnTrack()
    {
        float y = m_closestPositionOnTrack.y;
        // The kart is placed on the projected track point, at the track line's own height.
        // k_kartRespawnTrackOffset is not applied here.
        transform.position = new Vector3(m_closestPositionOnTrack.x, y, m_closestPositionOnTrack.z);
        transform.forward = m_closestDirectionOnTrack;

        if (GetPlayerType() != PlayerType.Human)
        {
            GameSystem.Instance.GetPuffParticles().DoPuff(transform.position);
        }

        Gameplay.Instance.ResetWrongWay();
    }

    private void ReceivedNetworkData(ref NetworkClient.CharacterData data)
    {
        // LeftRoom is checked before KartPutOnTrack, so when both events are set in the same
        // update only LeftRoom is cleared and handled. KartPutOnTrack waits for a later update.
        if (NetworkLogin.Instance.GetClient().GetCharacterListEvent(SeatIndex, NetworkClient.EventMask.LeftRoom))
        {
            NetworkLogin.Instance.GetClient().UnSetCharacterListEvent(SeatIndex, NetworkClient.EventMask.LeftRoom);
            GameSystem.Instance.GetPuffParticles().DoPuff(transform.position);
        }
        else if (NetworkLogin.Instance.GetClient().GetCharacterListEvent(SeatIndex, NetworkClient.EventMask.KartPutOnTrack))
        {
            NetworkLogin.Instance.GetClient().UnSetCharacterListEvent(SeatIndex, NetworkClient.EventMask.KartPutOnTrack);
            PutKartBackOnTrack();
        }

        m_targetSteeringAngle = data.steerAngle;
        // LapData is a struct, so it is copied, changed and assigned back. Changing the property's
        // return value directly would not stick.
        LapData lapData = LapDataEntry;
        lapData.totalTime = data.finalTime;
        lapData.totalAvgTime = data.avgTime;
        LapDataEntry = lapData;
    }

    private void CheckForSlipStream()
    {
        bool bInSlipstreamArea = false;

        List<Player> playerList = PlayerManager.Instance.GetPlayerList();

        //Go through all other players in the game, and determine if we are within their bounds
        for (int i = 0; i < playerList.Count; i++)
        {
            Player player = playerList[i];

            if (player == this || player == null)
                continue;

            // Minimum slipstream distance
            if ((player.transform.position - transform.position).sqrMagnitude < PlayerManager.Instance.SlipstreamDistance * PlayerManager.Instance.SlipstreamDistance)
            {
                Vector3 posDiffNormalized = transform.position - player.transform.position;
                posDiffNormalized.Normalize();

                // Must be behind the kart and not in front
                if (Vector3.Dot(transform.forward, posDiffNormalized) < 0.0f)
                {
                    float yAngle = Vector3.Angle(transform.forward, posDiffNormalized);
                    if (yAngle > PlayerManager.Instance.SlipstreamAngleMin  && yAngle < PlayerManager.Instance.SlipstreamAngleMax)
                    {
                        // The time is added once for every nearby kart the player is behind, so
                        // being behind two karts at once builds time twice as fast.
                        m_slipstreamTime += GameTime.Instance.DeltaTime();
                        bInSlipstreamArea = true;
                    }
                }
            }
        }

        // you can only slipstream every so often, so reset this up to X seconds.
        if (!bInSlipstreamArea)
        {
            m_slipstreamTime = 0.0f;
        }
        else
        {
            // after some number of seconds constant slipstream, get boosted
            if (m_slipstreamTime > PlayerManager.Instance.SlipstreamTime)
            {
                // The deadline keeps being pushed forward while the kart stays in the wake past
                // the threshold. The boost below starts only after the kart leaves the wake, and
                // it lasts SlipstreamDuration.
                m_slipstreamDurationTimer = Time.time + PlayerManager.Instance.SlipstreamDuration;
            }
        }

        // After the slipstream has expired, get boosted.
        if (Time.time < m_slipstreamDurationTimer && !bInSlipstreamArea)
        {
            GetComponent<KartController>().SlipStreamEnable(true);
        }
        else
        {
            GetComponent<KartController>().SlipStreamEnable(false);
        }
    }

    private void CheckForGameplayEvents()
    {
        if (!NetworkLogin.Instance)
            return;

        // Only when the game is running
        if (!Gameplay.Instance || !Gameplay.Instance.RaceStarted())
            return;

        // Only the first active event in this chain is handled per frame. The others are left for
        // later calls, as far as this method goes.
        if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.FireMissile))
        {
            NetworkClient.CharacterData data = new NetworkClient.CharacterData();
            NetworkLogin.Instance.GetClient().GetCharacterListByIndex(SeatIndex, ref data);

            Gameplay.Instance.FireWeapon(this, PlayerManager.Instance.FindPlayerByOnlineIndex(data.targetIndex), WeaponManager.WeaponType.Missile);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.FireMine))
        {
            Gameplay.Instance.FireWeapon(this, null, WeaponManager.WeaponType.Mine);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.FireStinger))
        {
            Gameplay.Instance.FireWeapon(this, null, WeaponManager.WeaponType.Stinger);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.Toxic))
        {
            Gameplay.Instance.FireWeapon(this, null, WeaponManager.WeaponType.Toxic);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.Shield))
        {
            Gameplay.Instance.FireWeapon(this, null, WeaponManager.WeaponType.Shield);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.FireReverse))
        {
            NetworkClient.CharacterData data = new NetworkClient.CharacterData();
            NetworkLogin.Instance.GetClient().GetCharacterListByIndex(SeatIndex, ref data);

            Gameplay.Instance.FireWeapon(this, PlayerManager.Instance.FindPlayerByOnlineIndex(data.targetIndex), WeaponManager.WeaponType.Reverse);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.Bombhead))
        {
            NetworkClient.CharacterData data = new NetworkClient.CharacterData();
            NetworkLogin.Instance.GetClient().GetCharacterListByIndex(SeatIndex, ref data);

            Gameplay.Instance.FireWeapon(this, PlayerManager.Instance.FindPlayerByOnlineIndex(data.targetIndex), WeaponManager.WeaponType.Bombhead);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.Portal))
        {
            Gameplay.Instance.FireWeapon(this, null, WeaponManager.WeaponType.Portal);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.Bees))
        {
            Gameplay.Instance.FireWeapon(this, null, WeaponManager.WeaponType.Bees);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.Horn))
        {
            Gameplay.Instance.Horn(this);
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.ResultsShown))
        {
            ResultsManager.Instance.ResultsShown();
        }
        else if (NetworkLogin.Instance.GetClient().IsGameplayEventActive(SeatIndex, NetworkClient.GameplayEvent.ShowingResults))
        {
            // AIs need only assign the final circuit route, as no targetting was done, and crossed finish line was not done for this kart
            if (PlayerFinishState == PlayerFinishedState.None)
            {
                Gameplay.Instance.AssignAICircuit(this);

                PlayerFinishState = PlayerFinishedState.ReadyForResults;
            }
        }
    }

    /// <summary>
    /// Enabling from BecomingDisabled jumps straight back to Enabled without another fade-in.
    /// Enabling from None goes through BecomingEnabled. Both early returns skip the timer-free
    /// colour reset below.
    /// </summary>
    void SetShieldState(ShieldState state)
    {
        m_shieldTimer = 0.0f;
        if (state == ShieldState.Enabled)
        {
            // This is a casue when a shield move after being switched off
            if (m_shieldState == ShieldState.BecomingDisabled)
            {
                m_shieldState = ShieldState.Enabled;
                return;
            }
            // Make sure the state is expected to enable it
            else if (m_shieldState == ShieldState.None)
            {
                m_shieldState = ShieldState.BecomingEnabled;
                return;
            }
        }

        m_shieldState = state;

        // If the shield state is changed forcefully, then the shield rgb will still be changed in color,
        // due to the animation that plays on powerdown without reaching it's normal state
        BubbleShieldObject.GetComponent<Renderer>().material.SetColor("_TintColor", m_shieldColour);
    }
    
    void UpdateShieldState()
    {
        // These shield code is only used to render the local shield
        float prevTimer = (m_shieldTimer % ShieldFlashSpeed);

        switch (m_shieldState)
        {
            default:
            case ShieldState.None:
                // Don't care about this state atm.
                break;
            case ShieldState.BecomingEnabled:
                {
                    m_shieldTimer += GameTime.Instance.DeltaTime();

                    // Keep on flashing on and off if the shield is activated
                    var modTimer = m_shieldTimer % ShieldFlashSpeed;

                    // This a cheap way of telling if one cycle has passed
                    if (modTimer < prevTimer)
                    {
                        // The flash switches between the full tint alpha and 0.2.
                        // ReductionSpeedMultiplier is used here only as that low alpha.
                        m_targetAlpha = (m_targetAlpha == m_shieldColour.a) ? ReductionSpeedMultiplier : m_shieldColour.a;
                    }

                    if (!BubbleShieldObject.activeSelf)
                    {
                        BubbleShieldObject.SetActive(true);
                        m_currentAlpha = 0.0f;
                        if (GetPlayerType() == PlayerType.Human)
                        {
                            CameraManager.Instance.EnableLowPassFilter(true);
                        }
                    }

                    // Transition completed, shield is now in the enabled state
                    if (m_shieldTimer > ShieldTransitionTime)
                    {
                        SetShieldState(ShieldState.Enabled);
                    }
                }
                break;
            case ShieldState.Enabled:
                {
                    // Fully enabled
                    m_targetAlpha = m_shieldColour.a;
                }
                break;
            case ShieldState.Hit:
                {
                    BubbleShieldObject.GetComponent<Renderer>().material.SetColor("_TintColor", m_shieldColour * 2.0f);
                    m_shieldTimer += GameTime.Instance.DeltaTime();
                    // The hit flash lasts 0.15 s, that is 1.5 times the 0.1 s flash period.
                    if (m_shieldTimer > ShieldFlashSpeed * 1.5f)
                    {
                        BubbleShieldObject.GetComponent<Renderer>().material.SetColor("_TintColor", m_shieldColour);
                        if(WeaponManager.Instance.ShieldActiveForOneHit)
                        {
                            // If the shield hit flagging is one-shot, set the shield to disable until another one is picked up
                            SetShieldEnabled(false);
                        }
                        else
                        {
                            SetShieldState(ShieldState.Enabled);
                        }
                    }
                }
                break;
            case ShieldState.BecomingDisabled:
                {
                    m_shieldTimer += GameTime.Instance.DeltaTime();

                    // Keep on flashing on and off while the effect is wearing off, so the player knows it's stopping
                    var modTimer = m_shieldTimer % ShieldFlashSpeed;
                    if (modTimer < prevTimer)
                    {
                        m_targetAlpha = (m_targetAlpha == m_shieldColour.a) ? ReductionSpeedMultiplier : m_shieldColour.a;
                    }

                    if (m_shieldTimer > ShieldTransitionTime)
                    {
                        m_currentAlpha = 0.0f;
                        BubbleShieldObject.SetActive(false);
                        SetShieldState(ShieldState.None);

                        // Disable the low pass filter, so the player can hear the world again, more peace of mind gets returned
                        if (GetPlayerType() == PlayerType.Human)
                        {
                            CameraManager.Instance.EnableLowPassFilter(false);
                        }
                    }
                }
                break;
        }

        // The alpha eases toward the target at a rate of 10 per second, and the result is written
        // back every frame in every state, including None.
        m_currentAlpha = Mathf.Lerp(m_currentAlpha, m_targetAlpha, 10.0f * GameTime.Instance.DeltaTime());
            
        // Frame independant shield end for both online and local
        Color col = BubbleShieldObject.GetComponent<Renderer>().material.GetColor("_TintColor");
            col.a = m_currentAlpha;

        BubbleShieldObject.GetComponent<Renderer>().material.SetColor("_TintColor", col);
    }

    void UpdateSpeedPickups()
    {
        // While the boost is active, drain the collected boost amount, faster at lower speeds
        if (GetComponent<KartController>().IsBoostEnabled())
        {
            KartController controller = GetComponent<KartController>();
            // The drain time grows with speed, from 4 s at standstill to 20 s at speed 40 or more.
            // For example, at speed 20 the factor is 0.5, the time is 4 + 16 × 0.5 = 12 s, and the
            // full jar drains at 1/12 plus an extra 0.05 per second.
            float speedFactor = Mathf.Clamp(controller.CurrentSpeed / TopSpeedForSpeedMultiplier, 0.0f, 1.0f);
            float minReductionTime = 4.0f;
            float reductionRange = SpeedPickupReductionSpeed - minReductionTime;
            float reductionTime = minReductionTime + reductionRange * speedFactor;

            m_speedBoostAmount -= 1.0f / reductionTime * GameTime.Instance.DeltaTime();
            if (m_speedBoostAmount < 0.0f)
            {
                m_speedBoostAmount = 0.0f;
            }

            m_speedBoostAmount -= 0.05f * GameTime.Instance.DeltaTime();
            if (m_speedBoostAmount < 0.0f)
            {
                m_speedBoostAmount = 0.0f;
            }
        }
    }

    void UpdateKartShadow()
    {
        // Human karts don't check for shadows at a distance
        if (GetPlayerType() == PlayerType.Human)
            return;

        // AI and network karts show a shadow only within 40 units of the camera.
        bool enableShadow = (CameraManager.Instance.GetCurrentCamera().transform.position - transform.position).sqrMagnitude < ShadowDistance * ShadowDistance;
        if (GetKartGeometry().KartShadow.activeSelf != enableShadow)
        {
            GetKartGeometry().KartShadow.SetActive(enableShadow);
        }
    }

    void CheckForIgnition()
    {
        // Each kart starts its engine after its own random 0.5 to 3 s delay, set in Start.
        if (!m_engineStarted && m_ignitionTimer < Time.time)
        {
            //Ignition timer is reached, allow kart to speed.
            m_engineStarted = true;
            KartExhaust.StartExhaust();
            if (GetComponent<VRKartaudio>())
            {
                GetComponent<VRKartaudio>().StartEngineAudio();
            }
        }
    }

    public void EnableRendering(bool enable)
    {
        // If the player has finished, enable them in the results state
        if (m_playerFinishState != PlayerFinishedState.None)
        {
            // Finished karts are always kept visible for the results, whatever the caller asks.
            enable = true;
        }

        if (GetKartGeometry().ParentRenderingObject.activeSelf != enable)
        {
            GetKartGeometry().ParentRenderingObject.SetActive(enable);
        }
    }

    public void InHeadlightZone(bool entered, Vector3 zonePos)
    {
        if (entered)
        {
            m_inHeadlightZone = true;
            m_headlightZonePos = zonePos;
        }
        else
        {
            // If we are entering any other zone whilst exiting this one, ignore exiting this one
            if (zonePos == m_headlightZonePos)
            {
                m_inHeadlightZone = false;
            }
        }
    }

    /// <summary>
    /// Performs server specific and client specific networking checks and configurations
    /// </summary>
    public void SetupKartGeometry()
    {
        bool setDefaultGeometry = true;

        // Assign a new geometry setup if it's network, if not it's human instead :(
        if (GetPlayerType() == PlayerType.Network || (GetPlayerType() != PlayerType.Human && ((NetworkLogin.Instance) && NetworkLogin.Instance.JoinedRoom())))
        {
            SetPlayerType(PlayerType.Network);
            // This arms the one-time circuit lookup in Update.
            m_networkSetup = false;

            if (NetworkGeometry)
            {
                // Make sure this geometry is set first, incase improper character in their data - and the model still renders!
                m_currentGeometry = NetworkGeometry;

                NetworkGeometry.gameObject.SetActive(true);
                if (DefaultGeometry)
                {
                    DefaultGeometry.gameObject.SetActive(false);
                }
                if (MirrorRoot)
                {
                    MirrorRoot.gameObject.SetActive(false);
                }

                BackLeft.wheelModel = NetworkGeometry.Wheel_Rear;
                FrontLeft.wheelModel = NetworkGeometry.Wheel_Front_Left;
                FrontRight.wheelModel = NetworkGeometry.Wheel_Front_Right;

                setDefaultGeometry = false;
            }
        }

        if (setDefaultGeometry)
        {
            // If DefaultGeometry is missing, m_currentGeometry stays null and later geometry calls
            // would fail.
            if (!DefaultGeometry)
            {
                return;
            }
            m_currentGeometry = DefaultGeometry;
            DefaultGeometry.gameObject.SetActive(true);
            if (NetworkGeometry)
            {
                NetworkGeometry.gameObject.SetActive(false);
            }
            if (GetPlayerType() == PlayerType.Human)
            {
                DisableNameBadge();
                if (MirrorRoot)
                {
                    MirrorRoot.gameObject.SetActive(true);
                }
            }

            BackLeft.wheelModel = DefaultGeometry.Wheel_Rear;
            FrontLeft.wheelModel = DefaultGeometry.Wheel_Front_Left;
            FrontRight.wheelModel = DefaultGeometry.Wheel_Front_Right;
        }
    }

    public void CorrectOrientation(Vector3 orientation)
    {
        m_correctOrientationNow = true;
        m_correctOrientation = orientation;
    }

    void LateUpdate()
    {
        // if a human kart change parent dynamically as it spins around
        // note: only performed when not in normal race play
        if ((int)m_playerType == (int)PlayerType.Human)
        {
            if (GameEntry.Instance == null || GameEntry.Instance.FinishedLoading())
            {
                if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game)
                {
                    if (   CameraManager.Instance
                        && CameraManager.Instance.GetCurrentCamera()
                        && CameraManager.Instance.GetCurrentType() != CameraManager.CameraType.SwitchAbleCameras
                        && CameraManager.Instance.GetCurrentCamera().transform.parent != CameraLocator)
                    {
                        if (!ResultsManager.Instance || !ResultsManager.Instance.ResultsActive())
                        {
                            if (!QuitMenu.Instance.InProgress())
                            {
                                CameraManager.Instance.SetNewTransform(CameraLocator);
                            }
                        }
                    }
                }
            }
        }

        // After everything finishes, save the previous position for checks next frame
        m_prevPosition = transform.position;

        CheckForOrientationCorrection();
    }

    void CheckForOrientationCorrection()
    {
        if (m_correctOrientationNow)
        {
            transform.forward = Vector3.Lerp(transform.forward, m_correctOrientation, 12.0f * GameTime.Instance.DeltaTime());

            Vector3 diff = transform.forward - m_correctOrientation;
            // The correction stops once the forward direction is within about 0.22 units of the
            // target direction.
            if (diff.sqrMagnitude < 0.05f)
            {
                m_correctOrientationNow = false;
            }
        }
    }

    private void UpdateUserHeadRotation()
    {
        if (GetPlayerType() == PlayerType.AI || GetPlayerType() == PlayerType.Network_Debug)
        {
            if (m_lookAtOvertaken > 0.0f &&  Time.time < m_lookAtOvertaken)
            {
                if (m_tauntOvertaken)
                {
                    // The taunt horn fires in the frame where the time left before the look
                    // deadline drops through 0.05 s.
                    if (m_lookAtOvertaken - GameTime.Instance.PrevTime() > 0.05f && m_lookAtOvertaken - GameTime.Instance.CurrentTime() <= 0.05f)
                    {
                        Gameplay.Instance.Horn(this);
                        m_tauntOvertaken = false;
                        m_lookAtOvertaken = 0.0f;
                    }
                }
                else
                {
                    m_tauntOvertaken = false;
                    m_lookAtOvertaken = 0.0f;
                }
            }
            else if (Gameplay.Instance.RaceStarted() && CurrentRaceOrder < PrevRaceOrder)
            {
                // Do the overtaking look and Overtake Check
                m_lookAtOvertaken = GameTime.Instance.CurrentTime() + 1.0f;

                // This fetches the kart now in the place this kart held before, which is the one
                // it just passed.
                m_overtakenPlayer = PlayerManager.Instance.GetPlayerInPosition(PrevRaceOrder);
                if (m_overtakenPlayer.GetPlayerType() == PlayerType.Human && UnityEngine.Random.Range(0.0f, 1.0f) < 0.15f)
                {
                    // Only taunt on a random basis if there's a human player there, also between the humans
                    m_tauntOvertaken = true;
                    Gameplay.Instance.Horn(this);
                }
                else
                {
                    m_tauntOvertaken = false;
                }
            }
            
            if (FadeManager.Instance.FinishedFading() && !Gameplay.Instance.RaceStarted())
            {
                // Start the trumpet timer, add an element of surprise rather than start
                if (m_startLineHornTime == 0.0f)
                {
                    m_startLineHornTime = GameTime.Instance.CurrentTime() + UnityEngine.Random.Range(3.0f, 8.0f);
                }
                // Then when the time is up, play horn, check time is too long or too short (may be skipped frame?)
                else if (GameTime.Instance.CurrentTime() > m_startLineHornTime)
                {
                    Gameplay.Instance.Horn(this);
                    m_startLineHornTime = 0.0f;
                }	
            }
        }
        else if (GetPlayerType() == PlayerType.Network)
        {
            // Set up the head rotation, using player - since character doesn't need to know which player it is, it only receives data from the server/ player regardless of index
            if (NetworkLogin.Instance)
            {
                NetworkClient.CharacterData data = new NetworkClient.CharacterData();
                NetworkLogin.Instance.GetClient().GetCharacterListByIndex(SeatIndex, ref data);

                // The sideways angle is the unsigned angle between the kart's forward and the
                // remote view direction, with the sign set by which side of the kart it falls on.
                Vector3 forwardVectorMain = data.rotation * Vector3.forward;
                forwardVectorMain.Normalize();
                float dotThree = Vector3.Dot(transform.forward, forwardVectorMain);

                dotThree = Mathf.Clamp(dotThree, -1.0f, 1.0f);
                float angle = Mathf.Acos(dotThree);

                Vector3 leftVector = Vector3.Cross(Vector3.up, transform.forward);

                float signAngle = Mathf.Sign(Vector3.Dot(forwardVectorMain, leftVector));

                angle = angle * signAngle;

                // third angle
                float dotThreeY = Vector3.Dot(transform.up, forwardVectorMain);

                dotThreeY = Mathf.Clamp(dotThreeY, -1.0f, 1.0f);
                // This is the angle from the kart's up axis, so a level gaze gives 90.
                // SetHeadRotation subtracts 90 from it.
                float angleY = Mathf.Acos(dotThreeY);

                SetHeadRotation((angle * Mathf.Rad2Deg), (angleY * Mathf.Rad2Deg));
            }

            UpdateHeadRotation();
        }
        else if (GetPlayerType() == PlayerType.Human)
        {
            // Find the relevant Euler angle for the player rotation in the scene
            Vector3 angle = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.localEulerAngles;

            // Euler angles come in 0..360. Values under 180 are clamped to the positive limit and
            // values above 180 to 360 minus the limit, so the head turns no more than
            // PlayerHeadAngle each way.
            if (angle.y < 180.0f && angle.y > PlayerHeadAngle.y)
            {
                angle.y = PlayerHeadAngle.y;
            }
            if (angle.y > 180.0f && angle.y < (360.0f - PlayerHeadAngle.y))
            {
                angle.y = 360.0f - PlayerHeadAngle.y;
            }

            if (angle.x < 180.0f && angle.x > PlayerHeadAngle.x)
            {
                angle.x = PlayerHeadAngle.x;
            }
            if (angle.x > 180.0f && angle.x < (360.0f - PlayerHeadAngle.x))
            {
                angle.x = 360.0f - PlayerHeadAngle.x;
            }

            if (angle.z < 180.0f && angle.z > PlayerHeadAngle.z)
            {
                angle.z = PlayerHeadAngle.z;
            }
            if (angle.z > 180.0f && angle.z < (360.0f - PlayerHeadAngle.z))
            {
                angle.z = 360.0f - PlayerHeadAngle.z;
            }

            GetKartGeometry().Helmet.transform.localEulerAngles = angle;

            // Offroad detection only enabled during game mode
            if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game)
            {
                if (Gameplay.Instance != null && Gameplay.Instance.RaceStarted() && !QuitMenu.Instance.InProgress() && !GameSystem.Instance.BombHeadMode)
                {
                    // Enable off road  detection after the first FTUE is shown
                    if (ProfileManager.Instance.FTUE == 0 || !FTUE.Instance.WaitingToStart())
                    {
                        // Offroad handling for the human kart is driven from here, once per frame,
                        // inside the head update.
                        CheckForOffroad();
                    }
                }
            }
        }
    }

    private void UpdateHeadRotation()
    {
        if (!GetKartGeometry().Helmet)
        {
            return;
        }

        Quaternion yRotation = Quaternion.AngleAxis(targetHelmetY, Vector3.up);
        Quaternion xRotation = Quaternion.AngleAxis(targetHelmetX, Vector3.right);

        Quaternion targetRotation = Quaternion.LookRotation(transform.forward);
        targetRotation = targetRotation * yRotation * xRotation;

        // The helmet eases toward its target with a slerp factor of 4 times the frame delta.
        GetKartGeometry().Helmet.transform.rotation = Quaternion.Slerp(GetKartGeometry().Helmet.transform.rotation, targetRotation, 4.0f * GameTime.Instance.DeltaTime());
    }

    public void SetHeadRotation(float angleY, float angleX)
    {
        // Fix for the data header file containing the min point
        angleX = angleX - 90.0f;

        if (angleY < -PlayerManager.MaxHeadAngle)
        {
            angleY = -PlayerManager.MaxHeadAngle;
        }
        else if (angleY > PlayerManager.MaxHeadAngle)
        {
            angleY = PlayerManager.MaxHeadAngle;
        }

        if (angleX < -PlayerManager.MaxHeadAngleX)
        {
            angleX = -PlayerManager.MaxHeadAngleX;
        }
        else if (angleX > PlayerManager.MaxHeadAngleX)
        {
            angleX = PlayerManager.MaxHeadAngleX;
        }

        targetHelmetX = angleX;
        targetHelmetY = angleY;
    }
    
    // Allow for animation of the karts
    void UpdateAnimations()
    {
        float AnimationInputValue = 0.0f;
        KartController kartCont = GetComponent<KartController>();

        if (kartCont.ScaledMaxSteeringAngle == 0.0f)
        {
            AnimationInputValue = 0.0f;
        }
        else
        {
            float curSteerAngle = kartCont.CurrentSteerAngle;
            if (kartCont.ReverseControlsEnabled())
            {
                curSteerAngle = -curSteerAngle;
            }
            // This gives steering as a fraction of full lock, flipped while the controls are
            // reversed. A zero lock is handled above so it cannot divide by zero.
            AnimationInputValue = curSteerAngle / kartCont.ScaledMaxSteeringAngle;
        }

        // Finally set the anim file variable
        if (GetKartGeometry().RacerAnimator && GetKartGeometry().RacerAnimator.enabled)
        {
            GetKartGeometry().RacerAnimator.SetFloat("Input", AnimationInputValue);
        }
    }
    #endregion
    #region UpdateDataLogic
    private void UpdateRacePosition()
    {
        if (!m_circuitPath)
            return;

        // Find all route line segments and determine how far across each it is, add it to the distance counter, which can then be used for races and overtaking
        int currentLine = (m_currentLineIndex + 1) % m_circuitPath.Waypoints.Length;
        Vector3 diff = transform.position - m_circuitPath.Waypoints[currentLine].position;

        // Check that the kart's next position is not more than 90 degrees away from the next waypoint, increment if so.
        if (Vector3.Angle(m_circuitPath.Waypoints[currentLine].forward, diff) < 90.0f)
        {
            //Kart is at next line, move to next waypoint, advance to next line
            m_currentLineIndex = (m_currentLineIndex + 1) % m_circuitPath.Waypoints.Length;
            m_currentWayPointIndex++;
        }

        diff = transform.position - m_circuitPath.Waypoints[m_currentLineIndex].position;

        // Check that the kart is not more than 90 degrees away from the current waypoint, decrement if so
        if (Vector3.Angle(m_circuitPath.Waypoints[m_currentLineIndex].forward, diff) > 90.0f)
        {
            //Kart is before current line, move to previous waypoint, revert to previous line
            m_currentLineIndex--;

            if (m_currentLineIndex < 0)
                m_currentLineIndex = m_circuitPath.Waypoints.Length - 1;

            m_currentWayPointIndex--;
        }

        // Determine the position on track based on which waypoints the kart is between
        int nextLine = (m_currentLineIndex + 1) % m_circuitPath.Waypoints.Length;
        // Track progress is measured in waypoint units: the whole part counts waypoints passed
        // over all laps and the fraction (0..1) is how far along the current segment the kart is.
        // For example, 23 waypoints passed plus 0.4 of the next segment gives 23.4, and on a
        // 10-waypoint circuit the single-lap value is 3.4.
        m_closestPositionOnTrack = this.GetClosestPointOnLineSegment(m_circuitPath.Waypoints[m_currentLineIndex].position, m_circuitPath.Waypoints[nextLine].position, transform.position, ref m_localPointOnTrack);
        m_closestDirectionOnTrack = m_circuitPath.Waypoints[nextLine].position - m_circuitPath.Waypoints[m_currentLineIndex].position;
        m_closestDirectionOnTrack.Normalize();
        // The previous values are stored before the new ones are computed, so LastPointOnTrack
        // always lags PointOnTrack by exactly one update.
        m_previousPointOnTrack = m_pointOnTrack;
        m_previousPointOnTrackSingle = m_singleLapPointOnTrack;

        m_singleLapPointOnTrack = m_localPointOnTrack;

        // The single-lap value wraps with the waypoint count, so it resets to near zero each lap.
        // A negative waypoint total would give a negative remainder here.
        m_singleLapPointOnTrack += m_currentWayPointIndex % m_circuitPath.Waypoints.Length;
        m_localPointOnTrack += m_currentWayPointIndex;

        if (GetPlayerType() != PlayerType.Network)
        {
            // Network karts take their total progress from the received character data instead of
            // the local estimate, so race order follows the sender's view. The single-lap value is
            // still computed locally.
            m_pointOnTrack = m_localPointOnTrack;
        }
        else
        {
            NetworkClient.CharacterData data = new NetworkClient.CharacterData();
            NetworkLogin.Instance.GetClient().GetCharacterListByIndex(SeatIndex, ref data);
            m_pointOnTrack = data.pointOnTrack;
        }
    }

    private void UpdateTiming()
    {
        // No lap times unless within race
        if (!Gameplay.Instance.RaceStarted() || PlayerFinishState != PlayerFinishedState.None)
            return;

        // Increment to the max
        if (m_lapData.count < LapManager.Instance.GetNumLaps())
        {
            m_lapData.lapTime[m_lapData.count] += GameTime.Instance.DeltaTime();

            // Calculate lap spit
            if (GetPlayerType() == Player.PlayerType.Network)
            {
                // For network just have all laps there regardless of final position
            }
            else
            {
                // Otherwise increase over time in the local scene.
                m_lapData.totalTime = Time.time - Gameplay.Instance.StartTimeOfRace;
                // This divides the running total by the configured number of laps, not by the laps
                // completed so far.
                m_lapData.totalAvgTime = m_lapData.totalTime / LapManager.Instance.GetNumLaps();
            }
        }
    }

    /*
     * THIS IS ONLY A VERIFIED LAP METERIC, OTHERWISE LAP TIMES IN LAP MANAGER CAN BE QUICKER
     */
    private void CheckMidLineCrossing()
    {
        // Check mid line to ensure a valid lap rather than accidental passing
        MidLine midLine = LapManager.Instance.GetMidLineObject;
        if (midLine == null || m_midLineCrossed)
            return;

        // The mid line is expected at its single-lap point plus one full circuit for each
        // completed lap. For example, with a mid line point of 5.5, 10 waypoints and lap count 2,
        // the target is 25.5.
        float linePoint = LapManager.Instance.MidLinePoint + (m_circuitPath.Waypoints.Length * GetCurrentLap());

        // on the next lap calculation ensure the point on track is actuall this lap, and not the last lap?
        if (PointOnTrack(false) >= linePoint)
        {
            // Mid line has been crossed.
            m_midLineCrossed = true;
        }
    }

    private void CheckStartLineCrossing()
    {
        // After the first crossing, a lap only counts once the mid line has been passed. This
        // stops a kart that rocks back and forth over the start line from scoring laps.
        if (m_lapTimesStarted && !m_midLineCrossed)
        {
            return;
        }

        // We don't add 1 lap if laptimes are not yet started, or if this is the first crx of the start line
        int lapCount = !m_lapTimesStarted ? 0 : GetCurrentLap() + 1;

        // See what lap we're on by Waypoint tracking, First means no Midline has been crossed, second means it has
        float linePoint = LapManager.Instance.StartLinePoint + (m_circuitPath.Waypoints.Length * lapCount);
        
        // Crossed the start/finish line
        if (PointOnTrack(false) >= linePoint)
        {
            if (!m_lapTimesStarted)
            {
                // First crossing of the start line
                m_lapTimesStarted = true;
                m_lapData.count = 0;
            }
            else
            {
                // Within the second or more lap line crossing
                m_midLineCrossed = false;
                m_lapData.count++;

                if (GetPlayerType() == PlayerType.Human)
                {
                    if (ProfileManager.Instance.FTUE == 1 && (int)FTUE.Instance.State < (int)FTUE.FTUEState.Practice3)
                    {
                        AudioSource audioSource = LapManager.Instance.GetStartLineObject != null ? LapManager.Instance.GetStartLineObject.GetComponent<AudioSource>() : null;
                        if (audioSource != null)
                        {
                            audioSource.Play();
                        }
                        FTUE.Instance.ReadyToStart();
                    }
                    else
                    {
                        // This fires when entering the last lap, because count holds finished
                        // laps. For example, with 3 laps, count 2 means the final lap has begun.
                        if (m_lapData.count == LapManager.Instance.GetNumLaps() - 1)
                        {
                            PlayAudio(Gameplay.Instance.FinalLapClip);
                        }
                    }
                }
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (Gameplay.Instance == null || Gameplay.Instance.GetCircuitPath() == null)
        {
            return;
        }

        float dist = Gameplay.Instance.GetCircuitPath().ConvertWaypointDistanceToDistances(PointOnTrack());
        VRWaypointCircuit.RoutePoint routePoint = Gameplay.Instance.GetCircuitPath().GetRoutePoint(dist);

        Gizmos.color = new Color(1, 0, 0, ReductionSpeedMultiplier);
        Gizmos.DrawSphere(routePoint.position, 2);
    }
    #endregion

    #region IncrediblyEfficientMaths
    // Projects P onto the segment A-B, returning the closest point and the normalised distance along the segment
    Vector3 GetClosestPointOnLineSegment(Vector3 A, Vector3 B, Vector3 P, ref float normalisedDistance)
    {
        Vector3 toPoint = P - A;
        Vector3 segment = B - A;
        float segmentLengthSqr = segment.sqrMagnitude;
        float projection = Vector3.Dot(toPoint, segment);
        // This divides by the squared segment length, so two waypoints at the same position give
        // an infinite or NaN result.
        float t = projection / segmentLengthSqr;

        normalisedDistance = Mathf.Clamp(t, 0.0f, 1.0f);

        // Points beyond either end snap to that endpoint. The returned distance is clamped the
        // same way, so it always stays in 0..1.
        if (t < 0.0f)
        {
            return A;
        }
        if (t > 1.0f)
        {
            return B;
        }
        return A + segment * t;
    }
    #endregion
}
