/*
 * Acts as the game-wide hub. Awake claims the static Instance, seeds Random and removes a
 * duplicate, while Start sets up controllers, the track list and the string table language. Each
 * frame Update runs a delayed VR reset after a resume, handles view recentring, checks connected
 * controllers again and keeps AudioListener volume in step with the screen fade. It also hands out
 * the track list, championship, particles, seat chooser, horn data, string table and level music.
 */
using UnityEngine;
using Merge;

public class GameSystem : MonoBehaviour 
{
    #region Enums

    public enum SDKType
    {
        None = 0,
        Cardboard,
        Merge
    };

    #endregion Enums

    #region Variables

    public static GameSystem Instance;

    /// <summary>
    /// Seconds after a resume before ResetVRMode runs.
    /// </summary>
    const float k_ResumeTimer = 2.0f;

    public static bool WaitForWelcome = true;

    public float VersionNo = 0.1f;

    [SerializeField] private GameObject MergeSDKRoot;
    [SerializeField] public FTUE FTUERoot;
    [SerializeField] private ChampionshipMode ChampionshipObj;
    [SerializeField] private TrackList TrackListingObj;
    [SerializeField] private PuffParticles PuffParticleSystem;
    [SerializeField] private PositionChooser PosChooser;
    [SerializeField] private HornCustomisation HornCustomData;
    [SerializeField] private AudioClip[] LevelMusic;

    [SerializeField] public AudioClip RaceFanfareClip;
    [SerializeField] public AudioClip ChampionshipFanfareClip;

    [SerializeField] private StringTable StringTableObject;

    public bool UsingDibberDabbers = false;

    [HideInInspector]
    public string LastSelectedOnlineTrack = string.Empty;

    #endregion Variables

    #region Member Variables
    
    /// <summary>
    /// Time.time at which ResetVRMode is due; 0 means none is pending.
    /// </summary>
    float m_hasBeenResumed = 0;
    
    int m_levelMusicIndex = 0;

    bool m_firstTimeLevelMusic = true;

    #endregion Member Variables

    #region Properties

    [HideInInspector]
    public bool BombHeadMode { get; set; }

    public bool MergeControllerConnected { get; set; }

    public SDKType SDKOverride { get; set; }
    #endregion Properties

    #region Functions

    public TrackList GetTrackListing() { return TrackListingObj; }

    public ChampionshipMode GetChampionshipMode() { return ChampionshipObj; }

    public PuffParticles GetPuffParticles() { return PuffParticleSystem; }

    public PositionChooser GetPositionChooser() { return PosChooser; }

    public HornCustomisation GetHornCustomisation() { return HornCustomData; }

    public bool GamepadConnected()
    {
        if (SDKOverride == SDKType.Cardboard)
        {
            // The Cardboard override hides the Merge SDK objects.
            if (MergeSDKRoot && MergeSDKRoot.activeSelf)
                MergeSDKRoot.gameObject.SetActive(false);
        }

        MergeControllerConnected = false;
        // Flags are cleared first, so every call reports afresh.
        InputRemapper.Instance.SetControllerFound(false);

        string[] names = Input.GetJoystickNames();

        if (names.Length > 0)
        {
            for (int i = 0; i < names.Length; ++i)
            {
                // Unplugged joystick slots come back as empty names and are skipped; the first
                // named one becomes the current joypad.
                if (names[i].Length > 0)
                {
                    InputRemapper.Instance.SetControllerFound(true);
                    InputRemapper.Instance.SetCurrentJoypad(names[i]);
                    return true;
                }
            }
        }

        // The Merge override reports a controller even when none is listed; the headset
        // controller is read once MSDK reports it connected.
        if (SDKOverride == SDKType.Merge)
        {
            MergeControllerConnected = Singleton<MSDK>.Instance.IsControllerConnected();
            return true; // just always assume we have merge on the fe
        }

        return false;
    }

    public void ReducedPowerMode(bool enable)
	{
		if (enable)
		{

		}
		else
		{

		}
	}

    public void ResetVRMode()
    {

    }

    public void ResetLevelMusic()
    {
        m_firstTimeLevelMusic = true;
    }
	public void SetupLevelMusic(AudioSource audioSourceObj)
	{
		// LevelMusic must hold at least one clip. The first call starts at a random track and
		// later calls step through the list in a cycle: with 3 clips and a random 1, calls play 1,
		// 2, 0, 1.
		if(m_firstTimeLevelMusic)
		    m_levelMusicIndex = Random.Range(0, LevelMusic.Length);

		audioSourceObj.clip = LevelMusic[m_levelMusicIndex];
		m_levelMusicIndex = (m_levelMusicIndex + 1) % LevelMusic.Length;

		if(m_firstTimeLevelMusic)
		    m_firstTimeLevelMusic = false;
	}

	void OnApplicationPause(bool pause)
	{
		// On resume, ResetVRMode is scheduled k_ResumeTimer seconds ahead; Update runs it once
		// that time passes.
		if(!pause)
			m_hasBeenResumed = Time.time + k_ResumeTimer;
	}

    public StringTable GetStringTable() { return StringTableObject; }

	#endregion Functions

	#region Unity Functions

	void Awake() 
	{
        if (Instance == null)
            Instance = this;

        // Seeding from the tick count gives a different level music order each run.
        Random.seed = System.Environment.TickCount;

        GameSystem[] objs = GameObject.FindObjectsOfType<GameSystem>();
        // FindObjectsOfType includes this object, so more than one means another GameSystem is
        // present and this copy removes its whole GameObject.
        if (objs.Length > 1)
            Destroy(gameObject);
	}

    void Start()
    {
        if (Singleton<MSDK>.Instance) Singleton<MSDK>.Instance.InitControllers();

        GetTrackListing().ParseTracksIntoTracklist();

        // The table's languages share the device's names; any other (English too) reads UK.
        StringTable.Language language;
        GetStringTable().SetCurrentLanguage(System.Enum.TryParse(Application.systemLanguage.ToString(), out language) ? language : StringTable.Language.UK);
    }

    void Update()
    {
        if (m_hasBeenResumed > 0 && Time.time > m_hasBeenResumed)
        {
            m_hasBeenResumed = 0;
            ResetVRMode();
        }

        // While the configure dialog is open, the recentre input is ignored.
        if (FEMManager.Instance != null && FEMManager.Instance.ConfigureDialogEnabled())
        {

        }
        else
        {
            if (Input.GetKeyDown(KeyCode.R) || InputRemapper.Instance.GetButtonDown("Recentre View"))
            {
                if (CameraManager.Instance.GetCurrentType() == CameraManager.CameraType.Merge)
                {
                    MergeCameraController camObj = CameraManager.Instance.GetCurrentCamera().GetComponent<MergeCameraController>();
                    if (camObj)
                        camObj.ResetForwardDirection();
                }
                else if (CameraManager.Instance.GetCurrentType() == CameraManager.CameraType.Cardboard)
                {
                    Cardboard camObj = CameraManager.Instance.GetCurrentCamera().GetComponent<Cardboard>();
                    if (camObj)
                        camObj.Recenter();
                }
            }
        }

        // Run every frame so a controller plugged in or removed is picked up.
        GamepadConnected();

        UpdateVolumes();
    }

    private void UpdateVolumes()
    {
        if (FadeManager.Instance == null || FadeManager.Instance.FinishedFading())
        {
            // Once a fade ends, the full SFX volume returns only if the screen is clear; a fade
            // that ends dark keeps the faded volume.
            if (FadeManager.Instance == null || FadeManager.Instance.GetFadeAlpha() == 0)
            {
                if (AudioListener.volume != ProfileManager.Instance.SFXVolume)
                {
                    AudioListener.volume = ProfileManager.Instance.SFXVolume;
                }
            }
        }
        else
        {
            // During a fade the volume follows the clear part of the screen: SFXVolume 0.8 at
            // alpha 0.25 gives 0.6.
            AudioListener.volume = ProfileManager.Instance.SFXVolume * (1 - FadeManager.Instance.GetFadeAlpha());
        }
    }
    #endregion Unity Functions
}
