/*
 * Runs the frontend hub scene. A ray along the camera's view picks one of six option objects, a
 * menu plane grows there after a short look, and the d-pad and buttons then drive that menu until
 * a race is loaded. Update is the single driver: after a one-time setup it refreshes highlights,
 * colliders, hints and name tags, then runs the input handler for m_currentOption. Sub-menus such
 * as EnvSelect, TrackSelect and TrophySelect reuse the same text rows held in m_menuTextOptions.
 * The online lobby is a state machine in m_femOnlineState, stepped once per frame while the option
 * is OnlineWait; it spawns karts into the m_playerObject slots, seats them, counts down and loads
 * the chosen track. Customise and Radio edits are saved when the view leaves that option, and
 * LoadLevel removes the frontend karts before handing the track to game entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Cloud.Analytics;

public class FEMManager : MonoBehaviour 
{
    /// <summary>
    /// Room size at which the lobby countdown in InRoom starts running. A freshly joined room that
    /// holds more players than this and is still racing sends this player to the holding room
    /// first.
    /// </summary>
    const int NumPlayersForOnlineGame = 2;
    /// <summary>
    /// Track rows only scroll when the environment has more tracks than this. It also caps
    /// m_currentScrollItem, so the last window still starts this many tracks from the end.
    /// </summary>
    const int NumItemsToScroll = 3;

    /// <summary>
    /// The six values from Customise to Online are the targets picked by the view ray, and their
    /// integer values index OptionLocators. The later values are sub-menus or the lobby, entered
    /// from one of those targets.
    /// </summary>
    public enum FEMOption
    {
        /// <summary>
        /// No target focused; UpdateOptions falls back to this whenever the ray hits no option.
        /// </summary>
        None = -1,

        Customise,
        Race,
        TV,
        Radio,
        Championship,
        Online,

        TrophySelect,
        EnvSelect,
        TrackSelect,
        OnlineWait,
        Results
    }

    /// <summary>
    /// Lobby phases stepped by Update while m_currentOption is OnlineWait. Most transitions wait
    /// for FadeManager to finish a fade before acting.
    /// </summary>
    public enum FEMOnlineState
    {
        None = 0,

        WaitingForRoom, // looking for anyone to join online game
        EnteringRoom, // entering the room
        InRoom, // inside the room as a viewer
        EnteringHoldingRoom, // moving as the racer I am
        InHoldingRoom, // stand around and wait for local racing
        LeavingHoldingRoom, // leaving as I am the racer
        WaitForFade, // waiting to move to track
        WaitForFade_Back // waiting to move back to frontend
    }

    /// <summary>
    /// Cue ids for PlayAudio. Every cue but Welcome_Short plays on the menu audio source.
    /// </summary>
    public enum FEMAudioClip
    {
        MenuPopUp = 0,
        MenuClosed,
        OptionHighlight,
        OptionSelect,
        MenuBack,
        LetsRaceClip,
        Welcome_Short
    }

    /// <summary>
    /// Content shown on the frontend TV. SetTVChannel switches the render-target cameras and the
    /// credits and FTUE roots to match it.
    /// </summary>
    private enum TVChannel
    {
        FTUE = 0,
        Credits,
        Replay,
        None,
        Max
    }

    public FEMOption CurrentOption { get { return m_currentOption; } }
    private FEMOption m_currentOption = FEMOption.None;

    /// <summary>
    /// Seconds the view must stay on the same option before its menu plane grows; see
    /// UpdateLookAtObject.
    /// </summary>
    [SerializeField]
    private float TimeForMenu = 0.5f;
    /// <summary>
    /// Seconds between blink toggles of the highlighted row. With 0.2 a row is hidden and shown
    /// again every 0.4 seconds.
    /// </summary>
    [SerializeField]
    private float FlashTimeSpeed = 0.2f;

    /// <summary>
    /// Text rows of the menu that is open, filled in UpdateLookAtObject. The row indices used by
    /// SetOptionText and the input handlers are positions in this list.
    /// </summary>
    private List<TextMesh> m_menuTextOptions = new List<TextMesh>();
    /// <summary>
    /// Row that is highlighted and blinking. -1 means no row, which stops both the arrows in
    /// UpdateOptions and the blink at the end of Update.
    /// </summary>
    private int m_flashOptionIndex = -1;
    /// <summary>
    /// Row that must not receive the '&gt; &lt;' arrows, used for single prompt lines.
    /// ResetOptionVisibility puts it back to -1, so SetupOption assigns it after that call.
    /// </summary>
    private int m_avoidArrowIndex = -1;

    /// <summary>
    /// Colliders the view ray is tested against. Each option has a normal object and a _Hold
    /// object; UpdateColliders swaps every pair except the online one so the focused option uses
    /// its _Hold object.
    /// </summary>
    [SerializeField]
    private BoxCollider ChampionshipObject = null;
    [SerializeField]
    private BoxCollider CustomiseObject = null;
    [SerializeField]
    private BoxCollider RaceObject = null;
    [SerializeField]
    private BoxCollider ReplayObject = null;
    [SerializeField]
    private BoxCollider RadioObject = null;
    [SerializeField]
    private BoxCollider OnlineObject = null;

    [SerializeField]
    private BoxCollider ChampionshipObject_Hold = null;
    [SerializeField]
    private BoxCollider CustomiseObject_Hold = null;
    [SerializeField]
    private BoxCollider RaceObject_Hold = null;
    [SerializeField]
    private BoxCollider ReplayObject_Hold = null;
    [SerializeField]
    private BoxCollider RadioObject_Hold = null;
    [SerializeField]
    private BoxCollider OnlineObject_Hold = null;

    /// <summary>
    /// Menu placement points indexed by (int)FEMOption, so their order must follow Customise, Race,
    /// TV, Radio, Championship, Online.
    /// </summary>
    [SerializeField]
    private Locator[] OptionLocators = null;
    [SerializeField]
    private MenuPlane MenuTrophy = null;
    [SerializeField]
    private MenuPlane MenuRadio = null;
    [SerializeField]
    private MenuPlane MenuChampionship = null;
    [SerializeField]
    private MenuPlane CustomiseMenuPlane = null;
    [SerializeField]
    private MenuPlane OnlineMenuPlane = null;
    [SerializeField]
    private GameObject SpeedTitle = null;
    /// <summary>
    /// Customise rows in the order the handlers expect: 0 name, 1 speed, 2 laps, 3 horn, 4
    /// configure controller, 5 to 8 the four colour choices.
    /// </summary>
    [SerializeField]
    private GameObject[] CustomiseMenuOptions = null;
    /// <summary>
    /// Colour swatches for Customise rows 5 to 8, each at index row minus 5.
    /// UpdateCustomisationData fills swatches 0 to 3 with the racer and kart colours.
    /// </summary>
    [SerializeField]
    private GameObject[] CustomiseMenuQuads = null;
    [SerializeField]
    private Keyboard KeyBoardObj = null;
    [SerializeField]
    private TextMesh KeyBoardText = null;
    [SerializeField]
    private GameObject OnlineRoom = null;
    /// <summary>
    /// Lobby seat spots, indexed by the seat number from the position chooser. Spot 0 is also where
    /// the holding-room kart stands.
    /// </summary>
    [SerializeField]
    private Locator[] OnlineRoomLocators = null;
    [SerializeField]
    private GameObject OnlineScreen = null;
    [SerializeField]
    private GameObject PlayersOnlineNotification = null;


    [SerializeField]
    public GameObject CreditsRoot = null;
    [SerializeField]
    public GameObject FTUERoot = null;
    [SerializeField]
    public GameObject TVScreen = null;

    [SerializeField]
    private GameObject SceneryRoot = null;

    [SerializeField]
    private Locator CameraLocator = null;

    [SerializeField]
    private AudioClip MenuPopUp = null;
    [SerializeField]
    private AudioClip MenuClosed = null;
    [SerializeField]
    private AudioClip OptionHighlight = null;
    [SerializeField]
    private AudioClip OptionSelect = null;
    [SerializeField]
    private AudioClip MenuBack = null;
    [SerializeField]
    private AudioClip LetsRaceClip = null;
    [SerializeField]
    private AudioClip WelcomeShortClip = null;

    [SerializeField]
    public AudioSource TVAudioSource = null;
    [SerializeField]
    public Transform HelmetTransform = null;

    [SerializeField]
    private GameObject LockedQuadOnline = null;
    [SerializeField]
    private GameObject LockedQuadCustom = null;

    [SerializeField]
    private AudioSource m_FEMSpeechSource = null;

    [SerializeField]
    private MenuHint MenuHintObj = null;
    public MenuHint MenuHintObject { get { return MenuHintObj; } }

    [SerializeField]
    public Subtitles SubtitleUI = null;

    [SerializeField]
    private TextMesh NameText = null;
    [SerializeField]
    private TextMesh NameTitle = null;

    [SerializeField]
    private TextMesh ConfigureTitle = null;
    [SerializeField]
    private TextMesh ConfigureInput = null;

    /// <summary>
    /// Taken from OnlineScreen in Start. It receives the slot-0 kart's position, holding-room names
    /// and the countdown time.
    /// </summary>
    private OnlineTrackScreen m_onlineTrackScreen = null;
    /// <summary>
    /// Menu sound source, fetched in the first-frame setup in Update, so PlayAudio cannot work
    /// before that setup has run.
    /// </summary>
    private AudioSource m_FEMAudioSource = null;

    /// <summary>
    /// Set by the first instance to reach Awake; later copies leave it as it is.
    /// </summary>
    public static FEMManager Instance = null;

    /// <summary>
    /// Time.time when the current option was first looked at; UpdateLookAtObject compares it with
    /// TimeForMenu.
    /// </summary>
    private float m_lookTime = 0f;
    private float m_flashTime = 0f;

    /// <summary>
    /// Set after each accepted input so one push moves one step. Update clears it only on a frame
    /// with both d-pad axes at zero and none of Acceleration, Brake, A or B pressed.
    /// </summary>
    private bool m_waitForControllerRest = false;
    /// <summary>
    /// Pending-save flags for Customise and Radio edits, consumed by CheckForSave.
    /// </summary>
    private bool m_customisationChange = false;
    private bool m_volumeChange = false;

    /// <summary>
    /// m_currentScrollItem is the track shown in row 1 and cannot go below m_minScrollItem.
    /// m_scrollBarItem moves with it and places the scroll knob.
    /// </summary>
    private int m_minScrollItem = 0;
    private int m_scrollBarItem = 0;
    private int m_currentScrollItem = 0;

    /// <summary>
    /// Tracks of the chosen environment, filled by SelectTracks when an environment is confirmed.
    /// </summary>
    private List<TrackList.TrackData> m_trackItems = new List<TrackList.TrackData>();

    /// <summary>
    /// True while the name keyboard is open on the Customise menu. Moves between Customise rows are
    /// ignored meanwhile.
    /// </summary>
    private bool m_keyboardEnabled = false;
    private string m_waitForSafeInput = string.Empty;

    /// <summary>
    /// Controller-mapping dialog state. configureIndex is the prompt being asked, and
    /// m_ftueConfigureInput opens the dialog automatically during the FTUE until all prompts have
    /// been answered once.
    /// </summary>
    private bool m_configureInputEnabled = false;
    private bool m_ftueConfigureInput = true;
    private int configureIndex = 0;

    /// <summary>
    /// Game time until which the saving indicator stays on. SavingEnabled sets it one second ahead,
    /// and EnableFEM clears it.
    /// </summary>
    private float m_savingTimer = 0f;

    private EnvList m_envList = null;
    /// <summary>
    /// Environment id chosen in EnvSelect, used to fetch its tracks and to size the scroll bar.
    /// </summary>
    private string m_selectedEnv = null;

    /// <summary>
    /// Whether the network login reports a master-server connection, refreshed every frame in
    /// Update. It gates joining online and the text of the Online menu.
    /// </summary>
    private bool m_allowedToJoinNetworkGame = false;
    /// <summary>
    /// Set by LoadLevel so that AnyButtonPressed and the list selections stop firing while the
    /// track loads.
    /// </summary>
    private bool m_gameIsLoading = false;
    /// <summary>
    /// Seconds a client has waited in EnteringRoom for the master's track name. After 8 seconds it
    /// gives up and fades back to the frontend.
    /// </summary>
    private float m_failSafeTimer = 0f;
    /// <summary>
    /// Holds off all frontend work until game entry has finished loading. The first frame after
    /// that runs the one-time setup.
    /// </summary>
    private bool m_waitForStart = true;

    public bool ConfigureDialogEnabled()
    {
        return m_configureInputEnabled;
    }

    /// <summary>
    /// Scene root found by name in the first-frame setup; EnableFEM activates it.
    /// </summary>
    private GameObject m_FEMRoot = null;

    private FEMOnlineState m_femOnlineState = FEMOnlineState.None;
    /// <summary>
    /// Track for the next online race. The master picks it in EnteringRoom, and clients receive it
    /// through SetOnlineTrackName. Empty means not yet known.
    /// </summary>
    private string m_onlineTrackName = string.Empty;
    /// <summary>
    /// Lobby countdown in seconds. InRoom runs it down while the room holds enough players, and the
    /// race loads when it reaches zero.
    /// </summary>
    private float m_holdingTimer = 0.0f;

    /// <summary>
    /// Karts registered as racing while this player waits in the holding room; cleared when leaving
    /// the holding room.
    /// </summary>
    private List<Player> m_playingPlayersInHolding = new List<Player>();
    public bool InHoldingState { get; set; }

    /// <summary>
    /// Seat index of the slot-0 kart, recorded in AddPlayerToRoom and used by HumanPlayerLeft.
    /// </summary>
    private int m_humanOnlineIndex = 0;
    /// <summary>
    /// Set by LockDoors. Once set, UpdatePlayersInRoom stops adding karts outside the holding case
    /// and stops clearing the room's in-race flag.
    /// </summary>
    private bool m_doorsAreLocked = false;

    /// <summary>
    /// Frontend karts, one slot per room place. Slot 0 is created as a human kart and later slots
    /// as network karts. The array is null until the first-frame setup and stays null without a
    /// network login.
    /// </summary>
    private Player[] m_playerObject = null;
    /// <summary>
    /// Returns null when the slot array is missing or empty. Otherwise the index must lie inside
    /// the array, and the slot itself may still be null.
    /// </summary>
    public Player GetFrontendPlayer(int playerIndex)
    {
        if (m_playerObject == null || m_playerObject.Length == 0)
        {
            return null;
        }
        return m_playerObject[playerIndex];
    }

    /// <summary>
    /// Parallel to m_playerObject. It is true once that slot's kart has puffed into view, so the
    /// puff plays once per arrival; RemoveNetworkPlayer clears it.
    /// </summary>
    private bool[] m_playerAppears = null;
    public void AddPlayingPlayerInHolding(Player player)
    {
        m_playingPlayersInHolding.Add(player);
    }

    /// <summary>
    /// Removes holding entries whose online id matches, after clearing the character list at that
    /// kart's seat.
    /// </summary>
    public void RemovePlayingPlayerInHolding(int ID)
    {
        for (int i = 0; i < m_playingPlayersInHolding.Count; i++)
        {
            if (m_playingPlayersInHolding[i].OnlinePlayerIndex == ID)
            {
                NetworkLogin.Instance.GetClient().ResetCharacterList(m_playingPlayersInHolding[i].SeatIndex);
                m_playingPlayersInHolding.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Forwards a holding-room name to the track screen, which Start must already have fetched.
    /// </summary>
    public void AddHoldingPlayer(string name, int ID)
    {
        m_onlineTrackScreen.AddHoldingPlayer(name, ID);
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes made by callers show up here.
    /// </summary>
    public List<Player> GetPlayingPlayersInHolding()
    {
        return m_playingPlayersInHolding;
    }

    public float GetCurrentHoldingTimer()
    {
        return m_holdingTimer;
    }

    public void SetCurrentHoldingTimer(float time)
    {
        m_holdingTimer = time;
    }

    /// <summary>
    /// Returns the live slot array, which may be null before setup or without a network login.
    /// </summary>
    public Player[] GetFrontendPlayerList()
    {
        return m_playerObject;
    }

    /// <summary>
    /// Sets the clip for the cue on the menu source and plays it at the end. Welcome_Short instead
    /// plays on the speech source with subtitles and returns early. An unknown cue logs an error
    /// and then plays whatever clip the menu source already holds.
    /// </summary>
    public void PlayAudio(FEMAudioClip audioType)
    {
        switch (audioType)
        {
            default:
                {
                    Debug.Log("ERROR - UNKNOWN CLIP");
                }
                break;

            case FEMAudioClip.MenuPopUp:
                {
                    m_FEMAudioSource.clip = MenuPopUp;
                }
                break;

            case FEMAudioClip.MenuClosed:
                {
                    m_FEMAudioSource.clip = MenuClosed;
                }
                break;

            case FEMAudioClip.OptionHighlight:
                {
                    m_FEMAudioSource.clip = OptionHighlight;
                }
                break;

            case FEMAudioClip.OptionSelect:
                {
                    m_FEMAudioSource.clip = OptionSelect;
                }
                break;

            case FEMAudioClip.MenuBack:
                {
                    m_FEMAudioSource.clip = MenuBack;
                }
                break;

            case FEMAudioClip.LetsRaceClip:
                {
                    m_FEMAudioSource.clip = LetsRaceClip;
                }
                break;

            case FEMAudioClip.Welcome_Short:
                {
                    m_FEMSpeechSource.clip = WelcomeShortClip;
                    m_FEMSpeechSource.Play();

                    SubtitleUI.SetText(WelcomeShortClip, m_FEMSpeechSource);
                }
                return;
        }
        m_FEMAudioSource.Play();
    }

    /// <summary>
    /// Plays a horn preview on the menu source, replacing its current clip.
    /// </summary>
    public void PlayHornAudio(AudioClip hornClip)
    {
        m_FEMAudioSource.clip = hornClip;
        m_FEMAudioSource.Play();
    }

    public FEMOnlineState GetOnlineState()
    {
        return m_femOnlineState;
    }

    /// <summary>
    /// DisableFEM works on CameraManager's cameras, so it runs only while CameraManager still
    /// exists.
    /// </summary>
    private void OnDestroy()
    {
        if (CameraManager.Instance != null)
        {
            DisableFEM();
        }
    }

    /// <summary>
    /// Drops the focused option and the lobby phase; the other menu and lobby fields keep their
    /// values.
    /// </summary>
    public void ResetStates()
    {
        m_currentOption = FEMOption.None;
        m_femOnlineState = FEMOnlineState.None;
    }

    /// <summary>
    /// UpdateMenuHint shows the saving indicator until this moment, one second of game time from
    /// now.
    /// </summary>
    public void SavingEnabled()
    {
        m_savingTimer = GameTime.Instance.CurrentTime() + 1.0f;
    }

    private void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Flags the left-room event, then clears the connection and the character list keyed by the
    /// seat index recorded for the slot-0 kart.
    /// </summary>
    public void HumanPlayerLeft()
    {
        NetworkLogin.Instance.GetClient().SetCharacterListEvent(m_humanOnlineIndex, NetworkClient.EventMask.LeftRoom);
        NetworkLogin.Instance.GetServer().RemovePlayerConnection(m_humanOnlineIndex);
        NetworkLogin.Instance.GetClient().ResetCharacterList(m_humanOnlineIndex);
    }

    /// <summary>
    /// Registers every occupied slot's online id with the network login; the slot array must exist.
    /// </summary>
    public void SetCurrentRoomCount()
    {
        for (int i = 0; i < m_playerObject.Length; i++)
        {
            if (m_playerObject[i] != null)
            {
                NetworkLogin.Instance.IncludeOnlinePlayer(m_playerObject[i].OnlinePlayerIndex);
            }
        }
    }

    /// <summary>
    /// Brings the kart slots in line with the room's player-id list in two passes, then lets the
    /// master clear the room's in-race flag.
    /// </summary>
    private void UpdatePlayersInRoom()
    {
        int[] photonPlayerIDs = NetworkLogin.Instance.GetPlayerIDList();
        int i = 0;
        int inPlayerObject = 0;
        // Without slots there is nothing to sync, for example when there is no network login.
        if (m_playerObject == null)
        {
            return;
        }
        // First pass: a kart whose online id is no longer in the room is removed. inPlayerObject
        // counts the occupied slots as found, before any removal.
        for (i = 0; i < m_playerObject.Length; i++)
        {
            if (m_playerObject[i] != null)
            {
                inPlayerObject++;
                int ii = 0;
                for (ii = 0; ii < photonPlayerIDs.Length; ii++)
                {
                    if (m_playerObject[i].OnlinePlayerIndex == photonPlayerIDs[ii])
                    {
                        break;
                    }
                }
                // ii reaching the end of the list means no room id matched this kart.
                if (ii == photonPlayerIDs.Length)
                {
                    RemoveNetworkPlayer(m_playerObject[i].OnlinePlayerIndex);
                }
            }
        }
        // Second pass: the inner loop leaves i equal to the array length when no kart has this id.
        for (int ii = 0; ii < photonPlayerIDs.Length; ii++)
        {
            for (i = 0; i < m_playerObject.Length; i++)
            {
                if (m_playerObject[i] != null)
                {
                    if (m_playerObject[i].OnlinePlayerIndex == photonPlayerIDs[ii])
                    {
                        break;
                    }
                }
            }
            // In the holding state the local player's id goes to AddPlayerToRoom without the match
            // check that the branch below uses.
            if (Instance.InHoldingState && NetworkLogin.Instance.IsPlayerLocal(photonPlayerIDs[ii]))
            {
                AddPlayerToRoom(photonPlayerIDs[ii]);
            }
            else if (!m_doorsAreLocked)
            {
                // A non-master client adds karts only once the master's track name has arrived.
                if (NetworkLogin.Instance.IsMasterPlayer() || m_onlineTrackName != string.Empty)
                {
                    if (i == m_playerObject.Length)
                    {
                        AddPlayerToRoom(photonPlayerIDs[ii]);
                    }
                }
            }
        }
        // Once the kart count from the first pass equals the room size, the master clears the
        // room's in-race flag. Joiners then no longer qualify for the holding room, whose rule
        // needs that flag. Locked doors keep the flag set.
        if (!m_doorsAreLocked && (bool)NetworkLogin.Instance && NetworkLogin.Instance.IsRoomInRace())
        {
            if (NetworkLogin.Instance.IsMasterPlayer() && inPlayerObject == photonPlayerIDs.Length)
            {
                NetworkLogin.Instance.SetRoomInRace(false);
            }
        }
    }

    /// <summary>
    /// Fills the first empty slot with a frontend kart for this online id; when every slot is
    /// taken, nothing happens. Slot 0 becomes a visible human kart. Later slots become network
    /// karts that stay hidden until InRoom puffs them in.
    /// </summary>
    public void AddPlayerToRoom(int photonPlayerID)
    {
        for (int i = 0; i < m_playerObject.Length; i++)
        {
            if (m_playerObject[i] == null)
            {
                if (i == 0)
                {
                    m_playerObject[i] = KartManager.Instance.CreateKart(KartManager.KartType.FEM, Player.PlayerType.Human, -1, 0, string.Empty, Vector3.zero, Quaternion.identity);
                }
                else
                {
                    m_playerObject[i] = KartManager.Instance.CreateKart(KartManager.KartType.FEM, Player.PlayerType.Network, -1, 0, string.Empty, Vector3.zero, Quaternion.identity);
                    m_playerObject[i].gameObject.SetActive(false);
                }
                // Karts hang under this object without gravity, and Update zeroes their velocity
                // every frame.
                m_playerObject[i].transform.parent = this.transform;
                m_playerObject[i].rigidbody.useGravity = false;

                m_playerObject[i].OnlinePlayerIndex = photonPlayerID;
                // Registers the kart so that RemoveNetworkPlayer can find it again from the online
                // id.
                NetworkLogin.Instance.GetServer().SetPlayerConnection(photonPlayerID, m_playerObject[i]);
                if (i > 0)
                {
                    m_playerObject[i].gameObject.SetActive(false);
                }
                else
                {
                    // The slot-0 kart records its seat, gives the track screen its position and
                    // takes player 0's profile colours.
                    int index = 0;
                    m_humanOnlineIndex = m_playerObject[index].SeatIndex;
                    m_onlineTrackScreen.SetPlayerPosition(m_playerObject[index].transform);
                    ProfileManager.Instance.SetColoursOnPlayer(ref m_playerObject[index], index);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Finds the kart through the server connection for this id. It then clears its appearance
    /// flag, unregisters it, clears its character list, destroys it and frees its seat. The puff is
    /// skipped in the holding state, and nothing happens when no slot holds that kart.
    /// </summary>
    public void RemoveNetworkPlayer(int photonPlayerID)
    {
        Player playerObject = NetworkLogin.Instance.GetServer().GetPlayerConnection(photonPlayerID);
        for (int i = 0; i < m_playerObject.Length; i++)
        {
            if (m_playerObject[i] != null)
            {
                if (m_playerObject[i] == playerObject)
                {
                    m_playerAppears[i] = false;
                    if (!InHoldingState)
                    {
                        GameSystem.Instance.GetPuffParticles().DoPuff(m_playerObject[i].transform.position);
                    }
                    NetworkLogin.Instance.GetServer().RemovePlayerConnection(photonPlayerID);
                    NetworkLogin.Instance.GetClient().ResetCharacterList(m_playerObject[i].SeatIndex);
                    GameObject.Destroy(m_playerObject[i].gameObject);
                    m_playerObject[i] = null;
                    GameSystem.Instance.GetPositionChooser().FreeUpSeat(photonPlayerID);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Turns a target's collider on or off; the ray tests in UpdateOptions skip a collider that is
    /// disabled. Sub-menu values fall to the default and change nothing. Only the Customise and
    /// Online colliders are null-checked.
    /// </summary>
    public void EnableOption(FEMOption option, bool enable)
    {
        switch (option)
        {
            default:
                break;

            case FEMOption.Championship:
                ChampionshipObject.enabled = enable;
                break;
            case FEMOption.Customise:
                if (CustomiseObject != null)
                {
                    CustomiseObject.enabled = enable;
                }
                break;
            case FEMOption.Race:
                RaceObject.enabled = enable;
                break;
            case FEMOption.Radio:
                RadioObject.enabled = enable;
                break;
            case FEMOption.TV:
                ReplayObject.enabled = enable;
                break;

            case FEMOption.Online:
                if (OnlineObject)
                {
                    OnlineObject.enabled = enable;
                }
                break;
        }
    }

    /// <summary>
    /// Marks the room as racing and stops UpdatePlayersInRoom from admitting new karts or clearing
    /// that flag.
    /// </summary>
    public void LockDoors()
    {
        m_doorsAreLocked = true;
        NetworkLogin.Instance.SetRoomInRace(true);
        NetworkLogin.Instance.GetServer().SendFrontendDetails(false);
    }

    /// <summary>
    /// Master only: gives each occupied slot a distinct random grid position in 0 to room size
    /// minus 1, tracked in a bitmask of used positions.
    /// </summary>
    public void RandomiseGridPositions()
    {
        if (NetworkLogin.Instance.IsMasterPlayer())
        {
            int mask = 0;
            int roomPlayerCount = NetworkLogin.Instance.GetRoomPlayerCount();

            for (int i = 0; i < m_playerObject.Length; i++)
            {
                if (m_playerObject[i] == null)
                {
                    continue;
                }
                int randomGridPosition = 0;
                
                // Redraws until the position is not yet set in mask. Example with 3 room players:
                // the first kart draws 2 (mask 100); the second draws 2 again, retries and takes 0
                // (mask 101); the third can only end on 1.
                do
                {
                    randomGridPosition = UnityEngine.Random.Range(0, roomPlayerCount);
                } while ((mask & (1 << randomGridPosition)) != 0);

                mask |= 1 << randomGridPosition;
                m_playerObject[i].NewGridPosition = randomGridPosition;
            }
        }
    }

    /// <summary>
    /// The lobby steps and AddPlayerToRoom use the track screen, so it is fetched here.
    /// </summary>
    private void Start()
    {
        m_onlineTrackScreen = OnlineScreen.GetComponent<OnlineTrackScreen>();
    }

    private TVChannel m_channel = TVChannel.FTUE;
    /// <summary>
    /// Switches the render-target cameras for the channel, toggling a camera only when its state
    /// differs, then activates whichever of the credits and FTUE roots matches. The FTUE channel
    /// uses the Credits camera, the Credits channel turns both cameras off, and Replay uses the
    /// switchable cameras.
    /// </summary>
    private void SetTVChannel(TVChannel channel)
    {
        m_channel = channel;

        switch (m_channel)
        {
            default:
                break;
			
			case TVChannel.None:
			if (CameraManager.Instance.IsCameraEnabled(CameraManager.CameraType.Credits))
			{
				CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.Credits, false, false);	
			}
			if (CameraManager.Instance.IsCameraEnabled(CameraManager.CameraType.SwitchAbleCameras))
			{
				CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.SwitchAbleCameras, false, false);
			}
			break;

            case TVChannel.FTUE:
                {
                    if (!CameraManager.Instance.IsCameraEnabled(CameraManager.CameraType.Credits))
                    {
                        CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.Credits, true, false);
                    }
                    if (CameraManager.Instance.IsCameraEnabled(CameraManager.CameraType.SwitchAbleCameras))
                    {
                        CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.SwitchAbleCameras, false, false);
                    }
                }
                break;

            case TVChannel.Credits:
                {
                    if (CameraManager.Instance.IsCameraEnabled(CameraManager.CameraType.Credits))
                    {
                        CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.Credits, false, false);
                    }
                    if (CameraManager.Instance.IsCameraEnabled(CameraManager.CameraType.SwitchAbleCameras))
                    {
                        CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.SwitchAbleCameras, false, false);
                    }
                }
                break;

            case TVChannel.Replay:
                {
                    if (!CameraManager.Instance.IsCameraEnabled(CameraManager.CameraType.SwitchAbleCameras))
                    {
                        CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.SwitchAbleCameras, true, false);
                    }
                    if (CameraManager.Instance.IsCameraEnabled(CameraManager.CameraType.Credits))
                    {
                        CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.Credits, false, false);
                    }
                }
                break;
        }
        CreditsRoot.SetActive(m_channel == TVChannel.Credits);
        FTUERoot.SetActive(m_channel == TVChannel.FTUE);
    }

    /// <summary>
    /// Rebuilds the frontend from whatever state the game is in. With enableOnlineRoom the lobby
    /// resumes at EnteringRoom with fresh network bookkeeping; without it the room is hidden and
    /// the scene fades in.
    /// </summary>
    public void EnableFEM(bool enableOnlineRoom)
    {
        // A player who was kicked out of the room goes back to the offline frontend.
        if (enableOnlineRoom && QuitMenu.Instance.WasKickedOut())
        {
            enableOnlineRoom = false;
        }

        MenuHintObj.Saving(false);
        m_savingTimer = 0f;
        ProfileManager.Instance.ClearProfileData();
        GameSystem.Instance.ReducedPowerMode(true);
        m_gameIsLoading = false;
        GameSystem.Instance.ResetLevelMusic();
        QuitMenu.Instance.Reset();

        Player humanPlayer = null;
        // A human kart left over from gameplay is taken out of the player list and destroyed half
        // a second later.
        if (PlayerManager.Instance != null && PlayerManager.Instance.GetHumanPlayer(ref humanPlayer))
        {
            PlayerManager.Instance.GetPlayerList().Remove(humanPlayer);
            GameObject.Destroy(humanPlayer.gameObject, 0.5f);
        }

        m_FEMRoot.SetActive(true);
        CameraManager.Instance.GetCurrentCamera().transform.rotation = CameraLocator.transform.rotation;
        CameraManager.Instance.SetNewTransform(CameraLocator.transform);
        CameraManager.Instance.UpdateFollow(CameraLocator.transform.gameObject);

        // FTUE players see the FTUE channel; everyone else sees the credits.
        if (ProfileManager.Instance.FTUE == 1)
        {
            SetTVChannel(TVChannel.FTUE);
        }
        else
        {
            SetTVChannel(TVChannel.Credits);
        }

        if (OnlineRoom != null)
        {
            if (enableOnlineRoom)
            {
                // The lobby resumes at EnteringRoom, which waits for the fade before showing the
                // room.
                m_currentOption = FEMOption.OnlineWait;
                m_femOnlineState = FEMOnlineState.EnteringRoom;
                m_onlineTrackName = string.Empty;
                NetworkLogin.Instance.GetServer().ResetPlayerConnections();
                NetworkLogin.Instance.GetClient().ResetAllCharacterLists();
                NetworkLogin.Instance.ClearAllOnlinePlayers();
                GameSystem.Instance.GetPositionChooser().ClearAllSeats();
            }
            else
            {
                OnlineRoom.SetActive(false);
                if (Gameplay.Instance != null)
                {
                    CameraManager.Instance.GetCurrentCamera().transform.rotation = CameraLocator.transform.rotation;
                    CameraManager.Instance.SetNewTransform(CameraLocator.transform);
                    CameraManager.Instance.UpdateFollow(CameraLocator.transform.gameObject);

                    Player mainPlayer = Gameplay.Instance.GetMainHumanPlayer();
                    if (mainPlayer != null)
                    {
                        mainPlayer.transform.parent = Gameplay.Instance.gameObject.transform;
                    }
                }
                KartManager.Instance.PreCacheKart(KartManager.KartType.FEM);
                FadeManager.Instance.FadeIn();
            }
        }

        // Layer 14 is removed from every camera in the current rig while the frontend is up;
        // DisableFEM adds it back.
        for (int i = 0; i < CameraManager.Instance.GetCurrentCamera().m_cameraArray.Length; i++)
        {
            CameraManager.Instance.GetCurrentCamera().m_cameraArray[i].cullingMask &= ~(1 << 14);
        }

        FTUE.Instance.FinishedGame();
    }

    /// <summary>
    /// Undoes EnableFEM's camera changes: it restores layer 14 and turns both render-target cameras
    /// off.
    /// </summary>
    private void DisableFEM()
    {
        m_gameIsLoading = false;
        QuitMenu.Instance.Reset();

        for (int i = 0; i < CameraManager.Instance.GetCurrentCamera().m_cameraArray.Length; i++)
        {
            CameraManager.Instance.GetCurrentCamera().m_cameraArray[i].cullingMask |= 1 << 14;
        }

        CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.SwitchAbleCameras, false, false);
        CameraManager.Instance.EnableRenderTargetCamera(CameraManager.CameraType.Credits, false, false);
    }

    public string GetOnlineTrackName()
    {
        return m_onlineTrackName;
    }

    public void SetOnlineTrackName(string name)
    {
        m_onlineTrackName = name;
    }

    private void UpdateCharacterData()
    {
    }

    /// <summary>
    /// Bails out while game entry is loading, the quit menu is busy or the game is not in the
    /// frontend state. Otherwise it refreshes the shared visuals and runs the handler for
    /// m_currentOption. It then swaps the keyboard/configure layout and blinks the highlighted row.
    /// </summary>
    private void Update()
    {
        if (m_waitForStart)
        {
            // One-time setup once game entry is absent or done loading; the return below skips the
            // rest of this frame.
            if (GameEntry.Instance == null || GameEntry.Instance.FinishedLoading())
            {
                m_waitForStart = false;
                // When already in a room, the lobby's EnteringRoom step fades in instead.
                if (NetworkLogin.Instance == null || !NetworkLogin.Instance.JoinedRoom())
                {
                    FadeManager.Instance.FadeIn();
                }

                FTUE.Instance.GetComponent<FTUE>().enabled = true;

                m_FEMRoot = GameObject.Find("FEMRoot");
                m_FEMAudioSource = GetComponent<AudioSource>();
                m_envList = GetComponent<EnvList>();
                m_envList.ParseEnvironments();

                TurnOffAllMenus();
                LockedQuadCustom.SetActive(false);
                LockedQuadOnline.SetActive(false);
                // The slot arrays are sized to the room maximum only with a network login. Without
                // one they stay null, and the null checks elsewhere skip kart work.
                if ((bool)NetworkLogin.Instance)
                {
                    m_playerObject = new Player[NetworkLogin.Instance.MaxPlayersInRoom];
                    m_playerAppears = new bool[NetworkLogin.Instance.MaxPlayersInRoom];
                }
                bool enableOnlineRoom = NetworkLogin.Instance != null && NetworkLogin.Instance.JoinedRoom();
                EnableFEM(enableOnlineRoom);

                UpdateCustomisationData();

                // FTUE players skip the welcome line.
                if (ProfileManager.Instance.FTUE == 1)
                {
                    GameSystem.WaitForWelcome = false;
                }
            }
            return;
        }

        if (QuitMenu.Instance.InProgress())
        {
            return;
        }

        if (GameEntry.Instance != null && GameEntry.Instance.GetCurrentState() != GameEntry.GameState.Frontend)
        {
            return;
        }

        // Checked every frame, so a dropped connection is retried as soon as the login is
        // authenticated and ready.
        if ((bool)NetworkLogin.Instance && NetworkLogin.Instance.AuthenticatedAndReady && NetworkLogin.Instance.GetConnectionStatus() == NetworkLogin.ServerConnectionState.NotConnected)
        {
            NetworkLogin.Instance.ConnectToServer();
        }

        // The welcome line waits for the first fade to finish and plays once.
        if (GameSystem.WaitForWelcome && FadeManager.Instance.FinishedFading())
        {
            GameSystem.WaitForWelcome = false;
            PlayAudio(FEMAudioClip.Welcome_Short);
        }

        // Keeps the TV screen's visibility tied to the FTUE root that SetTVChannel switched.
        if (TVScreen.gameObject.activeSelf != FTUERoot.gameObject.activeSelf)
        {
            TVScreen.SetActive(FTUERoot.gameObject.activeSelf);
        }

        // previouslyIgnored holds last frame's value, so the Online menu text is rebuilt only on
        // the frame the connection appears while that menu is open.
        bool previouslyIgnored = m_allowedToJoinNetworkGame;
        m_allowedToJoinNetworkGame = (bool)NetworkLogin.Instance && NetworkLogin.Instance.ConnectedToMaster();
        if (m_allowedToJoinNetworkGame && m_currentOption == FEMOption.Online && previouslyIgnored != m_allowedToJoinNetworkGame)
        {
            SetupOption(m_currentOption);
        }

        UpdateOptions();
        UpdateTVChannels();
        UpdateMenuHint();
        UpdateNameTags();

        // Row 3 of the Online menu follows whether anyone is on the server.
        if (PlayersOnlineNotification != null)
        {
            PlayersOnlineNotification.SetActive((bool)NetworkLogin.Instance && NetworkLogin.Instance.GetServerPlayerCount() > 0);
            if (m_currentOption == FEMOption.Online)
            {
                if ((bool)NetworkLogin.Instance && NetworkLogin.Instance.GetServerPlayerCount() > 0)
                {
                    SetOptionText(3, "(Players online)");
                }
                else
                {
                    SetOptionText(3, string.Empty);
                }
            }
        }

        // Releases the input lock only on a fully idle frame. ButtonDown is true only on the press
        // frame, so holding a button down does not keep the lock.
        if (m_waitForControllerRest)
        {
            if (InputRemapper.Instance.GetAxis("DPad Vertical") == 0f)
            {
                if (InputRemapper.Instance.GetAxis("DPad Horizontal") == 0f)
                {
                    if (!InputRemapper.Instance.GetButtonDown("Acceleration"))
                    {
                        if (!InputRemapper.Instance.GetButtonDown("Brake"))
                        {
                            if (!InputRemapper.Instance.GetButtonDown("Button B"))
                            {
                                if (!InputRemapper.Instance.GetButtonDown("Button A"))
                                {
                                    m_waitForControllerRest = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Frontend karts are placed by hand, and zeroing their velocity stops physics from
        // drifting them.
        if (m_playerObject != null)
        {
            for (int i = 0; i < m_playerObject.Length; i++)
            {
                if (m_playerObject[i] != null)
                {
                    m_playerObject[i].rigidbody.velocity = Vector3.zero;
                }
            }
        }

        if (m_currentOption == FEMOption.Online)
        {
            // Joining resets the connection and character bookkeeping before asking the network
            // login to find a room. The switch to OnlineWait then stops UpdateOptions from
            // following the view.
            if (m_allowedToJoinNetworkGame && InputRemapper.Instance.GetButtonDown("Button A"))
            {
                PlayAudio(FEMAudioClip.OptionSelect);
                if (m_allowedToJoinNetworkGame)
                {
                    NetworkLogin.Instance.GetServer().ResetPlayerConnections();
                    NetworkLogin.Instance.GetClient().ResetAllCharacterLists();
                    m_femOnlineState = FEMOnlineState.WaitingForRoom;
                    NetworkLogin.Instance.ConnectOnline();

                    m_currentOption = FEMOption.OnlineWait;
                }
            }
        }
        else if (m_currentOption == FEMOption.OnlineWait)
        {
            if (m_femOnlineState == FEMOnlineState.WaitingForRoom)
            {
                SetOptionText(2, "Searching for race..");
                // Once the room is joined: fade out and decide the holding state. A room with more
                // than NumPlayersForOnlineGame players that is still racing sends this player to
                // the holding room first.
                if (NetworkLogin.Instance.JoinedRoom())
                {
                    FadeManager.Instance.FadeOut();
                    InHoldingState = NetworkLogin.Instance.GetActualRoomPlayerCount() > NumPlayersForOnlineGame && NetworkLogin.Instance.IsRoomInRace();
                    m_femOnlineState = FEMOnlineState.EnteringRoom;
                }
            }
            else if (m_femOnlineState == FEMOnlineState.EnteringRoom)
            {
                // A client outside the holding room cannot enter until the master's track name
                // arrives. After 8 seconds of waiting it fades back to the frontend. The return
                // keeps the fade check below from running while it waits.
                if (!InHoldingState && !NetworkLogin.Instance.IsMasterPlayer() && m_onlineTrackName == string.Empty)
                {
                    m_failSafeTimer += GameTime.Instance.DeltaTime();
                    if (m_failSafeTimer > 8.0f)
                    {
                        m_failSafeTimer = 0f;
                        FadeManager.Instance.FadeOut();
                        m_femOnlineState = FEMOnlineState.WaitForFade_Back;
                    }
                    return;
                }

                // Runs once the fade-out is done: shows the room, announces this player, syncs
                // karts and fades back in.
                if (FadeManager.Instance.FinishedFading())
                {
                    if (OnlineRoom)
                    {
                        OnlineRoom.SetActive(true);
                        TurnOffAllMenus();
                        NetworkLogin.Instance.GetServer().SendFrontendDetails(true);
                    }

                    UpdatePlayersInRoom();

                    FadeManager.Instance.FadeIn();
                    // The master's track name is cleared here, so the check that follows always
                    // passes for it and it picks a fresh track each time it enters; a client keeps
                    // the name the master sent.
                    if (NetworkLogin.Instance.IsMasterPlayer())
                    {
                        m_onlineTrackName = string.Empty;
                    }

                    if (InHoldingState)
                    {
                        m_femOnlineState = FEMOnlineState.EnteringHoldingRoom;
                    }
                    else
                    {
                        m_femOnlineState = FEMOnlineState.InRoom;
                    }

                    // Only the master picks the track. In bomb mode it redraws until it gets a
                    // non-debug bomb track; otherwise until it gets a non-debug, non-bomb track
                    // other than the last online pick, which is stored so the next pick differs.
                    if (m_onlineTrackName == string.Empty && NetworkLogin.Instance.IsMasterPlayer())
                    {
                        TrackList.TrackData trackData;
                        if (GameSystem.Instance.BombHeadMode)
                        {
                            do
                            {
                                trackData = GameSystem.Instance.GetTrackListing().GetTrackByIndex(UnityEngine.Random.Range(0, GameSystem.Instance.GetTrackListing().GetTotalTracks()));
                            } while (trackData.DebugTrack || !trackData.BombTrack);
                        }
                        else
                        {
                            do
                            {
                                trackData = GameSystem.Instance.GetTrackListing().GetTrackByIndex(UnityEngine.Random.Range(0, GameSystem.Instance.GetTrackListing().GetTotalTracks()));
                            } while (trackData.DebugTrack || trackData.Name == GameSystem.Instance.LastSelectedOnlineTrack || trackData.BombTrack);
                        }
                        GameSystem.Instance.LastSelectedOnlineTrack = trackData.Name;

                        m_onlineTrackName = trackData.Name;
                        m_holdingTimer = m_onlineTrackScreen.TimeToDisplayLevelName + 32.05f; // the 32.05 is the duration of the music in HoldingTrack
                    }
                }
            }
            else if (m_femOnlineState == FEMOnlineState.EnteringHoldingRoom)
            {
                // A lost room sends the player back through the quit menu's kick-out.
                if (!NetworkLogin.Instance.JoinedRoom())
                {
                    QuitMenu.Instance.Kickout();
                }

                // Places the slot-0 kart at seat spot 0 and shows it without a shadow, then waits
                // in InHoldingRoom.
                CameraManager.Instance.SetNewTransform(transform.root);

                m_playerObject[0].rigidbody.velocity = Vector3.zero;
                m_playerObject[0].transform.position = OnlineRoomLocators[0].transform.position;
                m_playerObject[0].transform.rotation = OnlineRoomLocators[0].transform.rotation;
                m_playerObject[0].gameObject.SetActive(true);
                if (m_playerObject[0].GetKartGeometry().KartShadow)
                {
                    m_playerObject[0].GetKartGeometry().KartShadow.SetActive(false);
                }
                m_onlineTrackScreen.SetPlayerPosition(m_playerObject[0].transform);

                m_femOnlineState = FEMOnlineState.InHoldingRoom;   // stand around and wait to race
            }
            else if (m_femOnlineState == FEMOnlineState.InHoldingRoom)
            {
                m_playerObject[0].rigidbody.velocity = Vector3.zero;
                CameraManager.Instance.GetCurrentCamera().transform.position = m_playerObject[0].CameraLocator.position;
                CameraManager.Instance.GetCurrentCamera().transform.rotation = m_playerObject[0].CameraLocator.rotation;

                // Leaves the holding room once this player is the master, the room is no longer
                // racing, or the slot-0 kart's MasterIsHappy is set.
                if (NetworkLogin.Instance.IsMasterPlayer() || !NetworkLogin.Instance.IsRoomInRace() || m_playerObject[0].MasterIsHappy)
                {
                    FadeManager.Instance.FadeOut(0.5f);
                    m_femOnlineState = FEMOnlineState.LeavingHoldingRoom;
                }
            }
            else if (m_femOnlineState == FEMOnlineState.LeavingHoldingRoom)
            {
                // After the fade the slot-0 kart is removed and the holding state is cleared. Back
                // in EnteringRoom, the second pass of UpdatePlayersInRoom can spawn it again the
                // normal way.
                if (FadeManager.Instance.FinishedFading())
                {
                    RemoveNetworkPlayer(m_playerObject[0].OnlinePlayerIndex);
                    InHoldingState = false;
                    m_playingPlayersInHolding.Clear();

                    m_femOnlineState = FEMOnlineState.EnteringRoom;
                }
            }
            else if (m_femOnlineState == FEMOnlineState.InRoom)
            {
                // Moves the camera onto slot 0's camera locator whenever it is not already
                // parented there.
                if (CameraManager.Instance.GetCurrentCamera().transform.parent != m_playerObject[0].CameraLocator)
                {
                    CameraManager.Instance.GetCurrentCamera().transform.position = m_playerObject[0].CameraLocator.position;
                    CameraManager.Instance.GetCurrentCamera().transform.rotation = m_playerObject[0].CameraLocator.rotation;
                    CameraManager.Instance.SetNewTransform(m_playerObject[0].CameraLocator);
                    CameraManager.Instance.UpdateFollow(m_playerObject[0].CameraLocator.gameObject);
                }

                // The scenery is hidden once the fade-in has ended.
                if (FadeManager.Instance.FinishedFading() && SceneryRoot && SceneryRoot.activeSelf)
                {
                    SceneryRoot.SetActive(false);
                }

                // Losing the room kicks the player out through the quit menu.
                if (!NetworkLogin.Instance.JoinedRoom())
                {
                    QuitMenu.Instance.Kickout();
                }

                UpdatePlayersInRoom();
                UpdateCharacterData();

                // The countdown runs only with at least NumPlayersForOnlineGame players; otherwise
                // previousTimer stays 0 and the timer holds.
                float previousTimer = 0f;
                if (NetworkLogin.Instance.GetActualRoomPlayerCount() >= NumPlayersForOnlineGame)
                {
                    previousTimer = m_holdingTimer;
                    m_holdingTimer -= Time.deltaTime;
                }
                m_onlineTrackScreen.SetHoldingTime(m_holdingTimer, previousTimer);

                for (int i = 0; i < m_playerObject.Length; i++)
                {
                    if (m_playerObject[i] != null)
                    {
                        // Seats come from the position chooser. The master allocates missing
                        // seats, and a client skips a kart until a seat for it exists.
                        int seatPosition = GameSystem.Instance.GetPositionChooser().FindSeatPosition(m_playerObject[i].OnlinePlayerIndex);
                        if (seatPosition == -1)
                        {
                            if (NetworkLogin.Instance.IsMasterPlayer())
                            {
                                seatPosition = GameSystem.Instance.GetPositionChooser().AllocateSeat(m_playerObject[i].OnlinePlayerIndex);
                                m_playerObject[i].SeatIndex = seatPosition;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        Vector3 arrivalPosition = OnlineRoomLocators[seatPosition].transform.position;
                        m_playerObject[i].rigidbody.velocity = Vector3.zero;
                        m_playerObject[i].transform.position = arrivalPosition;
                        m_playerObject[i].transform.rotation = OnlineRoomLocators[seatPosition].transform.rotation;
                        // A kart puffs into view once, after it has both a display name and a
                        // player type.
                        if (!m_playerAppears[i] &&
                            m_playerObject[i].GetDisplayName() != string.Empty &&
                            m_playerObject[i].GetPlayerType() != Player.PlayerType.NoType)
                        {
                            GameSystem.Instance.GetPuffParticles().DoPuff(m_playerObject[i].transform.position);
                            m_playerAppears[i] = true;
                            m_playerObject[i].gameObject.SetActive(true); 
                            if (m_playerObject[i].GetKartGeometry().KartShadow)
                            {
                                m_playerObject[i].GetKartGeometry().KartShadow.SetActive(false);
                            }
                        }
                        if (i == 0)
                        {
                            m_onlineTrackScreen.SetPlayerPosition(m_playerObject[i].transform);
                        }
                    }
                }

                // Countdown finished: fade out, and WaitForFade loads the track.
                if (m_holdingTimer <= 0f)
                {
                    FadeManager.Instance.FadeOut();
                    m_femOnlineState = FEMOnlineState.WaitForFade;
                }
            }
            else if (m_femOnlineState == FEMOnlineState.WaitForFade)
            {
                if (FadeManager.Instance.FinishedFading())
                {
                    // Hands each kart's NewGridPosition to the position chooser before loading,
                    // because LoadLevel then destroys the frontend karts.
                    for (int i = 0; i < m_playerObject.Length; i++)
                    {
                        if (m_playerObject[i])
                        {
                            GameSystem.Instance.GetPositionChooser().SetGridPosition(m_playerObject[i].OnlinePlayerIndex, m_playerObject[i].NewGridPosition);
                        }
                    }
                    // Online loads pass false, so the LetsRace cue is not played here.
                    LoadLevel(GetOnlineTrackName(), false);
                    m_femOnlineState = FEMOnlineState.None;
                }
            }
            else if (m_femOnlineState == FEMOnlineState.WaitForFade_Back)
            {
                // Failed-entry path: leave the room, reset the option and the lobby, remove the
                // frontend karts and reload the frontend.
                if (FadeManager.Instance.FinishedFading())
                {
                    if (NetworkLogin.Instance != null && NetworkLogin.Instance.JoinedRoom())
                    {
                        NetworkLogin.Instance.LeaveRoom();
                        m_currentOption = FEMOption.None;
                        m_femOnlineState = FEMOnlineState.None;
                        OnlineRoom.SetActive(false);
                    }

                    RemoveFEMPlayers();
                    GameEntry.Instance.LoadFEM();
                }
            }
        }
        else if (m_currentOption == FEMOption.Race)
        {
            // The Merge SDK without a controller needs the dual-input prompt.
            if (GameSystem.Instance.SDKOverride == GameSystem.SDKType.Merge &&
                InputRemapper.Instance && !InputRemapper.Instance.ControllerFound())
            {
                SetOptionText(2, "Press dual-inputs to join");
            }
            else
            {
                SetOptionText(2, "Press a button to join");
            }
            if (AnyButtonPressed())
            {
                // At the FTUE practice step the fixed practice track loads at once, skipping the
                // environment list.
                if (FTUE.Instance.State == FTUE.FTUEState.ReadyForPractice)
                {
                    PlayAudio(FEMAudioClip.LetsRaceClip);
                    GameSystem.Instance.UsingDibberDabbers = InputRemapper.Instance.UsingDoubleDibberDabbers();
                    LoadLevel("Green Canyon");
                }
                else
                {
                    PlayAudio(FEMAudioClip.OptionSelect);
                    // Row 0 of the environment list is its title, so the selection starts at row
                    // 1.
                    m_flashOptionIndex = 1;
                    ResetOptionVisibility();
						
                    SetupOption(FEMOption.EnvSelect);
                    m_currentOption = FEMOption.EnvSelect;
                    m_waitForControllerRest = true;
                }
            }
        }
        else if (m_currentOption == FEMOption.EnvSelect)
        {
            if (!m_waitForControllerRest)
            {
                // Button A confirms only when game entry exists, because the confirmation leads to
                // a level load.
                if (GameEntry.Instance && InputRemapper.Instance.GetButtonDown("Button A"))
                {
                    PlayAudio(FEMAudioClip.OptionSelect);
                    
					// Row n shows environment n minus 1, because row 0 is the title.
					m_selectedEnv = m_envList.GetEnvByIndex(m_flashOptionIndex - 1).EnvIndex;
                    SelectTracks();
                    m_flashOptionIndex = 1;
                    ResetOptionVisibility();
                    SetupOption(FEMOption.TrackSelect);
                    m_currentOption = FEMOption.TrackSelect;
                    m_waitForControllerRest = true;
                }
                else if (InputRemapper.Instance.GetButtonDown("Button B"))
                {
                    // Back to the Race prompt. SetupOption(Race) then moves the highlight to its
                    // prompt row.
                    PlayAudio(FEMAudioClip.MenuBack);
					
                    m_flashOptionIndex = 0;
                    ResetOptionVisibility();
                    
					m_currentOption = FEMOption.Race;
                    SetupOption(FEMOption.Race);
                }
                else if (InputRemapper.Instance.GetAxis("DPad Vertical") > 0f)  // Move up
                {
                    if (m_flashOptionIndex > 1)  // Cannot up from item0 (That's title)
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        m_flashOptionIndex--;
                        ResetOptionVisibility();
						
                        m_waitForControllerRest = true;
                    }
                }
                else if (InputRemapper.Instance.GetAxis("DPad Vertical") < 0f)   // Move down
                {
                    // The highlight moves down only onto a row that has text, so empty rows after
                    // the last environment are never reached.
                    if (m_flashOptionIndex < m_menuTextOptions.Count - 1) //Cannot down from the last item
                    {
                        if (m_menuTextOptions[m_flashOptionIndex + 1].GetComponent<TextMesh>().text != string.Empty)
                        {
                            PlayAudio(FEMAudioClip.OptionHighlight);
                            m_flashOptionIndex++;
                            ResetOptionVisibility();
							
                            m_waitForControllerRest = true;
                        }
                    }
                }
            }
        }
        else if (m_currentOption == FEMOption.TrackSelect)
        {
            if (!m_waitForControllerRest)
            {
                // B here also returns to the Race prompt, not to the environment list.
                if (InputRemapper.Instance.GetButtonDown("Button B"))
                {
                    PlayAudio(FEMAudioClip.MenuBack);
					
                    m_flashOptionIndex = 1;
                    ResetOptionVisibility();
                    
					m_currentOption = FEMOption.Race;
                    SetupOption(FEMOption.Race);
                }
                else if (InputRemapper.Instance.GetAxis("DPad Vertical") < 0f) // Move down
                {
                    // Inside the visible rows the highlight moves; at the last filled row the list
                    // scrolls instead.
                    if (m_flashOptionIndex < m_menuTextOptions.Count - 1 && m_menuTextOptions[m_flashOptionIndex + 1].text != string.Empty)
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        m_waitForControllerRest = true;
                        
                        m_flashOptionIndex++;
                        ResetOptionVisibility();

                        if (m_flashOptionIndex > (m_menuTextOptions.Count - 1))
                        {
                            m_flashOptionIndex = m_menuTextOptions.Count - 1;
                        }
                    }
                    else
                    {
                        // Scrolling shifts the window by one track and rebuilds the rows while the
                        // highlight stays on the bottom row. Example with 5 tracks:
                        // m_currentScrollItem goes 0, 1, 2 and stops, since 2 + 3 is not below 5.
                        int numTracks = m_trackItems.Count;
                        if (numTracks > NumItemsToScroll)
                        {
                            if (m_currentScrollItem + NumItemsToScroll < numTracks)
                            {
                                m_currentScrollItem++;
                                m_scrollBarItem++;
                                SetupOption(m_currentOption);
                                PlayAudio(FEMAudioClip.OptionHighlight);
                                m_waitForControllerRest = true;
                            }
                        }
                    }
                }
                else if (InputRemapper.Instance.GetAxis("DPad Vertical") > 0f) // Move up
                {
                    if (m_flashOptionIndex > 1)  // Cannot up from top item
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        m_waitForControllerRest = true;
                        
                        m_flashOptionIndex--;
                        ResetOptionVisibility();
                    }
                    else
                    {
                        // At the top row the list scrolls back toward m_minScrollItem instead.
                        if (m_currentScrollItem > m_minScrollItem)
                        {
                            m_currentScrollItem--;
                            m_scrollBarItem--;
                            SetupOption(m_currentOption);
                            PlayAudio(FEMAudioClip.OptionHighlight);
                            m_waitForControllerRest = true;
                        }
                    }
                }
                else if (!m_gameIsLoading && GameEntry.Instance && AnyButtonPressed())
                {
                    GameSystem.Instance.UsingDibberDabbers = InputRemapper.Instance.UsingDoubleDibberDabbers();
                    // The level name is the highlighted row's text with the arrows stripped;
                    // LoadLevel looks the track up by that name.
                    string levelName = m_menuTextOptions[m_flashOptionIndex].text;
                    levelName = RemoveMenuOptionHighlight(levelName);
                    LoadLevel(levelName);
                    PlayAudio(FEMAudioClip.LetsRaceClip);
                }
            }
        }
        else if (m_currentOption == FEMOption.Championship)
        {
            if (GameSystem.Instance.SDKOverride == GameSystem.SDKType.Merge &&
                InputRemapper.Instance && !InputRemapper.Instance.ControllerFound())
            {
                SetOptionText(2, "Press dual-inputs to join");
            }
            else
            {
                SetOptionText(2, "Press a button to join");
            }
            if (!m_waitForControllerRest && AnyButtonPressed())
            {
                PlayAudio(FEMAudioClip.OptionSelect);
                m_flashOptionIndex = 1;
                ResetOptionVisibility();
                SetupOption(FEMOption.TrophySelect);
                m_currentOption = FEMOption.TrophySelect;
                m_waitForControllerRest = true;
            }
        }
        else if (m_currentOption == FEMOption.TrophySelect)
        {
            if (!m_waitForControllerRest)
            {
                if (InputRemapper.Instance.GetButtonDown("Button B"))
                {
                    PlayAudio(FEMAudioClip.MenuBack);
                    m_flashOptionIndex = 1;
                    ResetOptionVisibility();
                    m_currentOption = FEMOption.Championship;
                    SetupOption(FEMOption.Championship);
                }
                else if (InputRemapper.Instance.GetAxis("DPad Vertical") < 0f) // Move down
                {
                    if (m_flashOptionIndex < m_menuTextOptions.Count - 1 && m_menuTextOptions[m_flashOptionIndex + 1].GetComponent<TextMesh>().text != string.Empty)
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        m_waitForControllerRest = true;
                        m_flashOptionIndex++;
                        ResetOptionVisibility();

                        if (m_flashOptionIndex > (m_menuTextOptions.Count - 1))
                        {
                            m_flashOptionIndex = m_menuTextOptions.Count - 1;
                        }
                    }
                }
                else if (InputRemapper.Instance.GetAxis("DPad Vertical") > 0f) // Move up
                {
                    // Row 0 here is a cup rather than a title, so it can be selected.
                    if (m_flashOptionIndex > 0)  // Cannot up from top item
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        m_waitForControllerRest = true;
                        m_flashOptionIndex--;
                        ResetOptionVisibility();
                    }
                }
                else if (!m_gameIsLoading && GameEntry.Instance && AnyButtonPressed())
                {
                    GameSystem.Instance.UsingDibberDabbers = InputRemapper.Instance.UsingDoubleDibberDabbers();
                    // Rows 0 to 3 map to trophy grouping values 1 to 4. The championship returns a
                    // scene name, which is turned into the track's display name for LoadLevel.
                    string levelName = GameSystem.Instance.GetChampionshipMode().StartChampionshipMode((ChampionshipMode.TrophyGroupingType)(m_flashOptionIndex+1));
                    LoadLevel(GameSystem.Instance.GetTrackListing().GetTrackBySceneName(levelName).Name);
                    PlayAudio(FEMAudioClip.LetsRaceClip);
                }
            }
        }
        else if (m_currentOption == FEMOption.Customise)
        {
            // FTUE players get the controller-mapping dialog on entering Customise until they have
            // finished it once.
            if (m_ftueConfigureInput && ProfileManager.Instance.FTUE == 1 && !m_configureInputEnabled)
            {
                m_configureInputEnabled = true;
                configureIndex = 0;
            }
            if (!m_waitForControllerRest && !m_keyboardEnabled && !m_configureInputEnabled)
            {
                if (m_flashOptionIndex > 0 && InputRemapper.Instance.GetAxis("DPad Vertical") > 0f) // Move up
                {
                    PlayAudio(FEMAudioClip.OptionHighlight);
                    m_flashOptionIndex--;
                    ResetOptionVisibility();
                    m_waitForControllerRest = true;
                    // Row 4 is blank when a Merge controller is connected, so moving past it skips
                    // it in both directions.
                    if (m_flashOptionIndex == 4 && GameSystem.Instance.MergeControllerConnected)
                    {
                        m_flashOptionIndex--;
                    }
                }
                else if (m_flashOptionIndex < (m_menuTextOptions.Count - 1) && InputRemapper.Instance.GetAxis("DPad Vertical") < 0f)    // Move down
                {
                    PlayAudio(FEMAudioClip.OptionHighlight);
                    m_flashOptionIndex++;
                    ResetOptionVisibility();
                    m_waitForControllerRest = true;
                    if (m_flashOptionIndex == 4 && GameSystem.Instance.MergeControllerConnected)
                    {
                        m_flashOptionIndex++;
                    }
                }
                else if (InputRemapper.Instance.GetButtonDown("Button A") && m_flashOptionIndex == 0)
                {
                    // A on the name row opens the keyboard. This is checked before the move-right
                    // branch, which also reacts to A.
                    PlayAudio(FEMAudioClip.OptionHighlight);
                    m_keyboardEnabled = true;
                }
                else if (InputRemapper.Instance.GetButtonUp("Button A") && m_flashOptionIndex == 4)
                {
                    // The mapping dialog opens when A is released. The press frame falls into the
                    // move-right branch, which at row 4 only sets the input lock, and that lock is
                    // cleared on the next idle frame.
                    m_configureInputEnabled = true;
                    configureIndex = 0;
                }
                else if ((InputRemapper.Instance.GetAxis("DPad Horizontal") < -0.1f) ||
                         InputRemapper.Instance.GetButtonDown("Button B")) // Move Left
                {
                    m_waitForControllerRest = true;
                    // Rows 5 to 8 are colour choices. The colour option index is row minus 3 (2 to
                    // 5), and the swatch index is row minus 5 (0 to 3).
                    if (m_flashOptionIndex > 4)
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        Color colour = ProfileManager.Instance.DecrementColourOptions(m_flashOptionIndex - 3);
                        CustomiseMenuQuads[m_flashOptionIndex - 5].renderer.material.color = colour;
                        m_customisationChange = true;
                    }
                    else if (m_flashOptionIndex == 3)
                    {
                        ProfileManager.PlayerData data = ProfileManager.Instance.GetPlayerData(0);
                        int index = data.m_hornIndex;
                        // Steps back through the horns, wrapping from 0 to the last entry and
                        // skipping horns not available to the player, then stores, shows and plays
                        // the new horn.
                        do 
                        {
                            index--;
                            if (index < 0)
                            {
                                index = GameSystem.Instance.GetHornCustomisation().HornDataDescription.Length - 1;
                            }
                        } while(!GameSystem.Instance.GetHornCustomisation().HornDataDescription[index].AvailableToPlayer);
                        data.m_hornIndex = index;
                        ProfileManager.Instance.SetPlayerData(0, ref data);
                        SetOptionText(3, GameSystem.Instance.GetHornCustomisation().HornDataDescription[index].HornName);
                        PlayHornAudio(GameSystem.Instance.GetHornCustomisation().HornDataDescription[index].HornSFX);
                        m_customisationChange = true;
                    }
                    else if (m_flashOptionIndex == 2)
                    {
                        m_waitForControllerRest = true;
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        // Laps run from 1 to 5, and going below 1 wraps to 5.
                        ProfileManager.Instance.NumLaps--;
                        if (ProfileManager.Instance.NumLaps < 1)
                        {
                            ProfileManager.Instance.NumLaps = 5;
                        }
                        SetOptionText(2, ProfileManager.Instance.NumLaps.ToString());
                        m_customisationChange = true;
                    }
                    else if (m_flashOptionIndex == 1)
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        // Speed steps down, and going below the first value wraps to Fast.
                        ProfileManager.Instance.Speed--;
                        if (ProfileManager.Instance.Speed < 0)
                        {
                            ProfileManager.Instance.Speed = ProfileManager.PlayerSpeed.Fast;
                        }
                        if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Slow)
                        {
                            SetOptionText(1, "SLOW");
                        }
                        else if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Medium)
                        {
                            SetOptionText(1, "MEDIUM");
                        }
                        else
                        {
                            SetOptionText(1, "FAST");
                        }

                        m_customisationChange = true;
                    }
                }
                else if ((InputRemapper.Instance.GetAxis("DPad Horizontal") > 0.1f) ||
                         InputRemapper.Instance.GetButtonDown("Button A")) // Move Right
                {
                    m_waitForControllerRest = true;
                    if (m_flashOptionIndex > 4)
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        Color colour = ProfileManager.Instance.IncrementColourOption(m_flashOptionIndex - 3);
                        CustomiseMenuQuads[m_flashOptionIndex - 5].renderer.material.color = colour;
                        m_customisationChange = true;
                    }
                    else if (m_flashOptionIndex == 3)
                    {
                        ProfileManager.PlayerData data = ProfileManager.Instance.GetPlayerData(0);
                        int index = data.m_hornIndex;
                        do
                        {
                            // The forward horn step wraps by modulo over the horn list and skips
                            // unavailable horns.
                            index = (index + 1) % GameSystem.Instance.GetHornCustomisation().HornDataDescription.Length;
                        } while(!GameSystem.Instance.GetHornCustomisation().HornDataDescription[index].AvailableToPlayer);
                        data.m_hornIndex = index;
                        ProfileManager.Instance.SetPlayerData(0, ref data);
                        SetOptionText(3, GameSystem.Instance.GetHornCustomisation().HornDataDescription[index].HornName);
                        PlayHornAudio(GameSystem.Instance.GetHornCustomisation().HornDataDescription[index].HornSFX);
                        m_customisationChange = true;
                    }
                    else if (m_flashOptionIndex == 2)
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        // Laps forward with wrap: 5 + 1 = 6, 6 % 6 = 0, clamped to 1; 3 simply
                        // becomes 4.
                        ProfileManager.Instance.NumLaps = Mathf.Clamp(((ProfileManager.Instance.NumLaps + 1) % 6), 1, 5);
                        SetOptionText(2, ProfileManager.Instance.NumLaps.ToString());
                        m_customisationChange = true;
                    }
                    else if (m_flashOptionIndex == 1)
                    {
                        PlayAudio(FEMAudioClip.OptionHighlight);
                        // Speed cycles through three values by modulo 3.
                        ProfileManager.Instance.Speed = (ProfileManager.PlayerSpeed)(((int)ProfileManager.Instance.Speed + 1) % 3);
                        if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Slow)
                        {
                            SetOptionText(1, "SLOW");
                        }
                        else if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Medium)
                        {
                            SetOptionText(1, "MEDIUM");
                        }
                        else
                        {
                            SetOptionText(1, "FAST");
                        }

                        m_customisationChange = true;
                    }
                }
            }
        }
        else if (m_currentOption == FEMOption.Radio)
        {
            if (!m_waitForControllerRest)
            {
                // Music is row 0 and SFX is row 2, so vertical moves step by 2.
                if (m_flashOptionIndex > 0 && InputRemapper.Instance.GetAxis("DPad Vertical") > 0f) // Move up
                {
                    PlayAudio(FEMAudioClip.OptionHighlight);
                    m_flashOptionIndex -= 2;
                    ResetOptionVisibility();
                    m_waitForControllerRest = true;
                }
                else if (m_flashOptionIndex < 2 && InputRemapper.Instance.GetAxis("DPad Vertical") < 0f)    // Move down
                {
                    PlayAudio(FEMAudioClip.OptionHighlight);
                    m_flashOptionIndex += 2;
                    ResetOptionVisibility();
                    m_waitForControllerRest = true;
                }
                else if (InputRemapper.Instance.GetAxis("DPad Horizontal") < 0f) // Move Left
                {
                    PlayAudio(FEMAudioClip.OptionHighlight);
                    m_waitForControllerRest = true;
                    // Volumes move in steps of 0.1 and are clamped to the range 0 to 1.
                    if (m_flashOptionIndex == 0)
                    {
                        ProfileManager.Instance.MusicVolume -= 0.1f;
                        ProfileManager.Instance.MusicVolume = Mathf.Clamp(ProfileManager.Instance.MusicVolume, 0.0f, 1.0f);
                        m_volumeChange = true;
                    }
                    else
                    {
                        ProfileManager.Instance.SFXVolume -= 0.1f;
                        ProfileManager.Instance.SFXVolume = Mathf.Clamp(ProfileManager.Instance.SFXVolume, 0.0f, 1.0f);
                        m_volumeChange = true;
                    }
                }
                else if (InputRemapper.Instance.GetAxis("DPad Horizontal") > 0f) // Move Right
                {
                    PlayAudio(FEMAudioClip.OptionHighlight);
                    m_waitForControllerRest = true;
                    if (m_flashOptionIndex == 0)
                    {
                        ProfileManager.Instance.MusicVolume += 0.1f;
                        ProfileManager.Instance.MusicVolume = Mathf.Clamp(ProfileManager.Instance.MusicVolume, 0.0f, 1.0f);
                        m_volumeChange = true;
                    }
                    else
                    {
                        ProfileManager.Instance.SFXVolume += 0.1f;
                        ProfileManager.Instance.SFXVolume = Mathf.Clamp(ProfileManager.Instance.SFXVolume, 0.0f, 1.0f);
                        m_volumeChange = true;
                    }
                }
            }

            // The slider knobs are placed every frame from the stored volumes with x =
            // SliderExtents × 2 × volume − SliderExtents. So 0 sits at −SliderExtents, 0.5 at the
            // centre and 1 at +SliderExtents.
            MenuPlane menu = GetCurrentMenu(m_currentOption);
            Vector3 localPos = menu.SliderObject[0].GetComponent<FEMSlider>().SliderLevel.transform.localPosition;
            menu.SliderObject[0].GetComponent<FEMSlider>().SliderLevel.transform.localPosition = new Vector3(menu.SliderExtents * 2.0f * ProfileManager.Instance.MusicVolume - menu.SliderExtents, localPos.y, localPos.z);

            localPos = menu.SliderObject[1].GetComponent<FEMSlider>().SliderLevel.transform.localPosition;
            menu.SliderObject[1].GetComponent<FEMSlider>().SliderLevel.transform.localPosition = new Vector3(menu.SliderExtents * 2.0f * ProfileManager.Instance.SFXVolume - menu.SliderExtents, localPos.y, localPos.z);
        }

        if (m_waitForSafeInput != string.Empty)
        {
            m_waitForSafeInput = string.Empty;
        }

        // While the keyboard or the mapping dialog is open, the mapping step and the layout swap
        // run here.
        if (m_keyboardEnabled || m_configureInputEnabled)
        {
            // Each captured input is mapped to the prompt on screen. After nine prompts the
            // mapping is applied and the dialog closes, which also ends the FTUE auto-open.
            if (m_configureInputEnabled && m_waitForSafeInput == string.Empty)
            {
                ConfigureInput.text = InputRemapper.Instance.ConfigureControllerText[configureIndex];
                string validInputPressed = string.Empty;
                bool isAxis = false;
                if (InputRemapper.Instance.WaitForAnyInput(ref validInputPressed, ref isAxis))
                {
                    PlayAudio(FEMAudioClip.OptionSelect);
                    InputRemapper.Instance.SetMappedInputSetup(ConfigureInput.text, validInputPressed, isAxis);
                    configureIndex++;
                    m_waitForSafeInput = validInputPressed;
                    if (configureIndex == 9)
                    {
                        m_ftueConfigureInput = false;
                        InputRemapper.Instance.SetMappedGameInput();
                        RemoveConfigureInput();
                    }
                }
            }

            // An active SpeedTitle marks the normal Customise layout, so this swap runs once.
            // Every row but 0 is hidden along with swatches, arrows and extra text, and setting
            // the row to -1 stops the blink.
            if (SpeedTitle.activeSelf)
            {
                for (int i = 1; i < CustomiseMenuOptions.Length; i++)
                {
                    CustomiseMenuOptions[i].SetActive(false);
                }
                if (m_configureInputEnabled)
                {
                    NameText.gameObject.SetActive(false);
                    NameTitle.gameObject.SetActive(false);

                    ConfigureTitle.gameObject.SetActive(true);
                    ConfigureInput.gameObject.SetActive(true);
                }
                SpeedTitle.SetActive(false);
                foreach (GameObject obj in CustomiseMenuQuads)
                {
                    if (obj)
                    {
                        obj.SetActive(false);
                    }
                }
                for (int i = 0; i < CustomiseMenuPlane.Arrows.Length; i++)
                {
                    CustomiseMenuPlane.Arrows[i].SetActive(false);
                }
                for (int i = 0; i < CustomiseMenuPlane.ExtraText.Length; i++)
                {
                    CustomiseMenuPlane.ExtraText[i].gameObject.SetActive(false);
                }

                m_flashOptionIndex = -1;
                ResetOptionVisibility();
                if (m_keyboardEnabled)
                {
                    KeyBoardObj.EnableKeyboard(ref KeyBoardText, true);
                    LockedQuadCustom.SetActive(false);

                    m_customisationChange = true;
                }
            }

            // B closes the keyboard, and RemoveActiveKeyboard keeps any typed name.
            if (m_keyboardEnabled && InputRemapper.Instance.GetButtonDown("Button B"))
            {
                PlayAudio(FEMAudioClip.MenuBack);
                RemoveActiveKeyboard();
            }
        }
        else if (!SpeedTitle.activeSelf)
        {
            // Neither dialog is open but the dialog layout still shows: restore the normal
            // Customise rows, title, swatches, arrows and extra text, and close the keyboard.
            for (int i = 1; i < CustomiseMenuOptions.Length; i++)
            {
                CustomiseMenuOptions[i].SetActive(true);
            }
            SpeedTitle.SetActive(true);
            NameText.gameObject.SetActive(true);
            NameTitle.gameObject.SetActive(true);

            if (ConfigureTitle.gameObject.activeSelf)
            {
                ConfigureTitle.gameObject.SetActive(false);
                ConfigureInput.gameObject.SetActive(false);
            }

            foreach (GameObject obj in CustomiseMenuQuads)
            {
                if (obj)
                {
                    obj.SetActive(true);
                }
            }
            for (int i = 0; i < CustomiseMenuPlane.Arrows.Length; i++)
            {
                CustomiseMenuPlane.Arrows[i].SetActive(true);
            }
            for (int i = 0; i < CustomiseMenuPlane.ExtraText.Length; i++)
            {
                CustomiseMenuPlane.ExtraText[i].gameObject.SetActive(true);
            }
            KeyBoardObj.EnableKeyboard(ref KeyBoardText, false);
        }

        // Blinks the highlighted row by toggling its renderer every FlashTimeSpeed seconds.
        if (m_flashOptionIndex >= 0 && m_menuTextOptions.Count > 0)
        {
            m_flashTime += Time.deltaTime;
            if (m_flashTime > FlashTimeSpeed)
            {
                m_flashTime = 0f;
                m_menuTextOptions[m_flashOptionIndex].renderer.enabled = !m_menuTextOptions[m_flashOptionIndex].renderer.enabled;
            }
        }
    }

    /// <summary>
    /// True on the press frame of any of six action buttons, but never while the input lock is held
    /// or a level is loading.
    /// </summary>
    private bool AnyButtonPressed()
    {
        if (!m_waitForControllerRest && !m_gameIsLoading && (InputRemapper.Instance.GetButtonDown("Acceleration") ||
             InputRemapper.Instance.GetButtonDown("Weapon") ||
             InputRemapper.Instance.GetButtonDown("Horn") ||
             InputRemapper.Instance.GetButtonDown("Button A") ||
             InputRemapper.Instance.GetButtonDown("Button X") ||
             InputRemapper.Instance.GetButtonDown("Button Y")) )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// TV, Online, EnvSelect and TrackSelect have no plane of their own and share MenuTrophy with
    /// Race.
    /// </summary>
    private MenuPlane GetCurrentMenu(FEMOption option)
    {
        switch (option)
        {
            case FEMOption.Race:
            {
                return MenuTrophy;
            }
            case FEMOption.Customise:
            {
                return CustomiseMenuPlane;
            }
            case FEMOption.Radio:
            {
                return MenuRadio;
            }
            case FEMOption.Championship:
            case FEMOption.TrophySelect:
            {
                return MenuChampionship;
            }
            default:
            {
                return MenuTrophy;
            }
        }
    }

    /// <summary>
    /// Replaces m_trackItems with the tracks of the selected environment.
    /// </summary>
    private void SelectTracks()
    {
        m_trackItems.Clear();
        GameSystem.Instance.GetTrackListing().GetTracksByEnv(ref m_trackItems, m_selectedEnv);
    }

    /// <summary>
    /// Shrinks each of the four menu planes that is active and not already shrinking.
    /// </summary>
    private void TurnOffAllMenus()
    {
        if (MenuTrophy.gameObject.activeSelf && MenuTrophy.GetState() != MenuPlane.TransitionState.Shrink)
        {
            MenuTrophy.ShrinkDown();
        }
        if (MenuRadio.gameObject.activeSelf && MenuRadio.GetState() != MenuPlane.TransitionState.Shrink)
        {
            MenuRadio.ShrinkDown();
        }
        if (MenuChampionship.gameObject.activeSelf && MenuChampionship.GetState() != MenuPlane.TransitionState.Shrink)
        {
            MenuChampionship.ShrinkDown();
        }
        if (CustomiseMenuPlane.gameObject.activeSelf && CustomiseMenuPlane.GetState() != MenuPlane.TransitionState.Shrink)
        {
            CustomiseMenuPlane.ShrinkDown();
        }
    }

    /// <summary>
    /// Starts loading a track by display name. It locks input, stops TV audio, reports analytics,
    /// removes the frontend karts, saves the profile and hands the track to game entry. Online
    /// loads pass playAudio false.
    /// </summary>
    private void LoadLevel(string levelName, bool playAudio = true)
    {
        m_waitForControllerRest = true;
        TVAudioSource.Stop();

        if (playAudio)
        {
            PlayAudio(FEMAudioClip.LetsRaceClip);
        }

        int trackIndex = 0;
        TrackList.TrackData newTrackToLoad = GameSystem.Instance.GetTrackListing().GetTrackByString(levelName, ref trackIndex);

        int useMerge = GameSystem.Instance.SDKOverride == GameSystem.SDKType.Merge ? 1 : 0;
        int inChampionship = GameSystem.Instance.GetChampionshipMode().ModeInProgress() ? 1 : 0;
        int trophyIndex = (int)GameSystem.Instance.GetChampionshipMode().GetTrophyType();

        // Analytics event with four integer fields: whether the Merge SDK is in use, the track
        // index from the lookup, whether a championship is running, and the trophy type.
        UnityAnalytics.CustomEvent(
            "extraData",
            new Dictionary<string, object>
            {
                {"usingMerge", useMerge },
                {"trackIndex", trackIndex },
                {"inChampionship", inChampionship },
                {"championCup", trophyIndex }
            }
        );

        RemoveFEMPlayers();

        ProfileManager.Instance.SaveProfileData();
        GameEntry.Instance.SetTrackToLoad(newTrackToLoad);
        GameEntry.Instance.LoadGame();
        m_gameIsLoading = true;
    }

    /// <summary>
    /// Without a network login the slot array was never created. In the lobby the camera can be
    /// parented to a kart's camera locator, so it is detached before the karts are destroyed.
    /// </summary>
    private void RemoveFEMPlayers()
    {
        if (!NetworkLogin.Instance)
        {
            return;
        }
        CameraManager.Instance.GetCurrentCamera().transform.parent = null;

        for (int i = 0; i < m_playerObject.Length; i++)
        {
            if (m_playerObject[i])
            {
                GameObject.Destroy(m_playerObject[i].gameObject);
                m_playerObject[i] = null;
            }
        }
    }

    /// <summary>
    /// Saves only when the option being left has pending edits, then clears both flags.
    /// </summary>
    private void CheckForSave()
    {
        if ((m_currentOption == FEMOption.Customise && m_customisationChange) || (m_currentOption == FEMOption.Radio && m_volumeChange))
        {
            ProfileManager.Instance.SaveProfileData();
            m_customisationChange = false;
            m_volumeChange = false;
        }
    }

    /// <summary>
    /// Stores the typed name as player 0's name unless it is empty, and puts the highlight back on
    /// the name row.
    /// </summary>
    private void RemoveActiveKeyboard()
    {
        if (m_keyboardEnabled)
        {
            if (KeyBoardText.text.Length > 0)
            {
                ProfileManager.Instance.SetPlayerName(0, KeyBoardText.text);
            }
            m_keyboardEnabled = false;
            m_flashOptionIndex = 0;
        }
    }

    /// <summary>
    /// Closes the mapping dialog and restarts its prompts from the first one.
    /// </summary>
    private void RemoveConfigureInput()
    {
        m_configureInputEnabled = false;
        m_flashOptionIndex = 0;
        configureIndex = 0;
    }

    /// <summary>
    /// Refreshes the row arrows, the scroll bar and the colliders. It then casts a ray from the
    /// camera on the FrontendScenery layer to choose the focused option.
    /// </summary>
    private void UpdateOptions()
    {
        if (!CameraManager.Instance)
        {
            return;
        }

        // Customise rows never get arrows, and the avoid index keeps them off a single prompt row.
        if (m_currentOption != FEMOption.None && m_currentOption != FEMOption.Customise && m_flashOptionIndex >= 0)
        {
            if (m_flashOptionIndex != m_avoidArrowIndex)
            {
                for (int i = 0; i < m_menuTextOptions.Count; i++)
                {
                    TextMesh textMesh = m_menuTextOptions[i].GetComponent<TextMesh>();
                    if (i == m_flashOptionIndex)
                    {
                        textMesh.text = AddMenuOptionHighlight(textMesh.text);
                    }
                    else
                    {
                        textMesh.text = RemoveMenuOptionHighlight(textMesh.text);
                    }
                }
            }
        }

        UpdateScrollBar();
        UpdateColliders();

        // While in the lobby the focus stays on OnlineWait wherever the view points.
        if (m_currentOption == FEMOption.OnlineWait)
        {
            return;
        }

        RaycastHit hit;
        Vector3 fwd = transform.TransformDirection(CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.forward);
        var ray = new Ray(CameraManager.Instance.GetCurrentCamera().transform.position, fwd);
        // A target counts when its normal or _Hold collider is enabled and hit. Looking at Race or
        // Championship from EnvSelect, TrackSelect or TrophySelect keeps that sub-menu instead of
        // resetting it.
        if (Physics.Raycast(ray, out hit, 1000, LayerMask.GetMask("FrontendScenery")))
        {
            if (CustomiseObject_Hold.enabled && hit.collider == CustomiseObject_Hold || CustomiseObject.enabled && hit.collider == CustomiseObject)
            {
                UpdateLookAtObject(hit.collider, FEMOption.Customise);
                return;
            }
            else if (RaceObject_Hold.enabled && hit.collider == RaceObject_Hold || RaceObject.enabled && hit.collider == RaceObject)
            {
                if (m_currentOption != FEMOption.TrackSelect && m_currentOption != FEMOption.EnvSelect)
                {
                    UpdateLookAtObject(hit.collider, FEMOption.Race);
                }
                return;
            }
            else if (ReplayObject_Hold.enabled && hit.collider == ReplayObject_Hold || ReplayObject.enabled && hit.collider == ReplayObject)
            {
                UpdateLookAtObject(hit.collider, FEMOption.TV);
                return;
            }
            else if (RadioObject_Hold.enabled && hit.collider == RadioObject_Hold || RadioObject.enabled && hit.collider == RadioObject)
            {
                UpdateLookAtObject(hit.collider, FEMOption.Radio);
                return;
            }
            else if (OnlineObject_Hold &&OnlineObject_Hold.enabled && hit.collider == OnlineObject_Hold || OnlineObject && OnlineObject.enabled && hit.collider == OnlineObject)
            {
                UpdateLookAtObject(hit.collider, FEMOption.Online);
                return;
            }
            else if (ChampionshipObject_Hold.enabled && hit.collider == ChampionshipObject_Hold || ChampionshipObject.enabled && hit.collider == ChampionshipObject)
            {
                if (m_currentOption != FEMOption.TrophySelect)
                {
                    UpdateLookAtObject(hit.collider, FEMOption.Championship);
                }
                return;
            }
        }
        else
        {
            // Looking at nothing saves pending edits; a hit on some other collider falls through
            // without saving.
            CheckForSave();
        }

        // No target is focused: restart the look timer, drop the option and close the menus.
        m_lookTime = Time.time;
        m_currentOption = FEMOption.None;

        TurnOffAllMenus();
        LockedQuadCustom.SetActive(false);
        LockedQuadOnline.SetActive(false);
    }

    /// <summary>
    /// Wraps text as '&gt; text &lt;' unless it already contains '&gt;', so calling it twice adds
    /// nothing. Example: 'Pro Cup' becomes '&gt; Pro Cup &lt;'.
    /// </summary>
    private string AddMenuOptionHighlight(string text)
    {
        if (!text.Contains(">"))
        {
            text = "> " + text + " <";
        }
        return text;
    }

    /// <summary>
    /// Strips two characters from each end of any text containing '&gt;', which reverses
    /// AddMenuOptionHighlight.
    /// </summary>
    private string RemoveMenuOptionHighlight(string text)
    {
        if (text.Contains(">"))
        {
            text = text.Remove(0, 2);
            text = text.Remove(text.Length - 2, 2);
        }
        return text;
    }

    private void UpdateScrollBar()
    {
        MenuPlane menu = GetCurrentMenu(m_currentOption);

        if (m_currentOption == FEMOption.TrackSelect)
        {
            if (!menu.ScrollBar.activeSelf)
            {
                menu.ScrollBar.SetActive(true);
            }

            // Track slots below the first scroll position form the travel range; the knob is
            // spread evenly across it. Example: 8 tracks with m_minScrollItem 0 gives 7 steps, and
            // with MaxScrollLimit 1 each step moves 2/7. A single-track environment has no steps,
            // and its knob stays at the top.
            int numTracks = GameSystem.Instance.GetTrackListing().GetNumTracksByEnv(m_selectedEnv) - m_minScrollItem - 1;
            float increment = numTracks > 0 ? (menu.MaxScrollLimit * 2) / numTracks : 0.0f;
            // Row 1 at the first window gives −MaxScrollLimit, which is shown at the top once
            // negated. Continuing the example above, m_scrollBarItem 4 with row 3 gives 6 × 2/7 −
            // 1 ≈ 0.71, so the knob's y is about −0.71.
            float currentPos = (increment * (m_scrollBarItem + m_flashOptionIndex - 1)) - menu.MaxScrollLimit;

            Vector3 localPos = menu.ScrollBar.transform.GetChild(0).transform.localPosition;
            localPos.y = -currentPos;
            menu.ScrollBar.transform.GetChild(0).transform.localPosition = localPos;
        }
        else
        {
            if (menu.ScrollBar && menu.ScrollBar.activeSelf)
            {
                menu.ScrollBar.SetActive(false);
            }
        }
    }

    /// <summary>
    /// One object of each pair is active. The _Hold object shows for the focused option, Race's
    /// also during EnvSelect and TrackSelect, and the normal object shows otherwise. Championship's
    /// _Hold object is active for Championship itself, not for TrophySelect.
    /// </summary>
    private void UpdateColliders()
    {
        CustomiseObject.gameObject.SetActive(m_currentOption != FEMOption.Customise);
        CustomiseObject_Hold.gameObject.SetActive(m_currentOption == FEMOption.Customise);

        RaceObject.gameObject.SetActive(m_currentOption != FEMOption.Race && m_currentOption != FEMOption.EnvSelect && m_currentOption != FEMOption.TrackSelect);
        RaceObject_Hold.gameObject.SetActive(m_currentOption == FEMOption.Race || m_currentOption == FEMOption.EnvSelect || m_currentOption == FEMOption.TrackSelect);

        ReplayObject.gameObject.SetActive(m_currentOption != FEMOption.TV);
        ReplayObject_Hold.gameObject.SetActive(m_currentOption == FEMOption.TV);

        RadioObject.gameObject.SetActive(m_currentOption != FEMOption.Radio);
        RadioObject_Hold.gameObject.SetActive(m_currentOption == FEMOption.Radio);

        ChampionshipObject.gameObject.SetActive(m_currentOption != FEMOption.Championship);
        ChampionshipObject_Hold.gameObject.SetActive(m_currentOption == FEMOption.Championship);
    }

    /// <summary>
    /// Called every frame the ray hits an option. On the first frame of a new option it saves
    /// pending edits, closes the dialogs, shrinks the old menu and restarts the look timer. After
    /// TimeForMenu seconds on the same option, with the menu not showing, it grows the menu at the
    /// option's locator, loads its rows and sets them up.
    /// </summary>
    private void UpdateLookAtObject(Collider collider, FEMOption option)
    {
        // On the switch frame m_currentOption is still the previous option, so this is the old
        // menu that gets shrunk.
        MenuPlane menu = GetCurrentMenu(m_currentOption);
        if (m_currentOption != option)
        {
            CheckForSave();
            RemoveActiveKeyboard();
            RemoveConfigureInput();
            m_lookTime = Time.time;
            menu.ShrinkDown();
            m_currentOption = option;
            LockedQuadCustom.SetActive(false);
            LockedQuadOnline.SetActive(false);
        }
        else if (!menu.gameObject.activeInHierarchy)
        {
            if (Time.time - m_lookTime >= TimeForMenu)
            {
                RemoveActiveKeyboard();
                RemoveConfigureInput();
                m_flashOptionIndex = -1;
                // Lists reopen at the first scroll position with no row highlighted until
                // SetupOption picks one.
                m_currentScrollItem = m_minScrollItem;
                m_scrollBarItem = 0;
                ResetOptionVisibility();
                m_menuTextOptions.Clear();
                if (option == FEMOption.Customise)
                {
                    CustomiseMenuPlane.GrowUp();
                    CustomiseMenuPlane.transform.position = OptionLocators[(int)option].transform.position;
                    CustomiseMenuPlane.transform.rotation = OptionLocators[(int)option].transform.rotation;
                    for (int i = 0; i < CustomiseMenuOptions.Length; i++)
                    {
                        m_menuTextOptions.Add(CustomiseMenuOptions[i].GetComponent<TextMesh>());
                    }
                }
                else
                {
                    menu.GrowUp();
                    menu.transform.position = OptionLocators[(int)option].transform.position;
                    menu.transform.rotation = OptionLocators[(int)option].transform.rotation;
                    for (int i = 0; i < menu.MenuText.Length; i++)
                    {
                        m_menuTextOptions.Add(menu.MenuText[i]);
                    }
                }

                // Only Radio shows its two sliders; other menus hide theirs when they have any.
                if (option == FEMOption.Radio)
                {
                    if (menu.SliderObject.Length > 0)
                    {
                        menu.SliderObject[0].gameObject.SetActive(true);
                        menu.SliderObject[1].gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (menu.SliderObject.Length > 0)
                    {
                        menu.SliderObject[0].gameObject.SetActive(false);
                        menu.SliderObject[1].gameObject.SetActive(false);
                    }
                }

                SetupOption(option);
                // Every option but TV plays the pop-up cue.
                if (option != FEMOption.None && option != FEMOption.TV)
                {
                    PlayAudio(FEMAudioClip.MenuPopUp);
                }
            }
        }
    }

    /// <summary>
    /// Fills the four Customise swatches from player 0's racer and kart colours.
    /// </summary>
    public void UpdateCustomisationData()
    {
        Material material = CustomiseMenuQuads[0].renderer.material;
        ProfileManager.PlayerData data = ProfileManager.Instance.GetPlayerData(0);
        material.color = data.m_playerColours.RacerPrimary;

        material = CustomiseMenuQuads[1].renderer.material;
        data = ProfileManager.Instance.GetPlayerData(0);
        material.color = data.m_playerColours.RacerSecondary;

        material = CustomiseMenuQuads[2].renderer.material;
        data = ProfileManager.Instance.GetPlayerData(0);
        material.color = data.m_playerColours.KartPrimary;

        material = CustomiseMenuQuads[3].renderer.material;
        data = ProfileManager.Instance.GetPlayerData(0);
        material.color = data.m_playerColours.KartSecondary;
    }

    /// <summary>
    /// Clears the input lock, restores row visibility and blanks every row, then writes the
    /// option's rows and picks the highlighted row. Every row index written must lie within the
    /// open menu's rows.
    /// </summary>
    private void SetupOption(FEMOption option)
    {
        m_waitForControllerRest = false;
        ResetOptionVisibility();
        for (int i = 0; i < m_menuTextOptions.Count; i++)
        {
            SetOptionText(i, string.Empty);
        }
        switch (option)
        {
            default:
                break;

            case FEMOption.Online:
                {
                    // Without a master-server connection the Online menu shows a status line, and
                    // no highlight row is set here.
                    if (!m_allowedToJoinNetworkGame)
                    {
                        SetOptionText(1, "Online Multiplayer");
                        SetOptionText(2, "< Not connected >");
                    }
                    else
                    {
                        SetOptionText(1, "Online Multiplayer");
                        SetOptionText(2, "Press a button to join");
                        m_flashOptionIndex = 2;
                        m_avoidArrowIndex = 2;
                    }
                }
                break;

            case FEMOption.OnlineWait:
                {
                    m_flashOptionIndex = 0;
                    m_avoidArrowIndex = 0;
                }
                break;

            case FEMOption.Customise:
                {
                    SetOptionText(0, ProfileManager.Instance.GetPlayerData(0).m_profileName);

                    if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Slow)
                    {
                        SetOptionText(1, "SLOW");
                    }
                    else if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Medium)
                    {
                        SetOptionText(1, "MEDIUM");
                    }
                    else
                    {
                        SetOptionText(1, "FAST");
                    }
                    SetOptionText(2, ProfileManager.Instance.NumLaps.ToString());

                    SetOptionText(3, GameSystem.Instance.GetHornCustomisation().HornDataDescription[ProfileManager.Instance.GetPlayerData(0).m_hornIndex].HornName);
                    // Row 4 stays blank when a Merge controller is connected, and the Customise
                    // handler skips over it.
                    if (GameSystem.Instance.MergeControllerConnected)
                    {
                        SetOptionText(4, string.Empty);
                    }
                    else
                    {
                        SetOptionText(4, "Configure Controller");
                    }

                    SetOptionText(5, "Racer 1");
                    SetOptionText(6, "Racer 2");
                    SetOptionText(7, "Kart 1");
                    SetOptionText(8, "Kart 2");

                    m_flashOptionIndex = 0;
                    m_avoidArrowIndex = 0;
                }
                break;

            case FEMOption.Radio:
                {
                    SetOptionText(0, "Music Volume");
                    SetOptionText(2, "SFX Volume");
                    m_flashOptionIndex = 0;
                }
                break;

            case FEMOption.Race:
                {
                    if (ProfileManager.Instance.FTUE == 1)
                    {
                        if (FTUE.Instance.State < FTUE.FTUEState.End_Practice)
                        {
                            SetOptionText(1, "Test Drive");
                        }
                        else
                        {
                            SetOptionText(1, "Race");
                        }
                    }
                    else
                    {
                        SetOptionText(1, "Quick Race");
                    }
                    m_flashOptionIndex = 2;
                    m_avoidArrowIndex = 2;
                }
                break;

            case FEMOption.Championship:
                {
                    SetOptionText(1, "Championship Mode");
                    m_flashOptionIndex = 2;
                    m_avoidArrowIndex = 2;
                }
                break;

            case FEMOption.TrophySelect:
                {
                    SetOptionText(0, "Rookie Cup");
                    SetOptionText(1, "Amateur Cup");
                    SetOptionText(2, "Pro Cup");
                    SetOptionText(3, "Random Cup");

                    m_flashOptionIndex = 0;
                }
                break;

            case FEMOption.TV:
                {
                    TurnOffAllMenus();
                }
                break;

            case FEMOption.EnvSelect:
                {
                    SetOptionText(0, "Choose environment");
                    for (int i = 0; i < m_envList.GetTotalEnvironments(); i++)
                    {
                        SetOptionText(i + 1, m_envList.GetEnvByIndex(i).EnvName);
                    }
                }
                break;

            case FEMOption.TrackSelect:
                {
                    SetOptionText(0, "Choose track");
					
                    // Rows 1 onward show tracks from m_currentScrollItem until the rows run out;
                    // row 0 is the title.
                    int trackCount = 1;
                    for (int i = m_currentScrollItem; i < m_trackItems.Count; i++)
                    {
                        TrackList.TrackData trackData = m_trackItems[i];
                        if (trackCount <= (m_menuTextOptions.Count - 1))
                        {
                            SetOptionText(trackCount++, trackData.Name);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Does nothing while no menu rows are loaded.
    /// </summary>
    private void SetOptionText(int index, string text)
    {
        if (m_menuTextOptions != null && m_menuTextOptions.Count > 0)
        {
            TextMesh textMesh = m_menuTextOptions[index].GetComponent<TextMesh>();
            textMesh.text = text;
        }
    }

    /// <summary>
    /// Makes every row visible again after blinking and clears the avoid index.
    /// </summary>
    private void ResetOptionVisibility()
    {
        m_avoidArrowIndex = -1;
        for (int i = 0; i < m_menuTextOptions.Count; i++)
        {
            m_menuTextOptions[i].renderer.enabled = true;
        }
    }

    private void UpdateTVChannels()
    {
    }

    /// <summary>
    /// Highlights the menu hint while any option other than TV is focused, and shows saving while
    /// the saving timer runs.
    /// </summary>
    private void UpdateMenuHint()
    {
        if (m_currentOption != FEMOption.None && m_currentOption != FEMOption.TV)
        {
            MenuHintObj.SetHighlight(true);
        }
        else
        {
            MenuHintObj.SetHighlight(false);
        }
        MenuHintObj.Saving(GameTime.Instance.CurrentTime() < m_savingTimer);
    }

    /// <summary>
    /// Badges grow only for karts within 80 units of the camera, since 6400 is the squared
    /// distance, and under 40 degrees off its forward direction. All other badges shrink.
    /// </summary>
    private void UpdateNameTags()
    {
        if (m_playerObject == null)
        {
            return;
        }
        for (int i = 0; i < m_playerObject.Length; i++)
        {
            if (!m_playerObject[i])
            {
                continue;
            }
            Vector3 difference = m_playerObject[i].transform.position - CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.position;
            Vector3 forward = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.forward;
            float distance = difference.sqrMagnitude;
            if (distance < 6400)
            {
                float angle = Vector3.Angle(forward, difference.normalized);
                if (angle < 40)
                {
                    m_playerObject[i].NameBadge.SetState(NameBadge.NameState.Grow);
                }
                else
                {
                    m_playerObject[i].NameBadge.SetState(NameBadge.NameState.Shrink);
                }
            }
            else
            {
                m_playerObject[i].NameBadge.SetState(NameBadge.NameState.Shrink);
            }
        }
    }
}
