/*
 * Drops a hive onto a target racer's helmet, releases a pool of bees around the target, and
 * returns to the weapon pool after the shake count passes NumShakesBeforeFinish. Awake builds the
 * bees once, and SetPlayer must then supply the firer and target, which resets state and starts
 * the DropHive step. Update then moves through DropHive, ReleaseBees and WaitForEnd. The bees get
 * this weapon and the target on release, and are told to finish before a five-second wait ends in
 * repooling.
 */
using UnityEngine;

public class BeeWeapon : MonoBehaviour 
{
	[SerializeField]
	private GameObject BeeHiveObject;
	[SerializeField]
	private Bee BeePrefab;
	[SerializeField]
	private float ShakeAngle = 20f;
	[SerializeField]
	private int NumShakesBeforeFinish = 6;
	[HideInInspector]
	public int PlayAudioOnIndex = 3;

	/// <summary>
	/// Fixed pool size: Awake creates this many bees once, and they are reused on every activation.
	/// </summary>
	private int NumBees = 30;

	private Bee[] m_beeInstance;
	private Player m_player;
	private Player m_target;
	private int m_shakeIndex;
	private float m_previousShakeAngle;
	private float m_repoolTimer;

	private enum HiveState
	{
		None,
		DropHive,
		ReleaseBees,
		WaitForEnd,
	}
	private HiveState m_hiveState;

	public float PlayerRadius
	{get; private set;}

	/// <summary>
	/// The offset is chosen by target type through m_target, so PlayerPositionOffset needs
	/// SetPlayer to have run first.
	/// </summary>
	private Vector3 HumanPlayerOffset = new Vector3(-0.5f, 0.6f, 0);
	private Vector3 NonHumanOffset = new Vector3(0, 0.6f, 0);
	public Vector3 PlayerPositionOffset
	{get{return m_target.GetPlayerType() == Player.PlayerType.Human ? HumanPlayerOffset : NonHumanOffset;}}

	public void SetPlayer(Player player, Player target)
	{
		m_player = player;
		m_target = target;
		InitWeapon();
	}

	void Awake()
	{
		BeeHiveObject.SetActive(false);
		m_beeInstance = new Bee[NumBees];
		for(int i = 0; i < NumBees; ++i)
		{
			m_beeInstance[i] = Instantiate(BeePrefab) as Bee;
			m_beeInstance[i].transform.parent = transform;
			m_beeInstance[i].gameObject.SetActive(false);
		}
	}

	// Use this for initialization
	void Start () 
	{
	}

	// Update is called once per frame
	void Update () 
	{
		switch(m_hiveState)
		{
		case HiveState.DropHive:
			BeeHiveObject.SetActive(true);
			// The hive falls toward its helmet-local origin at 14 units per second of game time,
			// starting from the height of 8 set in InitWeapon. It counts as landed at 0.6, which
			// takes about 0.53 seconds ((8 - 0.6) / 14).
			BeeHiveObject.transform.localPosition = Vector3.MoveTowards(BeeHiveObject.transform.localPosition, Vector3.zero, 14f * GameTime.Instance.DeltaTime());

			if(BeeHiveObject.transform.localPosition.y <= 0.6f)
				m_hiveState = HiveState.ReleaseBees;
			break;
		case HiveState.ReleaseBees:
			if(m_target.GetPlayerType() == Player.PlayerType.Human)
				PlayerRadius = 0.8f;
			else
				PlayerRadius = 1f;

			for(int i = 0; i < m_beeInstance.Length; ++i)
			{
				// A local copy is needed because StartBuzzing takes the weapon by ref, and this
				// cannot be passed by ref in a class.
				BeeWeapon weapon = this;
				m_beeInstance[i].gameObject.SetActive(true);
				m_beeInstance[i].StartBuzzing(ref weapon, ref m_target, i);
				m_beeInstance[i].transform.parent = m_target.GetKartGeometry().Helmet.transform;
				
				// The spawn point is the firer's backward direction turned by a random yaw within
				// ±90 degrees and lifted 2 units, so bees start in a half circle behind and above
				// the firer.
				Vector3 direction = -m_player.transform.forward;
				Quaternion quat = Quaternion.Euler(Vector3.up * Random.Range(-90f, 90f));
				direction = quat * direction;
				direction.y += 2f;
				m_beeInstance[i].transform.position = direction + m_player.transform.position;

				if(m_target.GetPlayerType() == Player.PlayerType.Human)
					m_beeInstance[i].transform.localScale = new Vector3(0.08f, 0.08f, 0.08f);
				else
					m_beeInstance[i].transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			}
			// Release runs in one frame; moving on at once keeps the bees from being re-spawned
			// next frame.
			m_hiveState = HiveState.WaitForEnd;
			break;
		case HiveState.WaitForEnd:
			// A zero timer means finishing hasn't begun; once it is set, shake checks stop and the
			// bees stay active until game time passes it.
			if(m_repoolTimer == 0)
			   WaitForPlayerShake();
			else if(GameTime.Instance.CurrentTime() > m_repoolTimer)
			{
				for(int i = 0; i < NumBees; ++i)
					m_beeInstance[i].gameObject.SetActive(false);
				m_hiveState = HiveState.None;
				WeaponManager.Instance.RepoolObject(gameObject);
			}
			break;
		}
	}

	void RemoveBeeHive()
	{
		BeeHiveObject.transform.parent = transform;
		BeeHiveObject.SetActive(false);
	}

	void WaitForPlayerShake()
	{
		if(m_target.GetPlayerType() == Player.PlayerType.Human)
		{
			// A shake counts on the frame the camera-to-kart angle crosses from below ShakeAngle
			// to at or above it; staying past the threshold counts once.
			float currentAngle = Vector3.Angle(CameraManager.Instance.GetCurrentCamera().transform.forward, m_target.transform.forward);
			if(Mathf.Abs(m_previousShakeAngle) < ShakeAngle && Mathf.Abs(currentAngle) >= ShakeAngle)
				m_shakeIndex++;

			m_previousShakeAngle = currentAngle;
		}

		// The test is strictly greater, so with the default of 6 the seventh crossing ends the
		// effect.
		if(m_shakeIndex > NumShakesBeforeFinish)
		{
			RemoveBeeHive();
			m_repoolTimer = GameTime.Instance.CurrentTime() + 5f;
			for(int i = 0; i < m_beeInstance.Length; ++i)
				m_beeInstance[i].Finish();
		}
	}

	void InitWeapon()
	{
		m_hiveState = HiveState.DropHive;
		// The hive is parented to the target's helmet and placed 8 units above it, the height
		// DropHive moves down from.
		BeeHiveObject.transform.parent = m_target.GetKartGeometry().Helmet.transform;
		BeeHiveObject.transform.localPosition = new Vector3(0, 8, 0);
		m_shakeIndex = 0;
		m_repoolTimer = 0;
	}
}
