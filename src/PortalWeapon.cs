/*
 * Raises an entrance portal and an exit portal on the track just ahead of the owner, and moves the
 * owner forward along the circuit when TeleportPlayer is called. InitWeapon places the entrance
 * 0.4 track units ahead and the exit PortalDistance beyond it. Update then moves both portals by
 * one shared vertical offset: Rise lifts them from 2 below to level, and Lower sinks them back and
 * repools the object. Once the owner's track point passes the entrance by 0.1, teleported or not,
 * the portals start lowering.
 */
using UnityEngine;

public class PortalWeapon : MonoBehaviour 
{
	private const float EntranceSpeed = 4;
	private const float ExitSpeed = 2;
	private const float PortalYOffset = 2;
	private const float PortalDistance = 10.2f;
	[SerializeField]
	private GameObject PortalObjectEntrance;
	[SerializeField]
	private GameObject PortalObjectExit;

	private Player m_player;
	private VRWaypointCircuit.RoutePoint m_entrancePosition;
	private VRWaypointCircuit.RoutePoint m_exitPosition;
	private float m_YOffset;

	private enum TeleportState
	{
		None,
		Rise,
		WaitForTeleport,
		Teleported,
		Lower
	}
	private TeleportState m_teleportState;

	private float m_portalEntrancePoint;

	public void SetPlayer(Player player)
	{
		m_player = player;
		InitWeapon();
	}

	public Player GetParent()
	{
		return m_player;
	}

	public bool TeleportAvailable()
	{
		// Relies on enum order: None, Rise and WaitForTeleport allow a teleport, while Teleported
		// and Lower don't.
		return m_teleportState <= TeleportState.WaitForTeleport;
	}

	public void TeleportPlayer()
	{
		// The exit target is PortalDistance plus 0.2 track units ahead of the owner's current
		// point, converted to circuit distance before looking up the route point.
		float teleportRacerDistance = Gameplay.Instance.GetCircuitPath().ConvertWaypointDistanceToDistances
			(m_player.PointOnTrack(false) + PortalDistance + 0.2f);

		VRWaypointCircuit.RoutePoint racerExitPoint = Gameplay.Instance.GetCircuitPath().GetRoutePoint(teleportRacerDistance);

		// Only x and z come from the route point and the owner keeps its height; it then faces
		// along the track at speed 10.
		m_player.transform.position = new Vector3(racerExitPoint.position.x, m_player.transform.position.y, racerExitPoint.position.z);
		m_player.transform.forward = racerExitPoint.direction;
		m_player.transform.GetComponent<Rigidbody>().velocity = m_player.transform.forward * 10;
		m_teleportState = TeleportState.Teleported;
		// The waypoint is refreshed because the position jumped rather than being driven.
		m_player.UpdateCurrentWayPoint();
	}

	// Use this for initialization
	void Start () 
	{
	}

	void InitWeapon()
	{
		m_portalEntrancePoint = m_player.PointOnTrack(false) + 0.4f;
		float entranceDist = Gameplay.Instance.GetCircuitPath().ConvertWaypointDistanceToDistances(m_portalEntrancePoint);
		m_entrancePosition = Gameplay.Instance.GetCircuitPath().GetRoutePoint(entranceDist);
		m_entrancePosition.position = new Vector3(m_entrancePosition.position.x, m_entrancePosition.position.y, m_entrancePosition.position.z);
		float exitDist = Gameplay.Instance.GetCircuitPath().ConvertWaypointDistanceToDistances(m_portalEntrancePoint + PortalDistance);
		m_exitPosition = Gameplay.Instance.GetCircuitPath().GetRoutePoint(exitDist);
		m_exitPosition.position = new Vector3(m_exitPosition.position.x, m_exitPosition.position.y, m_exitPosition.position.z);

		// Portals start fully sunk, PortalYOffset below their track points.
		m_YOffset = -PortalYOffset;
		m_teleportState = TeleportState.Rise;
	}
	
	// Update is called once per frame
	void Update () 
	{
		switch(m_teleportState)
		{
		case TeleportState.None:
		case TeleportState.WaitForTeleport:
		case TeleportState.Teleported:
			break;
		case TeleportState.Rise:
			if(m_YOffset < 0)
			{
				m_YOffset += EntranceSpeed * GameTime.Instance.DeltaTime();
				// Overshoot is clamped to zero in the frame it passes, and only then does the
				// state become WaitForTeleport.
				if(m_YOffset > 0)
				{
					m_YOffset = 0;
					m_teleportState = TeleportState.WaitForTeleport;
				}
			}
			break;
		case TeleportState.Lower:
			if(m_YOffset > -PortalYOffset)
			{
				m_YOffset -= ExitSpeed * GameTime.Instance.DeltaTime();
				if(m_YOffset <= -PortalYOffset)
				{
					m_YOffset = -PortalYOffset;
					// Returning skips the portal positioning below, since the object has just been
					// repooled.
					WeaponManager.Instance.RepoolObject(gameObject);

					return;
				}
			}
			break;
		}

		if(m_teleportState != TeleportState.None && m_teleportState != TeleportState.Lower && m_player.PointOnTrack(false) > m_portalEntrancePoint + 0.1f) 
		{
			m_teleportState = TeleportState.Lower;
		}

		PortalObjectEntrance.transform.position = new Vector3(m_entrancePosition.position.x, m_entrancePosition.position.y + m_YOffset, m_entrancePosition.position.z);
		PortalObjectEntrance.transform.forward = m_entrancePosition.direction;

		PortalObjectExit.transform.position = new Vector3(m_exitPosition.position.x, m_exitPosition.position.y + m_YOffset, m_exitPosition.position.z);
		PortalObjectExit.transform.forward = m_exitPosition.direction;
	}
}
