/*
 * Drives a kart's dashboard each frame from the KartController and Player components on the same
 * object. A speedometer needle is eased toward an angle derived from current speed. A pickup light
 * bar's texture offset chases the player's speed-pickup amount while a meter sound plays with
 * rising pitch, and a weapon icon scrolls its texture before settling on the offset for the weapon
 * to render. A warning light blinks with audio while the kart is immobilized, and a position/lap
 * text is refreshed every fifth frame. Start caches the components and car count that Update
 * depends on.
 */
using UnityEngine;

public class KartDashboard : MonoBehaviour 
{
    [SerializeField] private GameObject SpeedoNeedle; // object to rotate
    /// <summary>
    /// Rate fed to LerpAngle as a fraction of the remaining gap: at 60 fps, 6 * (1/60) = 0.1, so
    /// the needle closes 10% of the gap each frame.
    /// </summary>
    const float k_AngleSpeed = 6.0f;

    [SerializeField] private Renderer PickupLightBar; // renderer of the collectible pickup light bar
    const float ScrollMultiplier = 1.0f;
    /// <summary>
    /// Lerp rate used only once the weapon icon offset is within 0.4 below its target.
    /// </summary>
    const float LerpToTarget = 2.0f;
    const float DashboardPitchOffset = 1.0f;

    [SerializeField] private GameObject WarningLight; // reference to warning light object
    /// <summary>
    /// Added per second to the phase passed to Mathf.Sin; at 10 the light is on for about pi/10 =
    /// 0.31 s, then off for the same time.
    /// </summary>
    [SerializeField] private float LightSpeed = 10.0f; // the period of the light

    // Weapon Pickup
    [SerializeField] private GameObject WeaponLight;
    [SerializeField] private GameObject WeaponIconDetail;

    /// <summary>
    /// Indexed by (int)m_player.WeaponTypeToRender, so that value must be 0 to 10 or the lookup
    /// throws IndexOutOfRangeException.
    /// </summary>
    float[] WeaponUV =  // yup, its hard coded
    { 
        1.0f,
        0.122f,
        0.246f,
        0.372f,
        0.496f,
        0.625f,
        0.746f,
        0.75f,
        0.77f,
        0.79f,
        0.872f,
    };


    [SerializeField] private TextMesh InfoText;

    [SerializeField] private AudioSource WarningAudio;

    // private members
    private float m_warningLightTimer;
    private KartController m_kartController;
    /// <summary>
    /// Displayed meter value, moved toward Player.GetSpeedPickupAmount at PickupMovementSpeed per
    /// second rather than jumping.
    /// </summary>
    private float m_currentUV;
    /// <summary>
    /// Smoothed needle z angle, carried between frames so LerpAngle has a starting point.
    /// </summary>
    private float m_targetAngle;
    private Player m_player;
    /// <summary>
    /// Current weapon icon offset; the scroll step wraps it with % 1.0.
    /// </summary>
    private float m_weaponUVOffset;
    /// <summary>
    /// Set while the player's weapon type timer runs, cleared only when the offset snaps onto its
    /// target.
    /// </summary>
    private bool m_scrollingWeapon = false;

    // Num Cars
    private int m_totalCars = 0;

    public bool ScrollingWeapon()
    {
       return m_scrollingWeapon;
    }

    /// <summary>
    /// Snaps the meter and bar to empty at once, with no stepping and no meter audio.
    /// </summary>
    public void HideAllPickups()
    {
        m_currentUV = 0.0f;
        SetLightBarUV(0.0f);
    }

    public void ResetPickups() // set all values back to what they should be at beginning of race
    {
        m_currentUV = 0.0f;
        SetLightBarUV(0.0f);
    }

    void Awake()
    {
    }
	
    void Start()
    {
        // cache components
        m_kartController = GetComponent<KartController>();
        m_player = GetComponent<Player>();

        // Starts the bar empty before the first Update.
        ResetPickups();

        // fetch players
        if (PlayerManager.Instance)
        {
            // A joined network room supplies the count; otherwise the local player list does.
            // Without a PlayerManager it stays 0 and the text shows "/0".
            if (NetworkLogin.Instance != null && NetworkLogin.Instance.JoinedRoom())
            {
                m_totalCars = NetworkLogin.Instance.GetRoomPlayerCount();
            }
            else
            {
                m_totalCars = PlayerManager.Instance.GetPlayerList().Count;
            }
        }

    }

    /// <summary>
    /// Meter units per second, static so all dashboards share it: a full 0 to 1 change takes one
    /// second.
    /// </summary>
    private static float PickupMovementSpeed = 1.0f;

    void Update()
    {
        // update needle rotation
        UpdateNeedle();

        // set lights
        UpdateLights();

        // set speedo
        UpdateSpeedo();
    }

    void UpdateNeedle()
    {
        // if there is no needle then exit
        if (SpeedoNeedle == null)
        {
            return;
        }
        
        // convert speed to angle
        float angle = (m_kartController.CurrentSpeed / 100.0f) * 185.0f;
        
        // clamp to zero
        if( angle < 0.0f )
        {
            angle = 0.0f;
        }
        
        // Applied after the clamp, so at rest the target is -3.5.
        angle -= 3.5f;

        // LerpAngle takes the short way across the 0/360 boundary.
        m_targetAngle = Mathf.LerpAngle(m_targetAngle, angle, k_AngleSpeed * GameTime.Instance.DeltaTime());

        // set the needle rotation
        SpeedoNeedle.transform.localEulerAngles = new Vector3(SpeedoNeedle.transform.localEulerAngles.x, SpeedoNeedle.transform.localEulerAngles.y, m_targetAngle);
    }

    void UpdateLights()
    {
        // hide everything if on results or online
        if (ResultsManager.Instance != null && ResultsManager.Instance.ResultsActive() ||
            (FEMManager.Instance && FEMManager.Instance.GetOnlineState() > FEMManager.FEMOnlineState.None))
        {
            if (WarningAudio.isPlaying)
            {
                WarningAudio.Stop();
            }

            WeaponLight.SetActive(false);
            WeaponIconDetail.SetActive(false);
            WarningLight.SetActive(false);

            // kill all lights
            SetLightBarUV(0.0f);

            // no furthur processing needed
            return;
        }

        float newUV = m_player.GetSpeedPickupAmount();

        // Approximately stops the stepping once the values meet within float tolerance.
        if (!Mathf.Approximately(m_currentUV, newUV)) // is there a update
        {
            // check to see if greater than, if so decend to new value
            if (m_currentUV > newUV)
            {
                if (m_player.MeterFillAudioSource != null)
                {
                    if (m_player.MeterFillAudioSource.isPlaying == false)
                    {
                        m_player.MeterFillAudioSource.Play();
                    }
                    else
                    {
                        // Pitch follows the meter, e.g. 0.5 gives pitch 1.5; it is set only on
                        // frames after playback has started.
                        m_player.MeterFillAudioSource.pitch = m_currentUV + 1;
                    }
                }
 
                // Example: at 0.8 heading for 0.5 with a 0.02 s frame, the meter becomes 0.78.
                m_currentUV -= PickupMovementSpeed * GameTime.Instance.DeltaTime();

                // check to see if we are lower than goal now
                if (m_currentUV < newUV)
                {
                    m_currentUV = newUV;

                    if (m_player.MeterFillAudioSource != null)
                    {
                        if (m_player.MeterFillAudioSource.isPlaying)
                        {
                            m_player.MeterFillAudioSource.Stop();
                        }
                    }
                }
            }
            else if (m_currentUV < newUV)
            {
                if (m_player.MeterFillAudioSource != null)
                {
                    if (m_player.MeterFillAudioSource.isPlaying == false)
                    {
                        m_player.MeterFillAudioSource.Play();
                    }
                    else
                    {
                        m_player.MeterFillAudioSource.pitch = m_currentUV+1;
                    }
                }

                // Same stepping upward, clamped below and silenced once the goal is passed.
                m_currentUV += PickupMovementSpeed * GameTime.Instance.DeltaTime();

                // check to see if its higher now
                if (m_currentUV > newUV)
                {
                    m_currentUV = newUV;

                    if (m_player.MeterFillAudioSource != null)
                    {
                        if (m_player.MeterFillAudioSource.isPlaying)
                        {
                            m_player.MeterFillAudioSource.Stop();
                        }
                    }
                }
            }
        }

        // update the horizontal bars
        SetLightBarUV(m_currentUV * 0.5f);

        WeaponLight.SetActive(m_player.WeaponEnabled());
        WeaponIconDetail.SetActive(m_player.WeaponEnabled());

        if (m_player.WeaponEnabled())
        {
            bool needsUpdate = false;

            // if threre is a visiable weapon show it now
            if (m_player.WeaponTypeTimer > 0.0f)
            {
                m_scrollingWeapon = true;
                needsUpdate = true;
            }

            // Also entered when scrolling has stopped but the offset no longer matches the target,
            // e.g. after the weapon type changed.
            if (m_scrollingWeapon || !Mathf.Approximately(m_weaponUVOffset, WeaponUV[(int)m_player.WeaponTypeToRender]))
            {
                // what are we showing
                float targetUV = WeaponUV[(int)m_player.WeaponTypeToRender];

                // check to see if we are past the target UV, if so then loop around and continue to scroll
                if (m_weaponUVOffset > targetUV)
                {
                    needsUpdate = true;
                }
                else
                {
                    // if we are close by already then slowly catch up and stop
                    if (Mathf.Abs(m_weaponUVOffset - targetUV) < 0.4f)
                    {
                        m_weaponUVOffset = Mathf.Lerp(m_weaponUVOffset, targetUV, LerpToTarget * GameTime.Instance.DeltaTime());

                        if (Mathf.Abs(m_weaponUVOffset - targetUV) < 0.02f)
                        {
                            m_weaponUVOffset = targetUV;
                            m_scrollingWeapon = false;
                        }
                    }
                    else
                    {
                        needsUpdate = true;
                    }
                }
            }

            if (needsUpdate)
            {
                // UV scroll for blur effect
                m_weaponUVOffset = (m_weaponUVOffset + (GameTime.Instance.DeltaTime() *(Mathf.Max(m_player.WeaponTypeTimer, 0.6f) * ScrollMultiplier))) % 1.0f;
            }

            // In bombhead mode, a Bombhead weapon pins the offset straight onto its target with no
            // scroll.
            if (GameSystem.Instance.BombHeadMode)
            {
                if (m_player.WeaponType == WeaponManager.WeaponType.Bombhead)
                {
                    m_weaponUVOffset =  WeaponUV[(int)m_player.WeaponTypeToRender];
                }
            }

            // renderer.material gives this object its own material instance, unlike the
            // sharedMaterial used by SetLightBarUV.
            WeaponIconDetail.renderer.material.SetTextureOffset("_MainTex", new Vector2(m_weaponUVOffset, 0.0f));
        }

        if (m_kartController.IsImmobilized())
        {
            if (WarningAudio.isPlaying == false)
            {
                WarningAudio.Play();
            }

            // set the warning light UV
            m_warningLightTimer += LightSpeed * GameTime.Instance.DeltaTime();

            // set the warning light
            WarningLight.SetActive(Mathf.Sin(m_warningLightTimer) > 0.0f);
        }
        else
        {
            if (WarningLight.activeSelf)
            {
                WarningLight.SetActive(false);
            }

            if (WarningAudio.isPlaying)
            {
                WarningAudio.Stop();
            }
        }
    }

    void UpdateSpeedo()
    {
        // Text is rebuilt only on frames whose count is a multiple of 5.
        if ((Time.frameCount % 5) != 0)
        {
            return;
        }

        // The text is hidden on results or when ProfileManager.FTUE equals 1; it is never
        // reactivated here.
        if ((ResultsManager.Instance != null && ResultsManager.Instance.ResultsActive()) ||
            (ProfileManager.Instance.FTUE == 1))
        {
            if(InfoText.gameObject.activeSelf)
            {
                InfoText.gameObject.SetActive(false);
            }
        }
        else
        {
            // A missing GameEntry is treated as being in game.
            if( GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game)
            {
                int position = 0;
                int numCars = m_totalCars;
                
                position = m_player.CurrentRaceOrder;

                // One is added to GetCurrentLap, then capped: with 3 laps and GetCurrentLap 3 it
                // shows 3, not 4.
                int currentLap = m_player.GetCurrentLap() + 1;
                if (currentLap > LapManager.Instance.GetNumLaps())
                {
                    currentLap = LapManager.Instance.GetNumLaps();
                }

                // Example: CurrentRaceOrder 0, 8 cars, lap 2 of 3 gives "1/8   2/3".
                InfoText.text = (position + 1) + "/" + numCars + "   " + currentLap + "/" + LapManager.Instance.GetNumLaps();
            }
        }
    }

    void SetLightBarUV(float uvSetting)
    {
        // sharedMaterial changes the material asset itself, so every renderer using it shifts too.
        PickupLightBar.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(uvSetting, 0.0f));
    }
}
