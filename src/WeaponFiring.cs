/*
 * Flies a missile or reverse projectile at its target. SetPlayer must be called after the object
 * is taken from the pool: it stores shooter and target, starts the audio, and seeds a distance
 * along the circuit path plus a signed sideways offset. FixedUpdate moves a chase point along the
 * route, raised by a height that shrinks as the gap closes, and eases toward it. Once the track
 * positions nearly match, or the target's Player is disabled, it lerps straight at the target. A
 * trigger contact with the target, or a nearby mine for non-reverse weapons, ends in
 * DestroyMissile, which returns the object to the pool.
 */
using UnityEngine;

public class WeaponFiring : MonoBehaviour
{
    /// <summary>
    /// Largest gap between the target's and the projectile's track positions at which
    /// track-following stops and direct homing begins.
    /// </summary>
    private const float kHomingAmount = 0.1f;
    private const float kHomingHeightOffset = 1.0f;
    private const float kBazookaHomingSpeed = 18.0f;
    private const float kRollSpeed = 30.0f;
    /// <summary>
    /// Squared, so 4 means a radius of 2 units in the XZ plane.
    /// </summary>
    private const float kMineCollisionDistanceSquared = 4.0f;

    [SerializeField] private AudioSource RocketLaunchAudio = null;
    [SerializeField] private AudioSource RocketFlightAudio = null;
    [SerializeField] private AudioSource RocketImpactAudio = null;

    [SerializeField] private bool IsReverseWeapon = false;


    [SerializeField] private float MovementSpeed = 100;
    [SerializeField] private float MaxTargetHeight = 6.0f;

    /// <summary>
    /// Compared with a squared XZ distance, so 120 is about 11 units.
    /// </summary>
    private float PlayerDetectionDistance = 120;

    private Player m_player = null;
    private Player m_targetPlayer = null;

    private Vector3 m_targetPosition;

    /// <summary>
    /// Distance along the circuit path of the chase point; it only increases during tracking.
    /// </summary>
    private float m_targetDistance = 0.0f;
    private float m_targetHeight = 0.0f;
    /// <summary>
    /// Signed sideways offset from the track centre; it keeps the chase point on the same side as
    /// the shooter at first and later the target.
    /// </summary>
    private float m_targetWidth = 0.0f; 

    private float m_rollAngle = 0.0f;
    private bool m_homing = false;

    /// <summary>
    /// World height at enable, used as the floor for the chase height.
    /// </summary>
    private float m_originalHeight;

    /// <summary>
    /// Squared XZ distance at the first physics step after SetPlayer; it is the denominator of the
    /// height scale.
    /// </summary>
    private float m_startDistance = 0.0f;
    private bool m_readyForStartDistance = false;

    /// <summary>
    /// Actually elapsed seconds since launch; it is used to fade the flight audio in.
    /// </summary>
    private float m_flightAudioTargetDistance = 0.0f;

    /// <summary>
    /// Runs again whenever a pooled object is re-enabled, clearing the homing flag and re-reading
    /// the floor height.
    /// </summary>
    private void OnEnable()
    {
        InitWeapon();
    }

    private void Start()
    {
        InitWeapon();
    }

    private void InitWeapon()
    {
        m_homing = false;
        m_originalHeight = transform.position.y;
    }

    private void Update()
    {
        // Volume rises linearly over one second, reaching 0.5 at 0.5 s; Lerp clamps it at 1
        // afterwards.
        m_flightAudioTargetDistance += GameTime.Instance.DeltaTime();
        RocketFlightAudio.volume = Mathf.Lerp(0.0f, 1.0f, m_flightAudioTargetDistance);

        //Check if we've hit a mine
        if (!IsReverseWeapon)
        {
            CheckForMine();
        }
    }

    //The weapon follows a controlled search for position on the track rather than searching freely
    private void FixedUpdate()
    {
        // Does nothing until SetPlayer supplies a target.
        if (m_targetPlayer == null)
        {
            return;
        }


        // XZ only, so flight height does not change the distance.
        var distanceToCurrentPlayerSquared = (new Vector2(m_targetPlayer.transform.position.x, m_targetPlayer.transform.position.z) - new Vector2(transform.position.x, transform.position.z)).sqrMagnitude;
        if (m_readyForStartDistance)
        {
            m_readyForStartDistance = false;
            m_startDistance = distanceToCurrentPlayerSquared;
        }

        // Follows the track only while not yet homing and while the shooter has not finished.
        if (m_homing == false && m_player.PlayerFinishState == Player.PlayerFinishedState.None)
        {
            if (m_targetPlayer.GetComponent<Player>().enabled)
            {
                int trackID = 0;
                int t = 0;
                float distOnTrack = Gameplay.Instance.GetCircuitPath().GetClosestPointOnTrack(transform.position, ref trackID, ref t);
                float distDifference = m_targetPlayer.PointOnTrack(true) - distOnTrack;
                // Equivalent to an absolute gap below kHomingAmount. Once set, homing stays on
                // until InitWeapon runs again.
                if ((distDifference > 0.0f && distDifference < kHomingAmount) || (distDifference <= 0.0f && distDifference > -kHomingAmount))
                {
                    //Stop chasing when we overlap the player
                    m_homing = true;
                }
                else
                {
                    if (m_player.PlayerFinishState == Player.PlayerFinishedState.None)
                    {
                        float traget_height = MaxTargetHeight;

                        // Example: a start of 400 and a current 100 gives 0.25, so height 6
                        // becomes 1.5. The height is then raised to the floor if it is lower.
                        float distanceScale = distanceToCurrentPlayerSquared / m_startDistance;
                        distanceScale = Mathf.Clamp(distanceScale, 0.0f, 1.0f);

                        //To save some CPU time, we scale the target height to match the target distance squared, so it gets smaller as we get closer. Then we lerp the targetheight.
                        traget_height *= distanceScale;

                        if (traget_height < m_originalHeight)
                        {
                            traget_height = m_originalHeight;
                        }

                        m_targetHeight = Mathf.Lerp(m_targetHeight, traget_height, 8.0f * GameTime.Instance.SmoothedDeltaTime());
                    }

                    // The chase point moves at MovementSpeed per second regardless of where the
                    // projectile is; at 100 and 0.02 s it moves 2 units per step.
                    m_targetDistance += MovementSpeed * GameTime.Instance.SmoothedDeltaTime();
                    VRWaypointCircuit.RoutePoint route = Gameplay.Instance.GetCircuitPath().GetRoutePoint(m_targetDistance);
                    m_targetPosition = new Vector3(route.position.x, m_targetHeight, route.position.z);

                    //Add a wiggle when tracking.

                    Vector3 newWiggle = route.direction;
                    // Crossing the route direction with up gives a horizontal perpendicular, which
                    // is scaled by the signed width.
                    newWiggle = Vector3.Cross(newWiggle, Vector3.up);
                    newWiggle *= m_targetWidth;
                    m_targetPosition += newWiggle;

                    transform.position = Vector3.Lerp( transform.position, m_targetPosition, 8.0f * GameTime.Instance.SmoothedDeltaTime());
                }
            }
            else
            {
                // Once the target's Player component is disabled, the projectile flies straight at
                // a point 1 unit above the target.
                m_targetPosition = m_targetPlayer.transform.position + new Vector3(0.0f, kHomingHeightOffset, 0.0f);
                float homingSpeed = kBazookaHomingSpeed;

                // During Practice3 the chase is slower and aims 2 units higher.
                if(FTUE.Instance.State == FTUE.FTUEState.Practice3)
                {
                    homingSpeed = 4.0f;
                    m_targetPosition.y += 2.0f;
                }

                // Velocity is cleared so the Rigidbody does not move the object against the manual
                // positioning.
                GetComponent<Rigidbody>().velocity = Vector3.zero;

                transform.position = Vector3.Lerp(transform.position, m_targetPosition, homingSpeed * GameTime.Instance.SmoothedDeltaTime());
            }
        }
        else
        {
            m_targetPosition = m_targetPlayer.transform.position + new Vector3(0.0f, kHomingHeightOffset, 0.0f);
            float homingSpeed = kBazookaHomingSpeed;

            if(FTUE.Instance.State == FTUE.FTUEState.Practice3)
            {
                homingSpeed = 4.0f;
                m_targetPosition.y += 2.0f;
            }

            GetComponent<Rigidbody>().velocity = Vector3.zero;

            transform.position = Vector3.Lerp(transform.position, m_targetPosition, homingSpeed * GameTime.Instance.SmoothedDeltaTime());
        }

        // Skips the rotation when already at the point, since LookRotation needs a non-zero
        // direction.
        if (Mathf.Abs((m_targetPosition - transform.position).sqrMagnitude) > 0)
        {
            Vector3 targetDir = (m_targetPosition - transform.position).normalized;
            transform.rotation = Quaternion.LookRotation(targetDir);
        }

        // Spins 30 degrees per second about the local z axis on top of the look rotation, wrapped
        // to stay below 360.
        m_rollAngle += kRollSpeed * GameTime.Instance.DeltaTime();
        m_rollAngle %= 360.0f;

        Quaternion rot = Quaternion.AngleAxis(-m_rollAngle, new Vector3(0.0f, 0.0f, 1.0f));
        transform.rotation *= rot;

        // While tracking and outside the detection distance, the width eases toward the target's
        // signed offset from the track at its position. Inside that distance the width is frozen.
        if (!m_homing && distanceToCurrentPlayerSquared > PlayerDetectionDistance)
        {
            float distOnTrackForPlayerPosition = Gameplay.Instance.GetCircuitPath().ConvertWaypointDistanceToDistances(m_targetPlayer.PointOnTrack(true));
            VRWaypointCircuit.RoutePoint route = Gameplay.Instance.GetCircuitPath().GetRoutePoint(distOnTrackForPlayerPosition);

            Vector3 trackPos2D = new Vector3(route.position.x, 0,  route.position.z);
            float offTrackWidthDist = (trackPos2D - new Vector3(m_targetPlayer.transform.position.x, 0.0f, m_targetPlayer.transform.position.z)).magnitude;

            Vector3 crossProduct = Vector3.Cross(route.direction, Vector3.up);
            Vector3 trackToPlayer = (new Vector3(m_targetPlayer.transform.position.x, 0.0f, m_targetPlayer.transform.position.z) - trackPos2D);
            trackToPlayer.Normalize();
            float result = Vector3.Dot(crossProduct, trackToPlayer);

            // Uses the same sign rule as SetPlayer, so both widths refer to the same side.
            if (result < 0.0f)
            {
                offTrackWidthDist = -offTrackWidthDist;
            }

            m_targetWidth = Mathf.Lerp(m_targetWidth, offTrackWidthDist, 20.0f * GameTime.Instance.SmoothedDeltaTime());
        }
    }

    /// <summary>
    /// Enter, Stay and Exit all run the same check, so a hit is tested on every physics step while
    /// overlapping.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        DetectedCollision(collider.gameObject);
    }

    private void OnTriggerStay(Collider collider)
    {
        DetectedCollision(collider.gameObject);
    }

    private void OnTriggerExit(Collider collider)
    {
        DetectedCollision(collider.gameObject);
    }

    private void DetectedCollision(GameObject obj)
    {
        // Contacts on other layers are ignored.
        if (obj.layer == 17)  //Player Collision
        {
            Transform parentObj = obj.transform;
            Player detectedPlayer;
            // Climbs to the first Player or the root; only the locked target reacts, and other
            // players are passed through.
            while ((bool)parentObj.parent &&
                  parentObj.GetComponent<Player>() == null)
            {
                parentObj = parentObj.parent;
            }
            detectedPlayer = parentObj.GetComponent<Player>();

            if (m_targetPlayer == detectedPlayer)
            {
                // A shield blocks the reverse effect, but the projectile is still destroyed below.
                if (IsReverseWeapon)
                {
                    if(!detectedPlayer.IsShieldEnabled())
                    {
                        KartController m_KartControllerScript = parentObj.GetComponent<KartController>();
                        if (m_KartControllerScript)
                        {
                            m_KartControllerScript.EnableReverseControls();
                        }
                        detectedPlayer.EnableReverseDisrupt(true);
                    }
                }
                else
                {
                    detectedPlayer.HitByWeapon(Gameplay.HitByType.NormalWeapon);
                }

                if (detectedPlayer.GetPlayerType() == Player.PlayerType.Human && ForceFeedback.Instance)
                {
                    ForceFeedback.Instance.SetFeedback(ForceFeedback.FeedbackType.KartCollision);
                }

                // The impact effect is placed 4 units behind and 1.5 above the hit player's root.
                DestroyMissile(parentObj.gameObject, parentObj.transform.position - parentObj.transform.forward * 4.0f + parentObj.transform.up * 1.5f);
            }
        }
    }

    private void CheckForMine()
    {
        // Checks XZ distance to every registered mine; the first one within 2 units destroys both,
        // and the scan stops.
        System.Collections.Generic.List<Mine_Proximity> mineList = Gameplay.Instance.MineList;

        for (int i = 0; i < mineList.Count; ++i)
        {
            Vector3 pos2D = new Vector3(transform.position.x, 0.0f, transform.position.z);
            Vector3 minePos2D = new Vector3(mineList[i].transform.position.x, 0.0f, mineList[i].transform.position.z);
            float distance = (pos2D - minePos2D).sqrMagnitude;
            if (distance < kMineCollisionDistanceSquared)
            {
                DestroyMissile(null, transform.position);
                mineList[i].DestroyMine();
                break;
            }
        }
    }

    /// <summary>
    /// Clears the target's targeted flag and spawns an impact effect typed Reverse or Missile. It
    /// also plays a cloned impact sound that is destroyed after 3 seconds, then hands this object
    /// back to the pool.
    /// </summary>
    private void DestroyMissile(GameObject obj, Vector3 position)
    {
        if (m_targetPlayer)
        {
            m_targetPlayer.SetBeingTargetted(false);
        }

        Gameplay.Instance.GetWeaponManager().CreateImpactEffect(obj, position, IsReverseWeapon ? WeaponManager.WeaponType.Reverse : WeaponManager.WeaponType.Missile);

        AudioSource impactSound = (AudioSource)UnityEngine.Object.Instantiate(RocketImpactAudio);
        impactSound.name = "WeaponAudioImpact";
        impactSound.transform.position = position;
        impactSound.GetComponent<AudioSource>().Play();
        UnityEngine.Object.Destroy(impactSound.gameObject, 3.0f);

        Gameplay.Instance.GetWeaponManager().RepoolObject(this.gameObject);
    }

    /// <summary>
    /// The target must be non-null, since it is marked as targeted straight away.
    /// </summary>
    public void SetPlayer(Player player, Player target)
    {
        m_player = player;
        m_targetPlayer = target;

        m_targetPlayer.SetBeingTargetted(true);

        RocketLaunchAudio.Play();
        RocketFlightAudio.volume = 0.0f;
        RocketFlightAudio.Play();
        m_flightAudioTargetDistance = 0.0f;

        // The chase starts at the shooter's track position, converted into path distance.
        m_targetDistance = Gameplay.Instance.GetCircuitPath().ConvertWaypointDistanceToDistances(m_player.PointOnTrack(true));
        m_readyForStartDistance = true;

        VRWaypointCircuit.RoutePoint route = Gameplay.Instance.GetCircuitPath().GetRoutePoint(m_targetDistance);
        Vector3 trackPos2D = new Vector3(route.position.x, 0, route.position.z);
        // The initial width is the shooter's distance from the track centre, signed by side; 3
        // units on the negative side gives -3.
        m_targetWidth = (trackPos2D - new Vector3(m_player.transform.position.x, 0.0f, m_player.transform.position.z)).magnitude;

        Vector3 crossProduct = Vector3.Cross(route.direction, Vector3.up);
        Vector3 trackToPlayer = (new Vector3(m_player.transform.position.x, 0.0f, m_player.transform.position.z) - trackPos2D);
        trackToPlayer.Normalize();
        float result = Vector3.Dot(crossProduct, trackToPlayer);

        if (result < 0.0f)
        {
            m_targetWidth = -m_targetWidth;
        }

        //Weapon is a little behind the player to start, so lets move it forward a lot
        m_targetDistance += 10.0f;
    }

    /// <summary>
    /// Shows the current chase point in the editor.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(m_targetPosition, 1.0f);
    }
}
