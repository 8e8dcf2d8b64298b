/*
 * Runs the local human player's aiming and firing every frame with two states: it waits for the
 * weapon input, then tracks a target until the input is released and fires through WeaponManager.
 * The target is found by a raycast from the current camera. For Missile, Reverse, Bombhead and
 * Bees, a reticule floats in front of the camera. It swings toward a locked player's bearing,
 * grows and changes colour on a valid lock, and fades when the aim or the kart's heading against
 * the track is off. Shockwave is triggered by a controller flick, not a button. The positioning
 * step writes the lock fields, and the reticule step reads them later in the same Update.
 */
using UnityEngine;


public class WeaponControl : MonoBehaviour
{

    /// <summary>
    /// None waits for the weapon input; ReadyToFire re-checks the target each frame until the input
    /// is released, then returns to None.
    /// </summary>
    private enum WeaponState
    {
        None,
        ReadyToFire
    }

    [SerializeField] private Player Player = null;
    [SerializeField] private GameObject ReticuleObject = null;

    [SerializeField] private Color NoTargetColour = Color.red;
    [SerializeField] private Color TargetColour = Color.green;

    /// <summary>
    /// Used by UpdateReticule in both placement modes as the distance from the camera position.
    /// </summary>
    [SerializeField] private float TargetZOffset = 1.6f; //Distance away from the camera
    [SerializeField] private float TargetLockExtraSize = 0.2f; //Extra on top of the original scale, to add valid size target lock
    [SerializeField] private float TargetLockSizeSpeed = 6.0f; //How quick the reticule scales
    [SerializeField] private float InvalidAngleX = 12.0f; //This works both ways for up and down
    [SerializeField] private float InvalidAngleY = 45.0f; //This works both ways for left and right
    /// <summary>
    /// Seconds a lock survives after the ray stops hitting the player, so a brief miss does not
    /// drop the target.
    /// </summary>
    [SerializeField] private float StickyTimerDuration = 0.4f;
    [SerializeField] private float TargetLerpSpeed = 18.0f; //How quickly it follows the position

    /// <summary>
    /// Alpha written into the reticule colour; eased toward 0 while the angle is invalid and toward
    /// 1 otherwise, at rate 6 times delta time.
    /// </summary>
    private float m_targetAlpha = 1.0f;

    

    private WeaponState m_weaponState = WeaponState.None;

    /// <summary>
    /// m_mainPlayer is filled once from the human player and reused; m_targetPlayer is the current
    /// lock and may be null.
    /// </summary>
    private Player m_targetPlayer = null, m_mainPlayer = null;
    /// <summary>
    /// Base uniform scale, read from the reticule's x scale; it is the reset value on press and the
    /// goal when there is no valid lock.
    /// </summary>
    private float m_originalScale = 0.0f;

    private bool m_invalidAngle = false;
    private bool m_useStickyPosition = false;
    /// <summary>
    /// Absolute Time.time deadline, not a countdown.
    /// </summary>
    private float m_stickyTimer;
    /// <summary>
    /// Ray length for Bees only; every other weapon casts with an infinite length.
    /// </summary>
    private float tempDist = 30.0f;

    /// <summary>
    /// Latches true once controller acceleration passes the Shockwave threshold, and stays true
    /// until the positioning step consumes it.
    /// </summary>
    private bool m_lastFlickMagnitude = false;

    void Awake()
    {
    }

    void Start()
    {
        m_stickyTimer = 0f;
        // Assumes the reticule is uniformly scaled, since only x is read.
        m_originalScale = ReticuleObject.transform.localScale.x;
        ReticuleObject.gameObject.SetActive(false);
    }

    void Update()
    {
        Player player = null;
        // Nothing runs until a PlayerManager exists, a human player is found and that player's
        // weapon is enabled.
        if (PlayerManager.Instance == null || !PlayerManager.Instance.GetHumanPlayer(ref player) || !player.WeaponEnabled())
        {
            return;
        }

        if (!m_mainPlayer)
        {
            m_mainPlayer = player;
        }

        // While the dashboard is scrolling weapons, the state machine pauses and the reticule
        // keeps its current visibility.
        if(m_mainPlayer.GetComponent<KartDashboard>().ScrollingWeapon())
        {
            return;
        }

        // A running weapon-type timer hides the reticule and pauses the state machine.
        if(m_mainPlayer.WeaponTypeTimer > 0.0f)
        {
            if(ReticuleObject.activeSelf)
            {
                ReticuleObject.SetActive(false);
            }
            return;
        }

        if (ResultsManager.Instance != null && ResultsManager.Instance.ResultsActive())
        {
            ReticuleObject.SetActive(false);
            return;
        }

		// Weapons without aiming never show the reticule, but they still go through the state
		// machine so they fire on release.
		if (m_mainPlayer.WeaponType != WeaponManager.WeaponType.Missile && 
			m_mainPlayer.WeaponType != WeaponManager.WeaponType.Reverse && 
			m_mainPlayer.WeaponType != WeaponManager.WeaponType.Bombhead &&
			m_mainPlayer.WeaponType != WeaponManager.WeaponType.Bees)
        {
            if(ReticuleObject.activeSelf)
            {
                ReticuleObject.SetActive(false);
            }
        }

        // Only sampled while not latched, so one flick is held until UpdateWeaponPositioning
        // clears it.
        if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Shockwave && !m_lastFlickMagnitude)
        {
            Vector3 controllerMagnitude = Merge.MSDK.Instance.GetController(0).cData.LinearAcceleration;
            m_lastFlickMagnitude = controllerMagnitude.magnitude > ShockwaveWeapon.ControllerFlickAmount;
        }

        switch (m_weaponState)
        {
            case WeaponState.None:
            {
                UpdateWeaponStart();
                break;
            }
            case WeaponState.ReadyToFire:
            {
                UpdateWeaponPositioning();
                break;
            }
        }

        // Runs after the state step, so the reticule uses this frame's sticky flag and target.
        if (ReticuleObject.activeInHierarchy)
        {
            UpdateReticule();
        }
    }

    /// <summary>
    /// Places the reticule. Without a lock it sits TargetZOffset ahead of the camera, 1.6 units at
    /// the default. With a lock it measures the signed yaw between the kart's forward and the
    /// direction to the target. It turns the forward by that yaw around world up and places the
    /// point TargetZOffset along it from the camera.
    /// </summary>
    private void UpdateReticule()
    {
        Vector3 newPosition;
        if (m_useStickyPosition == false)
        {
            var cameraMain = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0];

            var cameraTransform = cameraMain.transform;
            newPosition = cameraTransform.position;
            newPosition += cameraTransform.forward * TargetZOffset;
        }
        else
        {
            // Needs m_targetPlayer set. The positioning step clears the sticky flag whenever it
            // clears the target.
            Vector3 playerToTarget = (m_targetPlayer.transform.position - Player.transform.position).normalized;
            Vector3 cameraPos = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.position;
            Vector3 playerForward = Player.transform.forward;
            float angle = Vector3.Angle(playerForward, playerToTarget);
            newPosition = cameraPos;

            // Vector3.Angle is unsigned (0 to 180), so the sign of this dot product decides which
            // way to rotate the forward vector.
            Vector3 crossProduct = Vector3.Cross(playerToTarget, Vector3.up);
            float result = Vector3.Dot(crossProduct, playerForward);
            if (result < 0)
            {
                angle = -angle;
            }

            Quaternion rot = Quaternion.AngleAxis(angle, Vector3.up);
            Vector3 localPosition = (rot * playerForward);
            newPosition += localPosition * TargetZOffset;
        }

        // Moves the reticule a fraction of the gap each frame. At 18 and 0.016 s the fraction is
        // about 0.29; Lerp clamps the fraction at 1, so long frames snap.
        ReticuleObject.transform.position = Vector3.Lerp(ReticuleObject.transform.position, newPosition, TargetLerpSpeed * GameTime.Instance.DeltaTime());
        // Keeps the reticule facing along the camera's view direction.
        ReticuleObject.transform.rotation = Quaternion.LookRotation(CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.forward);
    }

    /// <summary>
    /// On press, Bombhead in BombHeadMode fires at once. Aiming weapons reset and show the
    /// reticule. All other weapons move to ReadyToFire.
    /// </summary>
    private void UpdateWeaponStart()
    {
        bool weaponButtonPressed = false;
        if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Shockwave)
        {
            weaponButtonPressed = m_lastFlickMagnitude;
        }
        else
        {
            weaponButtonPressed = InputRemapper.Instance.GetButton("Weapon");
        }

        if (weaponButtonPressed)
        {
            // Returning here leaves the state at None, so this mode has no release step.
            if(m_mainPlayer.WeaponType == WeaponManager.WeaponType.Bombhead && GameSystem.Instance.BombHeadMode)
            {
                WeaponManager.Instance.Firebomb(Player, m_targetPlayer);
                return;
            }

            if(m_mainPlayer.WeaponType == WeaponManager.WeaponType.Missile ||
				m_mainPlayer.WeaponType == WeaponManager.WeaponType.Reverse ||
				m_mainPlayer.WeaponType == WeaponManager.WeaponType.Bombhead ||
				m_mainPlayer.WeaponType == WeaponManager.WeaponType.Bees)
            {
                ReticuleObject.transform.localScale = new Vector3(m_originalScale, m_originalScale, m_originalScale);
                ReticuleObject.SetActive(true);
            }
            m_weaponState = WeaponState.ReadyToFire;
        }
    }

    /// <summary>
    /// Refreshes the lock and applies the sticky timer. It then either fires on release or updates
    /// the reticule's validity, colour and scale while the input is held.
    /// </summary>
    private void UpdateWeaponPositioning()
    {
        Player newTargetPlayer = null;
        float rayDistance = Mathf.Infinity;

        if(m_mainPlayer.WeaponType == WeaponManager.WeaponType.Bees)
        {
            rayDistance = tempDist;
        }

        FindTarget(ref newTargetPlayer, rayDistance);

        if (newTargetPlayer != null)
        {
            //Player is in the ray!
            m_useStickyPosition = true;
            // Example: a hit at time 10.0 sets the deadline to 10.4. A miss at 10.3 keeps the old
            // target, while a miss at 10.5 drops it.
            m_stickyTimer = Time.time + StickyTimerDuration;
            m_targetPlayer = newTargetPlayer;
        }
        else
        {
            //No player
            if (Time.time > m_stickyTimer)
            {
                m_useStickyPosition = false;
                m_targetPlayer = null;
            }
            else
            {
                m_useStickyPosition = true;
            }
        }

        // When ProfileManager's FTUE is 1, the reticule is forced to camera-forward placement, but
        // the lock still decides firing.
        if (ProfileManager.Instance.FTUE == 1)
        {
            m_useStickyPosition = false;
        }

        bool weaponButtonReleased = false;
        // Reaching this state with Shockwave means a flick was latched, so it fires now and clears
        // the latch; the next shot needs a new flick.
        if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Shockwave)
        {
            weaponButtonReleased = true;
            m_lastFlickMagnitude = false;
        }
        else
        {
            weaponButtonReleased = InputRemapper.Instance.GetButtonUp("Weapon");
        }

        // Aiming weapons fire only with a valid angle and a target, and hide the reticule either
        // way. Other weapons fire unconditionally and pass the current target, which may be null.
        if (weaponButtonReleased)
        {
            if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Missile)
            {
                if (m_invalidAngle == false && m_targetPlayer != null)
                {
                    WeaponManager.Instance.FireMissile(Player, m_targetPlayer);
                }

                ReticuleObject.SetActive(false);
            }
			else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Reverse)
			{
				if (m_invalidAngle == false && m_targetPlayer != null)
				{
					WeaponManager.Instance.FireReverse(Player, m_targetPlayer);
				}

				ReticuleObject.SetActive(false);
			}
			else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Bombhead)
			{
				if (m_invalidAngle == false && m_targetPlayer != null)
				{
					WeaponManager.Instance.Firebomb(Player, m_targetPlayer);
				}

				ReticuleObject.SetActive(false);
			}
            else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Mine)
            {
                WeaponManager.Instance.FireMine(Player, m_targetPlayer);
            }
            else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Stinger)
            {
                WeaponManager.Instance.FireStinger(Player, m_targetPlayer);
            }
			else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Toxic)
			{
				WeaponManager.Instance.FireToxic(Player, m_targetPlayer);
			}
            else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Shield)
            {
                WeaponManager.Instance.FireShield(Player, m_targetPlayer);
            }
            else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Nitro)
            {
                WeaponManager.Instance.FireNitro(Player, m_targetPlayer);
            }
            else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Portal)
            {
                WeaponManager.Instance.FirePortal(Player, m_targetPlayer);
            }
            else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Shockwave)
            {
                WeaponManager.Instance.FireShockwave(Player, m_targetPlayer);
            }   
            else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Bees)
            {
                if (m_invalidAngle == false && m_targetPlayer != null)
                {
                    WeaponManager.Instance.FireBeehiveWeapon(Player, m_targetPlayer);
                }

                ReticuleObject.SetActive(false);
            }
            // Any release, fired or not, returns to waiting for the next press.
            m_weaponState = WeaponState.None;
        }
        else if (m_mainPlayer.WeaponType == WeaponManager.WeaponType.Missile ||
				 m_mainPlayer.WeaponType == WeaponManager.WeaponType.Reverse ||
				 m_mainPlayer.WeaponType == WeaponManager.WeaponType.Bombhead ||
                 m_mainPlayer.WeaponType == WeaponManager.WeaponType.Bees)
        {
            float goalScale = m_originalScale;

            // Euler angles come back in 0 to 360, so values over 180 are folded to a magnitude;
            // 350 becomes 10.
            float anglex = ReticuleObject.transform.localEulerAngles.x;
            if (anglex > 180)
            {
                anglex = 360 - anglex;
            }

            float angley = ReticuleObject.transform.localEulerAngles.y;
            if (angley > 180)
            {
                angley = 360 - angley;
            }

            // With the defaults, aim is invalid beyond 12 degrees of pitch or 45 of yaw.
            m_invalidAngle = anglex > InvalidAngleX || angley > InvalidAngleY;

            // The aim is also invalid when the kart's heading is more than 25 degrees off the
            // track direction at its position.
            float trackDistance = Gameplay.Instance.GetCircuitPath().ConvertWaypointDistanceToDistances(Player.PointOnTrack(false));
            VRWaypointCircuit.RoutePoint trackPoint = Gameplay.Instance.GetCircuitPath().GetRoutePoint(trackDistance);
            m_invalidAngle |= Vector3.Angle(trackPoint.direction, Player.transform.forward) > 25;
            
            if(m_invalidAngle)
            {
                m_targetAlpha = Mathf.Lerp(m_targetAlpha, 0.0f, 6.0f * GameTime.Instance.DeltaTime());
            }
            else
            {
                m_targetAlpha = Mathf.Lerp(m_targetAlpha, 1.0f, 6.0f * GameTime.Instance.DeltaTime());
            }

            // A valid lock targets base scale plus TargetLockExtraSize (1 becomes 1.2) and the
            // target colour; otherwise the base scale and the no-target colour are used.
            if (m_invalidAngle == false && m_targetPlayer != null)
            {
                goalScale = m_originalScale + TargetLockExtraSize;
                ReticuleObject.renderer.material.color = new Color(TargetColour.r, TargetColour.g, TargetColour.b, m_targetAlpha);
            }
            else
            {
                ReticuleObject.renderer.material.color = new Color(NoTargetColour.r, NoTargetColour.g, NoTargetColour.b, m_targetAlpha);
            }

            // Each axis is eased toward goalScale at TargetLockSizeSpeed times delta time.
            Vector3 newScale = ReticuleObject.transform.localScale;
            newScale.x = Mathf.Lerp(ReticuleObject.transform.localScale.x, goalScale, TargetLockSizeSpeed * GameTime.Instance.DeltaTime());
            newScale.y = Mathf.Lerp(ReticuleObject.transform.localScale.y, goalScale, TargetLockSizeSpeed * GameTime.Instance.DeltaTime());
            newScale.z = Mathf.Lerp(ReticuleObject.transform.localScale.z, goalScale, TargetLockSizeSpeed * GameTime.Instance.DeltaTime());
            ReticuleObject.transform.localScale = newScale;
        }
    }

    //Method for finding the target that is being looked at by the player
    private Vector3 FindTarget(ref Player player, float rayLength)
    {
        // Casts from the camera against the TargetCollision and RaceScenery layers. It then walks
        // up from the nearest hit until it finds a Player. Scenery in front therefore blocks a
        // lock and yields null, as does a miss; the hit point or zero is returned.
        RaycastHit hit;
        var camera = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0];
        var cameraTransform = camera.transform;
        Ray ray = new Ray(cameraTransform.position, cameraTransform.forward);
        if (Physics.Raycast(ray, out hit, rayLength, LayerMask.GetMask("TargetCollision", "RaceScenery")))
        {
            Transform parent = hit.collider.gameObject.transform;

            while (parent != null && parent.gameObject.GetComponent<Player>() == null)
            {
                parent = parent.parent;
            }

            if (parent != null)
            {
                player = parent.gameObject.GetComponent<Player>();
                return hit.point;
            }
        }

        player = null;
        return Vector3.zero;
    }
}
