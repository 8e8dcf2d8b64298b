/*
 * Fires a bomb at a target with a physics force or, in bomb-head mode, gives the target the
 * bomb-head behaviour at once. A bomb touching layer 14 comes to rest and explodes BombTimer
 * seconds later, or sooner if something on layer 17 touches it. In flight, reaching another racer
 * passes the behaviour on, or explodes against a shield. Explosion spawns an impact effect and a
 * three-second audio copy, then repools the object.
 */
using UnityEngine;

public class BombheadWeapon : MonoBehaviour 
{
	private const float ProjectileForce = 1800f;
	[SerializeField]
	private UnityEngine.AudioSource BombExplosionAudio;
	[SerializeField]
	private float BombTimer = 5;

	private Player m_player;
	private Player m_targetPlayer;
	private bool m_rest;
	private float m_bombTimer;

	public void SetPlayer(Player player, Player target)
	{
		if(GameSystem.Instance.BombHeadMode)
		{
			// In this mode no projectile flies; the object goes straight back to the pool.
			target.GetComponent<BombheadBehaviour>().enabled = true;
			Gameplay.Instance.GetWeaponManager().RepoolObject(gameObject);
		}
		else
		{
			m_player = player;
			m_targetPlayer = target;

			Vector3 bombDir = m_targetPlayer.transform.position - m_player.transform.position;
			bombDir.Normalize();
			// ForceMode.Force is applied for one physics step, so the launch speed depends on the
			// rigidbody's mass and the fixed time step.
			transform.rigidbody.AddForce(bombDir * ProjectileForce, ForceMode.Force);
		}
	}

	void OnEnable()
	{
		InitWeapon();
	}

	// Use this for initialization
	void Start () 
	{
		InitWeapon();
	}

	void InitWeapon()
	{
		m_rest = false;
		m_bombTimer = 0;
	}

	// Update is called once per frame
	void Update () 
	{
		if(m_rest)
		{
			// A resting bomb bleeds off velocity each frame; the explosion time uses Time.time,
			// set when it came to rest.
			rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, Vector3.zero, 2f * GameTime.Instance.DeltaTime());
			if(Time.time > m_bombTimer)
			{
				Explode();
			}
		}
	}

	void Explode()
	{
		Gameplay.Instance.GetWeaponManager().CreateImpactEffect(gameObject, transform.position, WeaponManager.WeaponType.Bombhead);

		AudioSource bombExplosionSource = Instantiate(BombExplosionAudio) as AudioSource;
		bombExplosionSource.name = "BombExplosionAudio";
		bombExplosionSource.transform.position = transform.position;
		bombExplosionSource.GetComponent<AudioSource>().Play();
		Destroy(bombExplosionSource.gameObject, 3);

		Gameplay.Instance.GetWeaponManager().RepoolObject(gameObject);
	}

	void OnTriggerEnter(Collider collider)
	{
		DetectedCollision(collider.gameObject);
	}
	
	void OnTriggerStay(Collider collider)
	{
		DetectedCollision(collider.gameObject);
	}
	
	void OnTriggerExit(Collider collider)
	{
		DetectedCollision(collider.gameObject);
	}

	void DetectedCollision(GameObject obj)
	{
		if(obj.gameObject.layer == 17)
		{
			Transform player = obj.transform;
			Player target = null;
			// Walks up from the hit collider to the first transform with a Player, stopping at the
			// root.
			while(player.parent && !player.GetComponent<Player>())
			{
				player = player.parent;
			}
			target = player.GetComponent<Player>();

			if(m_rest)
			{
				Explode();
			}
			else if(target != m_player)
			{
				if(target.IsShieldEnabled())
				{
					Explode();
				}
				else
				{
					target.GetComponent<BombheadBehaviour>().enabled = true;
					Gameplay.Instance.GetWeaponManager().RepoolObject(gameObject);
				}
			}
		}
		else if(obj.gameObject.layer == 14)
		{
			if(m_rest)
				return;

			m_rest = true;
			m_bombTimer = Time.time + BombTimer;
		}
	}
}
