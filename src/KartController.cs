using UnityEngine;

/// <summary>
/// The kart's driving rules. Move turns steering and throttle into the Rigidbody's motion and the
/// wheel colliders' state. Speeds are in world units per second along the kart's forward, negative
/// when going backwards.
/// </summary>
public class KartController : MonoBehaviour
{
    [SerializeField] private float TopSpeed = 40.0f;                // The kart's fastest tuning, the upper end of the AI speed range
    [SerializeField] private float Acceleration = 10.0f;            // Speed gained per second at full throttle
    [SerializeField] private float Deceleration = 5.0f;             // Speed lost per second when coasting or above top speed
    [SerializeField] private float BrakeDeceleration = 30.0f;       // Speed lost per second at full brake
    [SerializeField] private float ReverseSpeed = 10.0f;            // Top speed going backwards
    [SerializeField] private float BoostSpeedMultiplier = 1.3f;     // Top speed multiplier while a boost runs
    [SerializeField] private float MaxSteeringAngle = 25.0f;        // Wheel lock in degrees when standing still
    [SerializeField] private float HighSpeedSteeringAngle = 3.0f;   // Wheel lock in degrees at MaxSpeed
    [SerializeField] private float WheelBase = 2.0f;                // Distance between the axles, sets the turning circle
    [SerializeField] private float SideGrip = 10.0f;                // How quickly sideways sliding is taken away
    [SerializeField] private float MotorTorque = 300.0f;            // Torque on the powered wheels at full throttle
    [SerializeField] private float BrakeTorque = 600.0f;            // Torque on every wheel at full brake

    private Player m_player;
    private KartWheel[] m_wheels;
    private WheelCollider[] m_wheelColliders;
    private float m_defaultSpeed;
    private float m_speedPickupAmount;          // Top speed added by speed pickups
    private bool m_boostEnabled;
    private bool m_slipStreamEnabled;
    private float m_immobilizedTimer;
    private float m_reverseControlsTimer;

    public float MaxSpeed { get; set; }                 // Top speed before pickups, slipstream and boost
    public float CurrentSpeed { get; private set; }
    public float PreviousSpeed { get; private set; }    // CurrentSpeed of the Move before
    public float CurrentSteerAngle { get; private set; }    // Front wheel angle in degrees
    public float LastSteerInput { get; private set; }   // Steering passed to Move, -1 to 1
    public float ScaledMaxSteeringAngle { get; private set; }   // Full lock at the current speed
    public bool IsReplayKart { get; set; }

    void Awake()
    {
        m_player = GetComponent<Player>();

        m_wheels = GetComponentsInChildren<KartWheel>();
        m_wheelColliders = new WheelCollider[m_wheels.Length];
        for (int i = 0; i < m_wheels.Length; i++)
        {
            m_wheelColliders[i] = m_wheels[i].GetComponent<WheelCollider>();
        }
    }

    void FixedUpdate()
    {
        if (m_immobilizedTimer > 0.0f)
        {
            m_immobilizedTimer -= GameTime.Instance.DeltaTime();

            if (m_immobilizedTimer <= 0.0f)
            {
                ProfileManager.Instance.SetImmobolizeExhaust(ref m_player, false, Gameplay.HitByType.None);
            }
        }

        if (m_reverseControlsTimer > 0.0f)
        {
            m_reverseControlsTimer -= GameTime.Instance.DeltaTime();

            if (m_reverseControlsTimer <= 0.0f)
            {
                m_player.EnableReverseDisrupt(false);
            }
        }
    }

    /// <summary>
    /// Drives the kart for one step. steering is -1 (left) to 1 (right); accel is 1 for full
    /// throttle and -1 for full brake, reversing once stopped.
    /// </summary>
    public void Move(float steering, float accel)
    {
        float deltaTime = GameTime.Instance.DeltaTime();

        // The AI asks for -5 to brake hard; anything past -1 is the same full brake.
        accel = Mathf.Clamp(accel, -1.0f, 1.0f);
        steering = Mathf.Clamp(steering, -1.0f, 1.0f);

        LastSteerInput = steering;

        if (ReverseControlsEnabled())
        {
            steering = -steering;
        }

        // The kart waits on the grid until the lights go green.
        if (!Gameplay.Instance.RaceStarted())
        {
            accel = 0.0f;
        }

        Vector3 localVelocity = transform.InverseTransformDirection(rigidbody.velocity);

        PreviousSpeed = CurrentSpeed;
        CurrentSpeed = localVelocity.z;

        // Steering: full lock narrows as the kart speeds up, and the kart turns around the circle
        // the front wheels set. Going backwards turns it the other way.
        ScaledMaxSteeringAngle = Mathf.Lerp(MaxSteeringAngle, HighSpeedSteeringAngle, Mathf.InverseLerp(0.0f, MaxSpeed, Mathf.Abs(CurrentSpeed)));
        CurrentSteerAngle = steering * ScaledMaxSteeringAngle;

        float turnAngle = CurrentSpeed * Mathf.Tan(CurrentSteerAngle * Mathf.Deg2Rad) / WheelBase * Mathf.Rad2Deg * deltaTime;
        Quaternion rotation = transform.rotation * Quaternion.AngleAxis(turnAngle, Vector3.up);
        rigidbody.MoveRotation(rotation);

        // Top speed: pickups and slipstream add to it, a boost multiplies it, grass caps it.
        float topSpeed = MaxSpeed + m_speedPickupAmount;
        float acceleration = Acceleration;

        if (m_slipStreamEnabled)
        {
            topSpeed += PlayerManager.Instance.SlipstreamSpeedIncrease;
        }

        if (m_boostEnabled)
        {
            topSpeed *= BoostSpeedMultiplier;
        }

        if (m_player.IsOffroad())
        {
            topSpeed = Mathf.Min(topSpeed, PlayerManager.Instance.OffRoadMaxSpeed);
            acceleration *= PlayerManager.Instance.OffRoadDragFactor;
        }

        // A knock's sideways slide leaves rounding noise in the forward speed: below a hundredth
        // the kart counts as stopped, so throttle or brake are not read as rolling the other way.
        float speed = Mathf.Abs(CurrentSpeed) < 0.01f ? 0.0f : CurrentSpeed;
        float motor = 0.0f;
        float brake = 0.0f;

        if (IsImmobilized())
        {
            // The engine is cut out: throttle is ignored and the kart brakes to a halt.
            brake = 1.0f;
            speed = Mathf.MoveTowards(speed, 0.0f, BrakeDeceleration * deltaTime);
        }
        else if (accel > 0.0f)
        {
            motor = accel;

            if (speed < 0.0f)
            {
                // Throttle while rolling backwards brakes first.
                speed = Mathf.MoveTowards(speed, 0.0f, BrakeDeceleration * accel * deltaTime);
            }
            else if (speed < topSpeed)
            {
                speed = Mathf.MoveTowards(speed, topSpeed, acceleration * accel * deltaTime);
            }
            else
            {
                // Above top speed, after a boost or on grass, the kart eases back down to it.
                speed = Mathf.MoveTowards(speed, topSpeed, Deceleration * deltaTime);
            }
        }
        else if (accel < 0.0f)
        {
            if (speed > 0.0f)
            {
                brake = -accel;
                speed = Mathf.MoveTowards(speed, 0.0f, BrakeDeceleration * brake * deltaTime);
            }
            else
            {
                motor = accel;
                speed = Mathf.MoveTowards(speed, -ReverseSpeed, acceleration * -accel * deltaTime);
            }
        }
        else
        {
            speed = Mathf.MoveTowards(speed, 0.0f, Deceleration * deltaTime);
        }

        // The velocity turns with the kart; any sideways slide (from knocks) dies away.
        localVelocity.x = Mathf.Lerp(localVelocity.x, 0.0f, SideGrip * deltaTime);
        localVelocity.z = speed;
        rigidbody.velocity = rotation * localVelocity;

        for (int i = 0; i < m_wheels.Length; i++)
        {
            WheelCollider wheelCollider = m_wheelColliders[i];

            wheelCollider.steerAngle = m_wheels[i].steerable ? CurrentSteerAngle : 0.0f;
            wheelCollider.motorTorque = m_wheels[i].powered ? motor * MotorTorque : 0.0f;
            wheelCollider.brakeTorque = brake * BrakeTorque;
        }
    }

    public float GetTopSpeed()
    {
        return TopSpeed;
    }

    /// <summary>
    /// The speed the kart starts the race with: the grid speed for the profile's speed class, or the
    /// AI's tuned speed.
    /// </summary>
    public void SetDefaultSpeed(float speed)
    {
        m_defaultSpeed = speed;
    }

    public float GetDefaultSpeed()
    {
        return m_defaultSpeed;
    }

    /// <summary>
    /// Sets the top speed outright, dropping what speed pickups added; used when the kart is handed
    /// to the AI for the replay.
    /// </summary>
    public void OverrideMaxSpeed(float speed)
    {
        MaxSpeed = speed;
        m_speedPickupAmount = 0.0f;
    }

    public void IncreaseSpeedPickupAmount(float amount)
    {
        m_speedPickupAmount += amount;
    }

    /// <summary>
    /// Switches the boost on or off, whether from the pickup jar or the start (startBoost); either
    /// way it raises the top speed while it runs.
    /// </summary>
    public void EnableSpeedBoost(bool enable, bool startBoost)
    {
        m_boostEnabled = enable;
    }

    public bool IsBoostEnabled()
    {
        return m_boostEnabled;
    }

    public void SlipStreamEnable(bool enable)
    {
        m_slipStreamEnabled = enable;
    }

    /// <summary>
    /// A weapon cuts the engine out for time seconds; the exhaust smokes as the hit type says. A
    /// longer stop already running is kept.
    /// </summary>
    public void Immobilize(float time, Gameplay.HitByType hitType)
    {
        m_immobilizedTimer = Mathf.Max(m_immobilizedTimer, time);
        ProfileManager.Instance.SetImmobolizeExhaust(ref m_player, true, hitType);
    }

    public bool IsImmobilized()
    {
        return m_immobilizedTimer > 0.0f;
    }

    public bool IsReversing()
    {
        return CurrentSpeed < 0.0f;
    }

    /// <summary>
    /// The reverse weapon swaps steering left for right for WeaponManager's ReverseControlsTime.
    /// </summary>
    public void EnableReverseControls()
    {
        m_reverseControlsTimer = WeaponManager.Instance.ReverseControlsTime;
    }

    public bool ReverseControlsEnabled()
    {
        return m_reverseControlsTimer > 0.0f;
    }

    public void StopAllParticles()
    {
        for (int i = 0; i < m_wheels.Length; i++)
        {
            m_wheels[i].StopAllParticles();
        }
    }
}
