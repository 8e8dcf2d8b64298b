using UnityEngine;

using System.Collections.Generic;





[RequireComponent (typeof (KartController))]

public class VRCarAIControl : MonoBehaviour {

	public enum BrakeCondition {

		NeverBrake,					// the car simply accelerates at full throttle all the time.

		TargetDirectionDifference,	// the car will brake according to the difference between its current direction and the direction it is trying to go in.

		TargetDistance,				// the car will brake according to the distance to its target.

	}





	[SerializeField] bool driving;		//controls when the AI drives.

	[SerializeField] bool stopWhenTargetReached;	//controls if the AI stops at the end of the route.

	[SerializeField] [Range(0, 1)] float cautiousSpeedFactor = 0.05f;	// percentage of max speed to use when being maximally cautious.

	[SerializeField] [Range(0, 180)] float cautiousMaxAngle = 50f;		// angle of approaching corner to treat as warranting maximum caution.

	[SerializeField] float cautiousMaxDistance = 100f;					// distance at which distance-based cautiousness begins.

	[SerializeField] float cautiousAngularVelocityFactor = 30f;			// how cautious the AI should be when considering its own current angular velocity (i.e. easing off acceleration if spinning).

	[SerializeField] float steerSensitivity = 0.05f;					// how sensitively the AI uses steering input to turn to the desired direction.

	[SerializeField] float accelSensitivity = 0.04f;					// How sensitively the AI uses the accelerator to reach the current desired speed.

	[SerializeField] float brakeSensitivity = 1f;						// How sensitively the AI uses the brake to reach the current desired speed.

	[SerializeField] float AvoidanceDistance = 10f;                     //How far away to start looking for AI chars

	[SerializeField] [Range(0, 1)] public float accelWanderAmount = 0.1f;	// How much the AI wanders from its target position.

	[SerializeField] float accelWanderSpeed = 0.1f;						// How, with it is making its trajectory deviation.

	[SerializeField] BrakeCondition brakeCondition = BrakeCondition.TargetDistance;	// What should the AI consider when accelerating/braking?

	[SerializeField] float reachTargetThreshold = 2f;					// proximity to target to consider we 'reached' it, and stop driving.

	private Transform target;											// Target to drive towards

	private Player m_player;
	private List<Player> m_playerList;
	private Player m_avoidingKart;

	private Vector2 RandomWeaponDelay = new Vector2(0.5f, 4f);
	private float m_weaponTimer = -1f;
	private float m_AIStopTimer = 0f;
	private bool m_recoveryReverse = false;
	private Vector3 m_recoveryPosition;
	private int m_pathIndex = 0;
	private bool m_usingSpeedBoost = false;
	private float m_holdingSpeedBoostTimer = 0f;
	private float m_shieldUseTime = 0f;

	private float randomPerlin;											// Used for offsetting the Perlin noise pattern.
	private KartController carController;								// Reference to the actual car controller we are controlling

	public Vector3 debugTargetPosition = Vector3.zero;
	private Vector3 m_targetAIOffset = Vector3.zero;
	private Vector3 m_avoidanceDirection = Vector3.zero;
	private Vector3 AITestPosition = Vector3.zero;
	private Vector3 AITestDirection = Vector3.zero;

	public Vector3 BreadCrumbOffset { get; set; }

	public int GetAIPathIndex()
	{
		return m_pathIndex;
	}

	public void SetSpeedMultiplier(float mult)
	{
		carController.SetDefaultSpeed(PlayerManager.Instance.GetAIManager().AI.AIStartSpeed);
		carController.MaxSpeed = PlayerManager.Instance.GetAIManager().AI.AIStartSpeed;
		// Maps mult onto the range between AIStartSpeed and top speed. For example, start 20, top
		// 40 and mult 0.5 give 20 + (40 - 20) * 0.5 = 30. MaxSpeed is first reset to AIStartSpeed,
		// so repeated calls do not compound.
		carController.MaxSpeed = ((carController.GetTopSpeed() - carController.GetDefaultSpeed()) * mult) + carController.GetDefaultSpeed();
		carController.SetDefaultSpeed(carController.MaxSpeed);
		
		if(GameSystem.Instance.GetChampionshipMode().ModeInProgress())
		{
			// AISpeedIncrease is treated as a percentage: 10 adds 10% of MaxSpeed, so 30 becomes
			// 33.
			float bonus = GameEntry.Instance.GetLoadedTrack().AISpeedIncrease * 0.01f;
			carController.MaxSpeed += (carController.MaxSpeed * bonus);
		}
	}

	private void Awake()
	{
		// get the car controller
		carController = GetComponent<KartController>();
		// Gives each kart its own Perlin row, so AI karts do not wander in step with each other.
		randomPerlin = Random.value*100;

		// -1 marks "no lane chosen yet". Update then picks the nearest lane on its first driving
		// frame.
		m_pathIndex = -1;

		m_weaponTimer = Random.Range(RandomWeaponDelay.x, RandomWeaponDelay.y);

	}
	
	void Start ()
	{
		m_playerList = PlayerManager.Instance.GetPlayerList();
		m_player = GetComponent<Player>();
		if(WeaponManager.Instance)
		{
			m_player.WeaponType = WeaponManager.Instance.ChooseRandomWeapon(m_player);
		}
	}

	/// <summary>
	/// Picks the lane whose start point (route position 0) is nearest this kart and writes that
	/// lane's direction into direction. minDist is compared against squared distance, so a lane
	/// only counts if it is within 100 units. If none is that close, m_pathIndex stays as it was.
	/// </summary>
	public Vector3 ChooseDestinationPath(ref Vector3 direction)
	{
		float minDist = 10000;
		Vector3 destination = Vector3.zero;
		for(int i = 0; i < (int)VRWaypointCircuit.PathOffsets.Length; i++)
		{
			Vector3 dir = Vector3.zero;
			Vector3 pos = Gameplay.Instance.GetCircuitPath().GetRoutePositionByIndex(0.0f, i, ref dir);

			float sqrMagDistance = (transform.position - pos).sqrMagnitude;
			if(sqrMagDistance < minDist)
			{
				m_pathIndex = i;
				minDist = sqrMagDistance;
				destination = pos;
				direction = dir;
			}

		}
		return destination;
	}

	public void CollidedWithKart(Player otherPlayer)
	{
		Vector3 dir = otherPlayer.transform.position - transform.position;
		dir.Normalize();

		float angle = Vector3.Angle(transform.forward, dir);
		// Only karts in the forward half-space (under 90 degrees) become the avoided kart. A hit
		// from behind leaves the current line unchanged.
		if(angle < 90)
		{
			m_avoidingKart = otherPlayer;
		}
	}

	void Update()
	{
		if (PlayerManager.Instance == null)
		{
			return;
		}

		if (Gameplay.Instance == null)
		{
			return;
		}

		if(!Gameplay.Instance.RaceStarted())
		{
			return;
		}

		if(!m_player.GridTimerIsGo())
		{
			return;
		}

		if (m_player.PlayerFinishState == Player.PlayerFinishedState.InResults)
		{
			return;
		}			

		// Without a network login every kart counts as in game, and AI karts always count.
		bool inGame = NetworkLogin.Instance == null || m_player.GetPlayerType() == Player.PlayerType.AI || m_player.InGame;
		if(!inGame)
		{
			return;
		}

		if (m_player.GetPlayerType () != Player.PlayerType.Human) {
			CheckForReverse ();
		}

		if (m_player.GetPlayerType() == Player.PlayerType.AI)
		{
			if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Game) {
				CheckForWeapons();
				CheckForBoost();
			}
		}

		//All the stuff below is just for AI Cars
		bool check = true;
		if(m_player.GetPlayerType() == Player.PlayerType.Network)
		{
			if(m_player.PlayerFinishState != Player.PlayerFinishedState.None)
			{
				check = true;
			}
			else
			{
				check = false;
			}
		}
		else if(m_player.GetPlayerType () != Player.PlayerType.AI){
			check = false;
		}
		if(!check)
		{
			return;
		}

		if(m_pathIndex == -1)
		{
			Vector3 dir = Vector3.zero;
			Vector3 closestPathWaypoint = ChooseDestinationPath(ref dir);


			// If no lane start was within range, this falls back to lane 1.
			if(m_pathIndex == -1)
			{
				m_pathIndex = 1;
			}
		}
		else if(m_avoidingKart != null)
		{
			Vector3 dir = m_avoidingKart.transform.position- transform.position;
			float angle = Vector3.Angle(transform.forward, dir.normalized);

			// Stops avoiding once the other kart is more than 15 degrees off the nose or more than
			// 5 units away (compared squared).
			if(angle > 15 || dir.sqrMagnitude > 5*5)
			{
				m_avoidingKart = null;
			}
		}
		else
		{

			//Check if anyone else is close and maybe to avoid
			for(int i = 0; i < m_playerList.Count; i++)
			{
				Player otherAI = m_playerList[i];
				if(otherAI != null)
				{
					if(otherAI == m_player)
					{
						continue;
					}

					Vector2 otherPos = new Vector2(otherAI.transform.position.x, otherAI.transform.position.z);
					Vector2 currentPos = new Vector2(transform.position.x, transform.position.z);
					Vector2 dir = otherPos - currentPos;

					if(UpdateAvoidance(otherAI, dir.sqrMagnitude))
					{
					}
				}
			}
		}
	}

	/// <summary>
	/// Detects a kart stuck near zero speed while driving. After the recovery time it reverses
	/// until it has moved away from the stuck spot.
	/// </summary>
	void CheckForReverse()
	{
		if(Gameplay.Instance.RaceStarted() && driving && GetComponent<Rigidbody>().velocity.sqrMagnitude < 0.2f)
		{
			if(!m_recoveryReverse)
			{
				float time = m_player.GetPlayerType() == Player.PlayerType.AI ? PlayerManager.Instance.GetAIManager().AI.AIRecoveryTime : PlayerManager.Instance.GetAIManager().AI.NetworkRecoveryTime;
				// m_AIStopTimer == 0 means "not timing". The first stalled frame stores the
				// current time as the stall start.
				if(m_AIStopTimer == 0)
				{
					m_AIStopTimer += Time.time;
				}
				else
				{
					if(Time.time > m_AIStopTimer + time)
					{
						m_recoveryReverse = true;
						m_recoveryPosition = transform.position;
					}
				}
			}
		}
		else
		{
			if(m_AIStopTimer > 0)
			{
				m_AIStopTimer = 0.0f;
			}
		}
		if(m_recoveryReverse)
		{
			// Compared against squared distance, so recovery ends about 8.7 units (AI) or 10 units
			// (other) from the stuck point.
			float dist = m_player.GetPlayerType() == Player.PlayerType.AI ? 75f: 100f;
			
			float distanceToRecovery = (m_recoveryPosition- transform.position).sqrMagnitude;
			if(distanceToRecovery < dist)
			{
				float mult = -1; 
				// Steers while reversing. The sign comes from which side of the track direction
				// the kart's nose points, so the reverse turns it back toward the track.
				Vector3 dir = Vector3.Cross(m_player.ClosestDirOnTrack, Vector3.up);
				if(Vector3.Dot(dir, transform.forward) < 0)
				{
					mult = -mult;
				}
				carController.Move(mult, -0.5f);
			}
			else
			{
				m_recoveryReverse = false;
			}
			
		}

	}

	void CheckForWeapons()
	{
		if(!m_player.WeaponEnabled())
		{
			return;
		}

		//nitro cannot be activated while reversing
		if(m_player.WeaponType == WeaponManager.WeaponType.Nitro && (carController.IsReversing() || carController.IsImmobilized() || carController.ReverseControlsEnabled()))
		{
			return;
		}


		switch(m_player.WeaponType)
		{
			case WeaponManager.WeaponType.Missile:
			case WeaponManager.WeaponType.Reverse:
			{
				int[] list = new int[8];
				int numList = 0;

				bool self = false;
				int targettedPlayer = 0;

				for(int i = 0; i < m_playerList.Count; i++)
				{
					Player otherPlayer = m_playerList[i];
					if(otherPlayer != null)
					{
						if(otherPlayer == m_player)
						{
							continue;
						}
						// Only karts ahead by more than 0.4 and less than 1.0 track units are
						// candidates.
						if(otherPlayer.PointOnTrack(false) <= m_player.PointOnTrack(false))
						{
							continue;
						}
						if(otherPlayer.PointOnTrack(false) - m_player.PointOnTrack(false) <= 0.4f)
						{
							continue;
						}
						if(otherPlayer.PointOnTrack(false) - m_player.PointOnTrack(false) >= 1.0f)
						{
							continue;
						}
					}
					else
					{
						continue;
					}

					// The timer is decremented once per qualifying target, so several karts in
					// range shorten the delay faster.
					m_weaponTimer -= GameTime.Instance.DeltaTime();
					if(m_weaponTimer <= 0.0f)
					{

						Vector3 dir = otherPlayer.transform.position - transform.position;
						dir.Normalize();

						float angle = Vector3.Angle(transform.forward, dir);
						if(angle < 80)
						{
							list[numList++] = i;
							
							// Index 0 in the player list gets a 75% firing preference when it is a
							// valid target.
							if(i == 0)
							{
								self = true;
							}
						}
					}	
				}
				if(numList > 0)
				{
					if(self && Random.Range(0f, 1f) < 0.75f)
					{
						targettedPlayer = 0;
					}
					else
					{
						targettedPlayer = list[Random.Range(0, numList)];
					}
					Gameplay.Instance.FireWeapon(m_player, m_playerList[targettedPlayer], m_player.WeaponType);
					m_weaponTimer = Random.Range(RandomWeaponDelay.x, RandomWeaponDelay.y);

					// After firing, a new weapon is rolled so the AI always holds something.
					m_player.WeaponType = WeaponManager.Instance.ChooseRandomWeapon(m_player);
				}

				break;
			}
			case WeaponManager.WeaponType.Mine:
			case WeaponManager.WeaponType.Stinger:
			{
				m_weaponTimer -= GameTime.Instance.DeltaTime();
				if(m_weaponTimer <= 0.0f)
				{
					Gameplay.Instance.FireWeapon(m_player, null, GetComponent<Player>().WeaponType);
					m_weaponTimer = Random.Range(RandomWeaponDelay.x, RandomWeaponDelay.y);

					m_player.WeaponType = WeaponManager.Instance.ChooseRandomWeapon(m_player);
				}
				break;
			}

			case WeaponManager.WeaponType.Shield:
			{
				// A nonzero m_shieldUseTime is a pending activation time. The shield fires after a
				// short random delay rather than instantly.
				if(m_shieldUseTime > 0.0f)
				{
					if(GameTime.Instance.CurrentTime() > m_shieldUseTime)
					{
						WeaponManager.Instance.FireShield(m_player, null);
						m_shieldUseTime = 0.0f;
					}
				}
				else
				{
					List<Mine_Proximity> mineList= Gameplay.Instance.MineList;
					for(int i = 0; i < mineList.Count; i++)
					{
						Vector3 mineDir = mineList[i].transform.position - transform.position;               
						float mineDistance = mineDir.sqrMagnitude;
						// 18 is squared distance, roughly 4.2 units. A mine must also be within 15
						// degrees of the nose.
						if(mineDistance < 18.0f)
						{            
							float angle = Vector3.Angle(transform.forward, mineDir.normalized);                
							if(angle < 15)
							{
								if(Random.Range(0f, 1f) < 0.6f)
								{
									m_shieldUseTime = GameTime.Instance.CurrentTime() + Random.Range(0.2f, 0.8f);
								}
								break;
							}
						}
					}

					if(m_player.IsBeingTargetted())
					{
						if(Random.Range(0f, 1f) < 0.6f)
						{
							m_shieldUseTime = GameTime.Instance.CurrentTime() + Random.Range(0.2f, 0.8f);
						}
					}
				}
				break;
			}
			case WeaponManager.WeaponType.Nitro:
			{
				if(carController.IsReversing())
				{
					break;
				}
				for(int i = 0; i < m_playerList.Count; i++)
				{
					Player otherPlayer = m_playerList[i];
					if(otherPlayer != null)
					{
						if(otherPlayer == m_player)
						{
							continue;
						}
						if(otherPlayer.PointOnTrack(false) <= m_player.PointOnTrack(false))
						{
							continue;
						}
						// Nitro fires for the first kart found ahead by between 0.08 and 0.8 track
						// units, and only once per frame because of the break.
						if(otherPlayer.PointOnTrack(false) - m_player.PointOnTrack(false) <= 0.08f)
						{
							continue;
						}
						if(otherPlayer.PointOnTrack(false) - m_player.PointOnTrack(false) >= 0.8f)
						{
							continue;
						}

						WeaponManager.Instance.FireNitro(m_player, null);
						break;
					}
					else
					{
						continue;
					}
				}
				break;
			}

			case WeaponManager.WeaponType.Portal:
			{
				m_weaponTimer -= GameTime.Instance.DeltaTime();
				if(m_weaponTimer <= 0.0f)
				{
					WeaponManager.Instance.FirePortal(m_player, null);
				}
				break;
			}

			case WeaponManager.WeaponType.Bees:
			{
				for(int i = 0; i < m_playerList.Count; i++)
				{
					Player otherPlayer = m_playerList[i];
					if(otherPlayer != null)
					{
						if(otherPlayer == m_player)
						{
							continue;
						}
						if(otherPlayer.PointOnTrack(false) <= m_player.PointOnTrack(false))
						{
							continue;
						}
						if(otherPlayer.PointOnTrack(false) - m_player.PointOnTrack(false) <= 0.08f)
						{
							continue;
						}
						if(otherPlayer.PointOnTrack(false) - m_player.PointOnTrack(false) >= 0.8f)
						{
							continue;
						}

						// There is no break here, so every kart in the window is passed to
						// FireBeehiveWeapon in the same frame.
						WeaponManager.Instance.FireBeehiveWeapon(m_player, otherPlayer);
					}
					else
					{
						continue;
					}
				}

				break;
			}

			case WeaponManager.WeaponType.Shockwave:
			{
				for(int i = 0; i < m_playerList.Count; i++)
				{
					Player otherPlayer = m_playerList[i];
					if(otherPlayer != null)
					{
						if(otherPlayer == m_player)
						{
							continue;
						}

						float distance = (otherPlayer.transform.position - m_player.transform.position).magnitude;

						if(distance < ShockwaveWeapon.MaxDistance)
						{
							// Each kart in range is a separate 50% roll, so several shockwave
							// calls can occur in one frame.
							if(Random.Range(0f, 1f) < 0.5f)
							{
								WeaponManager.Instance.FireShockwave(m_player, otherPlayer);
							}
						}
						
					}
				}

				break;
			}
		}
	}

	void CheckForBoost()
	{
		if(!m_usingSpeedBoost)
		{
			if(carController.IsReversing() || carController.IsImmobilized() || carController.ReverseControlsEnabled())
			{
				return;
			}

			if(m_player.GetSpeedPickupAmount() < 0.1f)
			{
				return;
			}

			// Zero means no hold timer yet. The boost is saved for 8 to 12 seconds, unless a kart
			// 0.4 to 1.0 track units ahead triggers it sooner.
			if(m_holdingSpeedBoostTimer == 0)
			{
				m_holdingSpeedBoostTimer = Time.time + Random.Range(8.0f, 12.0f);
			}
			else
			{
				if(Time.time > m_holdingSpeedBoostTimer)
				{
					m_usingSpeedBoost = true;
				}
			}
			//If picked up check if anyone else is near
			for(int i = 0; i < m_playerList.Count; i++)
			{
				Player otherPlayer = m_playerList[i];
				if(otherPlayer != null)
				{
					if(otherPlayer == m_player)
					{
						continue;
					}
					if(otherPlayer.PointOnTrack(false) <= m_player.PointOnTrack(false))
					{
						continue;
					}
					if(otherPlayer.PointOnTrack(false) - m_player.PointOnTrack(false) <= 0.4f)
					{
						continue;
					}
					if(otherPlayer.PointOnTrack(false) - m_player.PointOnTrack(false) >= 1.0f)
					{
						continue;
					}

					m_usingSpeedBoost = true;
					break;
				}
				else
				{
					continue;
				}
			}
		}
		else
		{
			// The boost stays on until the pickup amount drops below 0.1.
			if(m_player.GetSpeedPickupAmount() < 0.1f)
			{
				m_usingSpeedBoost = false;
				GetComponent<KartController>().EnableSpeedBoost(false, false);
			}
			else
			{
				GetComponent<KartController>().EnableSpeedBoost(true, false);
			}
		}
	}

	void FixedUpdate()
	{
		if (m_player && m_player.GetPlayerType () == Player.PlayerType.Human)
		{
			return;
		}
		if(!Gameplay.Instance)
		{
			return;
		}
		if (m_player.PlayerFinishState == Player.PlayerFinishedState.InResults)
		{
			driving = false;
			return;
		}
		// now it's time to decide if we should be slowing down...
		if (target == null || !driving)
		{
			// Car should not be moving,
			// use handbrake to stop
			if(m_player.GetPlayerType() == Player.PlayerType.Network || m_player.GetPlayerType () == Player.PlayerType.Network_Debug){
				// Network karts are hard-stopped. Others brake in proportion to their speed,
				// clamped to the range -1 to 1.
				carController.GetComponent<Rigidbody>().velocity = Vector3.zero;
			}
			float accel = Mathf.Clamp(-carController.CurrentSpeed, -1, 1);
			carController.Move(0, accel);
		}
		else
		{
			// figure out the detail of what to consider when seeing if we should be accelerating or braking.
			Vector3 carDirection = transform.forward;
			// Below 10% of MaxSpeed the velocity direction is unreliable, so the transform's
			// forward is used instead.
			if (GetComponent<Rigidbody>().velocity.magnitude > carController.MaxSpeed * 0.1f)
			{
				carDirection = GetComponent<Rigidbody>().velocity;
			}

			float desiredSpeed = carController.MaxSpeed;
			switch (brakeCondition)
			{
				case BrakeCondition.TargetDirectionDifference:
				{
					// The car will brake according to the angle that it
					// needs to change direction to reach its target.
					// This will result in the car braking for corners.

					float approachingCornerAngle = Vector3.Angle(target.forward, carDirection);

					float spinningAngle = GetComponent<Rigidbody>().angularVelocity.magnitude*cautiousAngularVelocityFactor;

					// If it's different to our current angular velocity,
					// we'll be using whichever is higher.

					// Work out the cautiousness and multiply that by the corner angle.

					float cautiousnessRequired = Mathf.InverseLerp (0, cautiousMaxAngle, Mathf.Max (spinningAngle, approachingCornerAngle));

					desiredSpeed = Mathf.Lerp (carController.MaxSpeed, carController.MaxSpeed * cautiousSpeedFactor, cautiousnessRequired);
					break;
				}
				case BrakeCondition.TargetDistance:
				{
					// The car will brake according to the distance
					// to its target. This will give much later braking

					Vector3 directionToTarget = target.position - transform.position;

					// Caution rises linearly from 0 at cautiousMaxDistance to 1 at the target.
					// With a max of 100, a target 25 away gives 0.75.
					float targetDistanceRequired = Mathf.InverseLerp(cautiousMaxDistance, 0.0f, directionToTarget.magnitude);
					float highestCauttiousness = Mathf.Max(targetDistanceRequired, targetDistanceRequired);

					// Spin caution uses the same angle scale as corner caution. For example, 1
					// rad/s * 30 = 30, and 30 / 50 = 0.6.
					float spinningAngle = GetComponent<Rigidbody>().angularVelocity.magnitude * cautiousAngularVelocityFactor;

					float cautiousnessRequired = Mathf.Max(Mathf.InverseLerp(0, cautiousMaxAngle, spinningAngle), highestCauttiousness);
					desiredSpeed = Mathf.Lerp (carController.MaxSpeed, carController.MaxSpeed * cautiousSpeedFactor, cautiousnessRequired);

					break;
				}

				case BrakeCondition.NeverBrake:
				{
					desiredSpeed = carController.MaxSpeed;
					break;
				}
			}

			// Evaluate the output for throttle/brake
			// We use a really simple sensitivity parameter to control the tuning.
			Vector3 target_Position = target.position;

			Vector3 vOffset = Vector3.zero;

			if(m_player.GetPlayerType() == Player.PlayerType.Network || m_player.GetPlayerType() == Player.PlayerType.Network_Debug){
				// Network karts aim at the precomputed BreadCrumbOffset position and skip lane and
				// avoidance offsets.
				target_Position = BreadCrumbOffset; //Temporarily remove offset, it's calculated and setup already
			}
			else{
				vOffset = target.right * Gameplay.Instance.GetCircuitPath().GetDistanceFromCentre(m_pathIndex);
			
				if(m_avoidingKart)
				{
					float leftright = Vector3.Angle(m_avoidingKart.transform.position, transform.position);
					// An angle between the two position vectors (measured from the world origin)
					// is never negative, so the offset always shifts +0.28 along target.right.
					if(leftright > 0)
					{
						vOffset += target.right * 0.28f;
					}
					else
					{
						vOffset -= target.right * 0.28f;
					}
				}

				// A zero offset is treated as uninitialised and snaps straight to the lane offset.
				// After that it eases toward it, faster (5 instead of 2) while avoiding.
				if(m_targetAIOffset.sqrMagnitude == 0)
				{
					m_targetAIOffset = vOffset;
				}
				else
				{
					m_targetAIOffset = Vector3.Lerp(m_targetAIOffset, vOffset, (m_avoidingKart ? 5.0f : 2.0f) * GameTime.Instance.DeltaTime());
				}
				target_Position = target_Position + m_targetAIOffset;
			}

			if(m_player.GetPlayerType() == Player.PlayerType.AI || (m_player.GetPlayerType() == Player.PlayerType.Network && m_player.PlayerFinishState != Player.PlayerFinishedState.None))
			{
				VRWaypointCircuit.RoutePoint routePoint = GetComponent<VRWaypointProgressTracker>().GetCurrentPositionOnSpline();
				// This is the kart's spline position shifted by lane offset. UpdateAvoidance and
				// IsNewPathClear measure from here.
				AITestPosition = routePoint.position + vOffset;
				AITestDirection = routePoint.direction;
			}

			debugTargetPosition = target_Position;

			float accelOrBrake;

			if(desiredSpeed < carController.CurrentSpeed)
			{
				accelOrBrake = brakeSensitivity;
			}
			else
			{
				accelOrBrake = accelSensitivity;
			}
			if(!m_recoveryReverse)
			{
				// The throttle value is proportional to the speed error. At accelSensitivity 0.04,
				// a shortfall of 25 gives full throttle, and brakeSensitivity 1 brakes hard on any
				// overspeed.
				float accelBrakeValue = Mathf.Clamp((desiredSpeed - carController.CurrentSpeed) * accelOrBrake, -1f, 1f);

				// Add acceleration 'wander' for AI drivers, which makes them a bit more interesting.
				if(m_player.GetPlayerType () == Player.PlayerType.AI){
					// The scale factor stays between 1 - accelWanderAmount and 1. With 0.1 it is
					// between 0.9 and 1.0, so wander only ever reduces throttle.
					accelBrakeValue *= (1f - accelWanderAmount) + (Mathf.PerlinNoise(Time.time * accelWanderSpeed, randomPerlin) * accelWanderAmount);
				}

				Vector3 localTarget = transform.InverseTransformPoint(target_Position);	//Car Space
				float targetAngle = Mathf.Atan2(localTarget.x, localTarget.z) * Mathf.Rad2Deg;

				// The steering sign flips when reversing, so the kart still turns toward the
				// target.
				float steer = Mathf.Clamp(targetAngle * steerSensitivity, -1, 1) * Mathf.Sign(carController.CurrentSpeed);
				if(m_avoidingKart && carController.CurrentSpeed > 25.0f)
				{
					// This is beyond the normal range of -1 to 1, forcing hard braking behind an
					// avoided kart above speed 25.
					accelBrakeValue = -5.0f;
				}
				carController.Move(steer, accelBrakeValue);

				if(m_player.GetPlayerType() == Player.PlayerType.Network || m_player.GetPlayerType() == Player.PlayerType.Network_Debug)
				{
					if(localTarget.magnitude < 4)
					{
						driving = false;
					}
				}

				// finally, if we are configured to stop when we reach the target (and we've reached it) then 
				// switch off the driving flag:
				if(stopWhenTargetReached && localTarget.magnitude < reachTargetThreshold) {
					driving = false;
				}
			}

		}
	}

	/// <summary>
	/// distance is squared. Returns true only when a lane change was attempted. It also may set
	/// m_avoidingKart.
	/// </summary>
	bool UpdateAvoidance(Player otherAI, float distance)
	{
		if(distance > (AvoidanceDistance * AvoidanceDistance))
		{
			return false;
		}

		//Check if AI is in front of me, and if so move me -> Also check if I'm in front of them
		Vector3 dir = otherAI.transform.position - AITestPosition;
		dir.Normalize();
		float angle = Vector3.Angle(AITestDirection, dir);

		Vector3 dir2 = otherAI.transform.position - transform.position;
		dir2.Normalize();
		float angle2 = Vector3.Angle(transform.forward, dir2);

		if(otherAI.GetPlayerType() == Player.PlayerType.Human)
		{
			// 25 is squared, so any Local kart within 5 units, or within 15 degrees of the nose,
			// triggers avoidance.
			if(angle2 < 15.0f  || distance < 25.0f)
			{
				if(m_avoidingKart == null)
				{
					m_avoidingKart = otherAI;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;   //no need for avoidance at the moment
			}
		}
		else
		{
			if(angle > 90)
			{
				return false;
			}

			if(distance < 25 && m_avoidingKart == null)
			{
				m_avoidingKart = otherAI;
			}

			// Lane changes are skipped when slower than 15 or when the other kart is in a
			// different lane.
			if(carController.CurrentSpeed < 15.0f || otherAI.GetComponent<VRCarAIControl>().GetAIPathIndex() != m_pathIndex)
			{
				return false;
			}
		}

		if(m_pathIndex == 0)
		{
			if(IsNewPathClear(1))
			{
				m_pathIndex = 1;
			}
		}
		else if(m_pathIndex == Gameplay.Instance.GetCircuitPath().GetNumAIPaths() - 1)
		{             
			// On the last lane, the kart steps inward. If the current lane is still blocked, it
			// steps once more, but only into a clear lane.
			if(IsNewPathClear(m_pathIndex - 1))
			{
				m_pathIndex--;
			}
			
			if(!IsNewPathClear(m_pathIndex) && IsNewPathClear(m_pathIndex - 1))
			{                            
				m_pathIndex--;
			}                        
		}
		else
		{
			// Middle lanes try one side at random first, then the other.
			if(Random.Range(0f, 1f) < 0.5f)
			{
				if(IsNewPathClear(m_pathIndex+1))
				{
					m_pathIndex++;
				}
				else if(IsNewPathClear(m_pathIndex-1))
				{
					m_pathIndex--;
				}
			}
			else
			{
				if(IsNewPathClear(m_pathIndex-1))
				{
					m_pathIndex--;
				}
				else if(IsNewPathClear(m_pathIndex+1))
				{
					m_pathIndex++;
				}
			}

		}
		return true;

	}
    
	/// <summary>
	/// A lane counts as blocked if any other kart in it is within 6 units (XZ plane) of
	/// AITestPosition. Every other player is assumed to have a VRCarAIControl.
	/// </summary>
	bool IsNewPathClear(int pathIndex)
	{
		//Check if AI is near the path index provided
		for(int i = 0; i < m_playerList.Count; i++)
		{
			Player otherPlayer = m_playerList[i];
			if(otherPlayer != null)
			{
				if(otherPlayer == m_player)
				{
					continue;
				}

				if(otherPlayer.GetComponent<VRCarAIControl>().GetAIPathIndex() == pathIndex)
				{
					Vector2 otherPos = new Vector2(otherPlayer.transform.position.x, otherPlayer.transform.position.z);
					Vector2 currentPos = new Vector2(AITestPosition.x, AITestPosition.z);
					Vector2 dir = otherPos - currentPos;
					
					if(dir.sqrMagnitude < (6.0f*6.0f))
					{
						return false;
					}
				}
			}
		}
		return true;
	}
	
	public void SetTarget(Transform target)
	{
		this.target = target;
		driving = true;
	}

	void OnDrawGizmos()
	{
		Gizmos.DrawLine(transform.position, debugTargetPosition);
		Gizmos.DrawSphere(debugTargetPosition, 1);

		Gizmos.color = Color.red;
		Gizmos.DrawSphere(AITestPosition, 1);
	}
}
