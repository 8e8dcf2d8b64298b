/*
 * Makes a dropped mine that checks each racer's distance every frame, with the racer's height set
 * to zero, and explodes on the first one inside ExplosionRadius. The owner from SetPlayer is
 * skipped until it has been more than two units beyond the radius, so the mine doesn't go off
 * under the racer that dropped it. Exploding spawns an impact effect and audio, removes the mine
 * from the gameplay list and repools it.
 */
using UnityEngine;

public class Mine_Proximity : MonoBehaviour 
{
	[SerializeField]
	private UnityEngine.AudioSource MineImpactAudio;
	[SerializeField]
	private UnityEngine.AudioClip[] MineImpactSFX;
	[SerializeField]
	private float ExplosionRadius = 2;

	Player m_minePlayer;
	bool m_okToBeHitBySelf;

	public void SetPlayer(Player player)
	{
		m_minePlayer = player;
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
		m_okToBeHitBySelf = false;
		AudioSource audio = GetComponent<UnityEngine.AudioSource>();
		// A random clip is picked on each activation; integer Random.Range excludes the upper
		// bound, so the index stays inside a non-empty array.
		audio.clip = MineImpactSFX[Random.Range(0, MineImpactSFX.Length)];
		audio.Play();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(m_minePlayer && !m_okToBeHitBySelf)
		{
			Vector3 playerNoYAxis = m_minePlayer.transform.position;
			playerNoYAxis.y = 0;
			float distanceFromCenter = (playerNoYAxis - transform.position).sqrMagnitude;
			// Squared values avoid a square root; with radius 2 the owner becomes hittable beyond
			// 4 units, or 16 squared.
			if(distanceFromCenter > (ExplosionRadius + 2) * (ExplosionRadius + 2))
			{
				m_okToBeHitBySelf = true;
			}
		}

		//Check players
		System.Collections.Generic.List<Player> playerList = PlayerManager.Instance.GetPlayerList();
		for(int i = 0; i < playerList.Count; ++i)
		{
			if(playerList[i])
			{
				if(playerList[i] != m_minePlayer || m_okToBeHitBySelf)
				{
					Vector3 playerNoYAxis = playerList[i].transform.position;
					playerNoYAxis.y = 0;
					float distanceFromCenter = (playerNoYAxis - transform.position).sqrMagnitude;
					if(distanceFromCenter < ExplosionRadius * ExplosionRadius)
					{
						playerList[i].HitByWeapon(Gameplay.HitByType.NormalWeapon);
						if (playerList[i].GetPlayerType() == Player.PlayerType.Human && ForceFeedback.Instance)
						{
							ForceFeedback.Instance.SetFeedback(ForceFeedback.FeedbackType.KartCollision);
						}

						// Repools the mine, so other racers inside the radius in the same frame
						// are spared.
						DestroyMine();
						break;
					}
				}
			}
		}
	}

	public void DestroyMine()
	{
		// The effect sits 0.1 along the mine's up axis.
		WeaponManager.Instance.CreateImpactEffect(null, transform.position + (transform.up * 0.1f), WeaponManager.WeaponType.Mine);

		AudioSource audioSource = Instantiate(MineImpactAudio) as AudioSource;
		audioSource.name = "WeaponAudioImpact";
		audioSource.transform.position = transform.position;
		audioSource.Play();
		Destroy(audioSource.gameObject, 3);

		Gameplay.Instance.MineList.Remove(this);
		Gameplay.Instance.GetWeaponManager().RepoolObject(gameObject);
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(transform.position, ExplosionRadius);
	}
}
