/*
 * Turns local input into steering and acceleration, which Update gathers and FixedUpdate passes to
 * KartController.Move, and runs the start boost, speed-boost button, horn, collision reactions and
 * a drift effect. Update runs UpdateStartBoost for any kart with a Player but reads input only for
 * Human players. FixedUpdate runs UpdateDrifting for every kart when drifting is on and the
 * profile speed is Fast or above, before any player-type check. CheckForStartBoost or
 * EnableStartBoost arms the start boost, UpdateStartBoost fires it once the race starts, and
 * m_startBoostTime above zero marks a boost that is running.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(KartController))]
public class KartUserControl : MonoBehaviour
{
    /// <summary>
    /// Tuning for UpdateDrifting: the two Scale values are multiplied by the kart's current speed,
    /// and the Lerp values by the frame delta, on each fixed step.
    /// </summary>
    [Serializable]
    public class DriftParams
    {
        public bool EnableDebug;
        /// <summary>
        /// Compared with the absolute steering input, so a drift starts only beyond 90% of full
        /// lock.
        /// </summary>
        public float DriftStartSteeringPercentage = 0.9f;
        public float DriftStartSpeed = 45.0f;
        /// <summary>
        /// At speed 50 the target slide is 0.017 times 50 = 0.85 units per fixed step, and the
        /// target yaw is 0.015 times 50 = 0.75 degrees per step.
        /// </summary>
        public float LateralMovementScale = 0.017f;
        public float AngleScale = 0.015f;
        public float LateralMovementLerp = 2.0f;
        public float AngleLerp = 2.0f;
        public float LateralMovementRampdownLerp = 4.0f;
        public float AngleRampdownLerp = 10.0f;
        /// <summary>
        /// Seconds a resumed drift stays paused before it may end.
        /// </summary>
        public float SteeringLockTimer = 0.5f;
        public bool SpeedBoostRequired = true;
        public bool EnableDrifting = true;
    };

    [SerializeField] private DriftParams DriftData;

    /// <summary>
    /// Set by EnableDrift; while false, a drift can never begin from None.
    /// </summary>
    bool m_enableDrift;
    private KartController m_kartController;
	private VRKartaudio m_kartAudio;
    private float m_steeringAmount = 0;
    private float m_acceleration = 0;
    private Player m_player;

    /// <summary>
    /// Clearing m_startBoostInitiated lets Update call CheckForStartBoost again for a new start.
    /// </summary>
    public void ResetStartBoost() {
        m_startBoostAllowed = false;
        m_startBoostInitiated = false;
        m_startBoostEnabled = false;
        m_startBoostTime= 0;
    }

    /// <summary>
    /// Only arms the boost at the full StartBoostAmount; UpdateStartBoost applies the impulse
    /// itself once the race has started.
    /// </summary>
    public void EnableStartBoost() {
        m_startBoostEnabled = true;
        m_startBoostAmount = StartBoostAmount;
    }

    public float GetAcceleration() {
        return m_acceleration;
    }

    public float GetSteeringAngle() {
        return m_steeringAmount;
    }
	
    /// <summary>
    /// Seconds that input is ignored and velocity is held at zero after the kart comes to a stop.
    /// </summary>
    [SerializeField] private float MaxStationaryTime = 0.5f;
    /// <summary>
    /// Cooldown in seconds between collisions that cancel the speed boost.
    /// </summary>
    [SerializeField] private float CollisionPickupTime = 1.0f;
    [SerializeField] private float StartBoostAmount = 1400.0f;
    [SerializeField] private float StartBoostTimingWindow = 0.2f;

    public float PickupSpeedIncrease = 5.0f;

    public float SpeedBoostTorqueMultiplier = 5.0f;

    bool m_enableStationaryTimer;

    float m_stationaryTimer = 0.0f;

    float m_collisionPickupTimer = 0.0f;

    bool m_startBoostAllowed;
    bool m_startBoostInitiated;
    bool m_startBoostEnabled;
    /// <summary>
    /// Time when a running start boost ends; zero means none is running.
    /// </summary>
    float m_startBoostTime;
    float m_startBoostAmount;


    enum DriftState
    {
        None,
        StartedDrift,
        InDrift,
        MovingBackFromDrift,
        DriftingPaused,
    };

    DriftState m_driftState = DriftState.None;


    bool m_driftAllowed;
    float m_currentLateralMovement;
    float m_currentDriftAngle;
    float m_steeringLockTime;

    /// <summary>
    /// Also clears the stored input, so FixedUpdate moves with zero until Update reads input again.
    /// </summary>
    public void SuddenStop() {
        rigidbody.velocity = Vector3.zero;        
        m_acceleration = 0;
        m_steeringAmount = 0;
    }

    public void EnableDrift(bool enable) {
        m_enableDrift = enable;
    }

    void Awake()
    {
        m_kartController = GetComponent<KartController>();
        m_player = GetComponent<Player>();        
		m_kartAudio = GetComponent<VRKartaudio>();
    }

    /// <summary>
    /// UpdateStartBoost runs before the type check, so AI karts armed through EnableStartBoost also
    /// get their impulse.
    /// </summary>
    void Update() {
        if (m_player) {
            UpdateStartBoost();

            if (m_player.GetPlayerType() != Player.PlayerType.Human  
                && m_player.GetPlayerType() != Player.PlayerType.Network
                && m_player.GetPlayerType() != Player.PlayerType.Network_Debug) {
                return;
            }
            if (Gameplay.Instance == null) {
                return;
            }
        }

        // A kart without a Player component reads no input.
        if (m_player && m_player.GetPlayerType() == Player.PlayerType.Human) {
            UpdateKartOnline();
            UpdateKartMovement();
            UpdateHorn();
            UpdateSpeedBoost();
            
            if(!m_startBoostInitiated) {
                // No longer called once m_startBoostInitiated is set, either by a boost or by
                // missing the timing window.
                CheckForStartBoost();
            }
        }
    }

    /// <summary>
    /// Fires once per arming, because m_startBoostEnabled is cleared as soon as the impulse is
    /// applied.
    /// </summary>
    void UpdateStartBoost() {
        if (m_startBoostEnabled && Gameplay.Instance.RaceStarted()) {
            //don't start the boost until the AI is moving
            if (m_player.GetPlayerType() == Player.PlayerType.AI) {
                // An AI kart slower than 1 unit per second keeps the boost armed and checks again
                // next frame.
                if (GetComponent<Rigidbody>().velocity.magnitude < 1.0f) {
                    return;
                }
            }
            m_startBoostEnabled = false;
			transform.rigidbody.AddForce(transform.forward*m_startBoostAmount, ForceMode.Impulse);
			if (m_player.GetPlayerType() == Player.PlayerType.Human) {
				m_player.PlayOneShotAudio(Player.PlayerSFXType.StartBoost);
            }

            m_kartController.EnableSpeedBoost(true, true);
            // The check below switches the boost off 0.5 seconds later.
            m_startBoostTime = Time.time + 0.5f;
        }

        if (m_startBoostTime > 0 && Time.time > m_startBoostTime) {
            m_startBoostTime = 0;
            m_kartController.EnableSpeedBoost(false, false);
        }
    }

    void UpdateKartOnline() {
    }

    void UpdateKartMovement() {
        // During this tutorial stage the kart is held still and no new input is read, so the last
        // stored values stay in place.
        if (FTUE.Instance && FTUE.Instance.State == FTUE.FTUEState.Practice3) {
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            return;
        }

        // Both inputs are rebuilt from zero each frame, and each later assignment overrides an
        // earlier one: brake axis over accelerate axis, buttons over axes, the accelerate button
        // over brake, and UsingDibberDabbers over all. Example: accelerate axis 0.7 with brake
        // axis 0.3 gives -0.3.
        m_acceleration = 0;
        m_steeringAmount = 0;

        if (m_stationaryTimer <= 0.0f) {
            float accelerationValue = InputRemapper.Instance.GetAxis("Acceleration");

            if (accelerationValue > 0) {
                m_acceleration = InputRemapper.Instance.GetAxis("Acceleration");
            }

            float brakeValue = InputRemapper.Instance.GetAxis("Brake");

            if (brakeValue > 0) {
                m_acceleration = -brakeValue;
            }

            if (InputRemapper.Instance.GetButton("Acceleration")) {
                m_acceleration = 1;
            }
            else if (InputRemapper.Instance.GetButton("Brake")) {
                m_acceleration = -1;
            }

            if (GameSystem.Instance.UsingDibberDabbers) {
                m_acceleration = 1.0f;
            }
        }
        else {
            // While the stationary timer runs, the kart is held in place and acceleration stays 0,
            // though steering is still read.
            rigidbody.velocity = Vector3.zero;
        }

        // The Steer Left axis is negated, so a positive reading on it becomes a negative steering
        // amount.
        m_steeringAmount = -InputRemapper.Instance.GetAxis("Steer Left");

        // Input.GetKeyDown is true only on the frame the key is pressed, so the arrow or A/D keys
        // force full lock for that single frame.
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A) || InputRemapper.Instance.GetButtonDown("Steer Left")) {
            m_steeringAmount = -1;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D) || InputRemapper.Instance.GetButtonDown("Steer Right")) {
            m_steeringAmount = 1;
        }
        
        UpdateStationaryTimer();
    }

    /// <summary>
    /// Example with MaxStationaryTime 0.5: once speed has passed 5 the timer is armed. When speed
    /// then drops from above 0 to 0 or below, input is locked for 0.5 seconds. After that the kart
    /// must pass 5 again before it can lock once more.
    /// </summary>
    void UpdateStationaryTimer() {       
        if (m_stationaryTimer <= 0.0f) {
            //check if we're going fast first
            if (!m_enableStationaryTimer) {
                if (m_kartController.CurrentSpeed > 5.0f) {
                    m_enableStationaryTimer = true;
                }
            }
            else if (m_kartController.PreviousSpeed > 0.0f && m_kartController.CurrentSpeed <= 0.0f) {
                m_stationaryTimer = MaxStationaryTime;
            }
        }
        else {
            m_stationaryTimer -= GameTime.Instance.DeltaTime();
            
            if (m_stationaryTimer <= 0.0f) {
                m_enableStationaryTimer = false;                
            }
        }
    }

    void UpdateHorn() {
        if (InputRemapper.Instance.GetButtonDown("Horn")) {
            // Online, the horn is also sent to the server as an event for this player's seat.
            Gameplay.Instance.Horn(m_player);
			if (NetworkLogin.Instance != null) {
				NetworkLogin.Instance.GetServer().SetGameplayEvent(m_player.SeatIndex, NetworkClient.GameplayEvent.Horn);
            }
        }
    }

    void UpdateSpeedBoost() {
        if (ResultsManager.Instance && ResultsManager.Instance.ResultsActive()) {
            if (m_kartController.IsBoostEnabled()) {
                m_kartController.EnableSpeedBoost(false, false);
            }
            
            return;
        }

        
        // A running start boost is left to UpdateStartBoost, which switches it off when its timer
        // ends.
        if (m_startBoostTime > 0) {
            return;
        }

        // Holding the button keeps a boost only while pickup amount remains.
        if (m_player.GetSpeedPickupAmount() > 0.0f) {
            // EnableSpeedBoost is called only when the state changes, not every frame.
            if (InputRemapper.Instance.GetButton("SpeedBoost")) {
                if (!m_kartController.IsBoostEnabled()) {
                    m_kartController.EnableSpeedBoost(true, false);
                }
            }
            else {
                if (m_kartController.IsBoostEnabled()) {
                    m_kartController.EnableSpeedBoost(false, false);
                }
            }
        }
        else {
            if (m_kartController.IsBoostEnabled()) {
                m_kartController.EnableSpeedBoost(false, false);
            }
        }
    }

    /// <summary>
    /// Drifting runs for every kart with this component, AI included, because it comes before the
    /// player-type check.
    /// </summary>
    void FixedUpdate() {
        if (DriftData.EnableDrifting && ProfileManager.Instance.Speed >= ProfileManager.PlayerSpeed.Fast) {
            UpdateDrifting();
        
        }
        

        if (m_player) {
            if (m_player.GetPlayerType() != Player.PlayerType.Human
                && m_player.GetPlayerType() != Player.PlayerType.Network
                && m_player.GetPlayerType() != Player.PlayerType.Network_Debug) {
                return;
            }
            if (Gameplay.Instance == null) {
                return;
            }
        }

        // m_kartController.Move is applied here for local players only, using the input gathered
        // in Update; a kart without a Player component is not moved here.
        if (m_player && m_player.GetPlayerType() == Player.PlayerType.Human) {
            m_kartController.Move(m_steeringAmount, m_acceleration);    
        }   
    }


    void OnCollisionEnter(Collision collision)
    {
        if (!m_player) {
            return;
        }

        bool hitRewardsItem = false;
        
        // Only the first matching contact is handled; the break below stops the loop.
        foreach (ContactPoint curContact in collision.contacts) {
            int layerHit = curContact.otherCollider.gameObject.layer;
            // angleToUp is the angle between the contact normal and world up. Layer 14 counts only
            // above 10 degrees, so a nearly flat contact on it is ignored.
            float angleToUp = Vector3.Angle(curContact.normal, Vector3.up);

            //get the layer the object is in
            if (layerHit == 11 || //rewards
                 layerHit == 8 ||
                 layerHit == 16 ||
                 layerHit == 17 ||
                (layerHit == 14 && angleToUp > 10)) {

                // Layer 14 contacts skip this block: they can cancel the boost but play no sound
                // and pass no bomb.
                if (layerHit == 11 ||
                    layerHit == 8 ||
					layerHit == 16 ||
					layerHit == 17) {
                    Transform t = curContact.otherCollider.transform;

                    // climb up the hierarchy until we find a Player component or we reach the root parent
                    while (t != null && t.gameObject.GetComponent<Player>() == null) {
                        t = t.parent;
                    }

                    // Passes the bomb to the kart that was hit when passing is allowed.
                    // A reward item or other object without a Player in its hierarchy takes no bomb.
                    if (t != null && GetComponent<BombheadBehaviour>().enabled == true && GetComponent<BombheadBehaviour>().AllowedToPassOn()) {
                        GetComponent<BombheadBehaviour>().enabled = false;
                        // The hit kart's BombheadBehaviour is enabled after this one's is
                        // disabled, which hands the bomb over.
                        t.gameObject.GetComponent<Player>().GetComponent<BombheadBehaviour>().enabled = true;
                    }

					m_player.PlayOneShotAudio(Player.PlayerSFXType.KartImpact);
                    // Only AI karts report the kart they hit to their VRCarAIControl.
                    if (t != null && m_player.GetPlayerType() == Player.PlayerType.AI) {
                        m_kartController.GetComponent<VRCarAIControl>().CollidedWithKart(t.gameObject.GetComponent<Player>());
                    }
                }
                
                // Within the cooldown a hit neither cancels the boost nor extends the timer.
                if (Time.time > m_collisionPickupTimer) {
                    hitRewardsItem = true;                    
                }
                break;
            }
        }

        if (hitRewardsItem) {
            if (m_kartController.IsBoostEnabled()) {
                m_kartController.EnableSpeedBoost(false, false);
            }
            m_collisionPickupTimer = Time.time + CollisionPickupTime;
        }
    }

    /// <summary>
    /// Going from None to InDrift needs speed above DriftStartSpeed, steering beyond
    /// DriftStartSteeringPercentage, a boost when SpeedBoostRequired is set, and m_enableDrift.
    /// Losing those conditions sends InDrift to MovingBackFromDrift, and meeting them again while
    /// moving back gives DriftingPaused with a steering lock.
    /// </summary>
    void UpdateDrifting()
    {
        float absSteeringAmount = Mathf.Abs(m_steeringAmount);

        if (m_kartController.CurrentSpeed > DriftData.DriftStartSpeed && absSteeringAmount > DriftData.DriftStartSteeringPercentage) {
            if (!DriftData.SpeedBoostRequired || m_kartController.IsBoostEnabled()) {
                if (m_enableDrift && m_driftState == DriftState.None) {
                    m_driftState = DriftState.InDrift;
                }
                else if (m_driftState == DriftState.MovingBackFromDrift) {
                    m_driftState = DriftState.DriftingPaused;
                    m_steeringLockTime = Time.time + DriftData.SteeringLockTimer;
                }
            }
            else if (m_driftState == DriftState.InDrift) {
                m_driftState = DriftState.MovingBackFromDrift;
            }
        }
        else if (m_driftState == DriftState.InDrift) {
            m_driftState = DriftState.MovingBackFromDrift;
        }

        // Both rampdown states ease the slide and yaw toward zero. MovingBackFromDrift ends once
        // the slide is within 0.05. DriftingPaused ends once the lock time has passed and steering
        // was below the start threshold on the previous step.
        if (m_driftState == DriftState.MovingBackFromDrift || m_driftState == DriftState.DriftingPaused) {
			m_currentLateralMovement = Mathf.Lerp(m_currentLateralMovement, 0.0f, DriftData.LateralMovementRampdownLerp * GameTime.Instance.DeltaTime());
			m_currentDriftAngle = Mathf.Lerp(m_currentDriftAngle, 0.0f, DriftData.AngleRampdownLerp * GameTime.Instance.DeltaTime());
            
            if (m_driftState == DriftState.MovingBackFromDrift) {
                if (Mathf.Abs(m_currentLateralMovement) <= 0.05f) {
                    m_driftState = DriftState.None;
                }
            }
            else {
                if (m_driftAllowed && Time.time > m_steeringLockTime) {
                    m_driftState = DriftState.None;
                }
            }
        }

        if (m_driftState != DriftState.None) {
            float angleScale = DriftData.AngleScale;
            float lateralMovementScale = DriftData.LateralMovementScale;

            //required for turning the correct way, as well as reflecting the lateral movement the correct way
            if (m_kartController.CurrentSteerAngle < 0) {
                angleScale = -angleScale;
            }
            else {
                lateralMovementScale = -lateralMovementScale;
            }
            
            angleScale *= m_kartController.CurrentSpeed;
            lateralMovementScale *= m_kartController.CurrentSpeed;
            
            // In MovingBackFromDrift only the rampdown runs; in DriftingPaused both the rampdown
            // and this build-up run each step. Example at speed 50 with AngleLerp 2 and delta
            // 0.02: t = 0.04, so the yaw moves from 0 by 4% of the way to 0.75, about 0.03
            // degrees.
            if (m_driftState != DriftState.MovingBackFromDrift) {
				m_currentLateralMovement = Mathf.Lerp(m_currentLateralMovement, lateralMovementScale, DriftData.LateralMovementLerp*GameTime.Instance.DeltaTime());
				m_currentDriftAngle = Mathf.Lerp(m_currentDriftAngle, angleScale, DriftData.AngleLerp * GameTime.Instance.DeltaTime());
            }

            // The yaw and slide are applied to the transform on every fixed step, so they build up
            // over time rather than setting a fixed offset.
            m_kartController.transform.rotation *= Quaternion.AngleAxis(m_currentDriftAngle, Vector3.up);
            m_kartController.transform.position += m_kartController.transform.right * m_currentLateralMovement;
        }

		m_kartAudio.EnableSkidSound = !(m_driftState == DriftState.None);

        // Recorded last, so the DriftingPaused check on the next step uses this step's steering.
        m_driftAllowed = absSteeringAmount < DriftData.DriftStartSteeringPercentage;
    }

    /// <summary>
    /// Before the start, m_startBoostAllowed is true only while acceleration stays below 0.98
    /// outside the timing window, so holding accelerate too early loses the boost. Once startTime
    /// is at or below StartBoostTimingWindow, pressing accelerate past 0.98 fires it. If the race
    /// has started and startTime is beyond the window, the chance is over.
    /// </summary>
    void CheckForStartBoost() {
        float startTime = 0.0f;
        if (Gameplay.Instance.RaceStartTime > 0) {
            startTime = Time.time - Gameplay.Instance.RaceStartTime;
        }
        else {
            startTime = Gameplay.Instance.PreRaceStartTimer();
        }

        // Example with the 0.2 window: 0.1 seconds after the race start is still inside it, while
        // 0.25 seconds marks the boost as missed.
        if (startTime > StartBoostTimingWindow) {
            if (Gameplay.Instance.RaceStarted()) {
                m_startBoostInitiated = true;
                return;
            }
            //move the check for acceleration right up till start time. Want the player to have had the button down for ages, before start
            else {
                if (m_acceleration < 0.98f) {
                    m_startBoostAllowed = true;
                }
                else {
                    //stop having the boost if they stop
                    m_startBoostAllowed = false;
                }
            }
        }
        else if(m_startBoostAllowed) {
            if(m_acceleration > 0.98f) {
                float boostAmount = StartBoostAmount;

                if(ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Medium) {
                    // The start boost fires this scaled amount; EnableStartBoost alone (the AI's)
                    // fires the full StartBoostAmount.
                    boostAmount *= 0.8f;
                }
                else if(ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Slow) {
                    // Slow gives 1400 times 0.6 = 840, and Medium gives 1120.
                    boostAmount *= 0.6f;
                }

                m_startBoostInitiated = true;
                EnableStartBoost();
                m_startBoostAmount = boostAmount;
                // Enabled now with its end set 0.5 seconds ahead, which also makes
                // UpdateSpeedBoost leave the boost alone until then.
                m_kartController.EnableSpeedBoost(true, true);
                m_startBoostTime = Time.time + 0.5f;
            }
        }
    }
}
