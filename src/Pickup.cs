/*
 * Base for collectable pickups: a trigger hands the touching Player to the subclass's
 * CollectPickup and, on success, removes the pickup through its child Spawn and plays an effect
 * and sound. While Gameplay's ToxicRefCount is above zero, a per-frame state machine sinks the
 * pickup geometry, raises a toxic barrel in its place, waits for the count to reach zero and then
 * swaps back. Touching it during the barrel phases hits the player with a toxic weapon instead,
 * unless that player's ToxicTimer is running. Start must run before any trigger, since it finds
 * the Spawn child.
 */
using UnityEngine;

public abstract class Pickup : MonoBehaviour
{	
	private const float TransitionSpeed = 15.0f;

	[SerializeField]
	private ParticleSystem EffectPrefab;

	[SerializeField]
	private ParticleSystem ToxicBarrelParticles;

	[SerializeField]
	private ToxicBarrel ToxicBarrelPickup;

	[SerializeField]
	private GameObject PickupGeometryRoot;
	
	[SerializeField]
	private AudioClip NormalPickupAudio;
	
	[SerializeField]
	private AudioClip ToxicPickupAudio;

	[SerializeField]
	protected GameObject NormalWeaponMesh;

	[SerializeField]
	private Vector3 LocalSpawnPosition = Vector3.zero;

	private Player m_humanPlayer;

	private Spawn m_spawnObject;
	private ToxicBarrel m_toxicBarrelObject;

	/// <summary>
	/// States run in the listed order and wrap back to None; each frame advances by at most one
	/// state.
	/// </summary>
	enum ToxicState
	{
		None,
		RemovePickup,
		AddBarrel,
		WaitForFinish,
		RemoveBarrel,
		AddPickup
	}

	private ToxicState m_toxicState = ToxicState.None;

	private float m_startYPos;

	private bool InToxicState()
	{
		// RemovePickup and AddPickup are left out, so during those slides the pickup still
		// collects normally.
		return (m_toxicState == ToxicState.AddBarrel) || (m_toxicState == ToxicState.WaitForFinish) || (m_toxicState == ToxicState.RemoveBarrel);
	}

	public virtual void Start()
	{	
		// World-space height that the geometry and barrel are snapped back to after each rise.
		m_startYPos = PickupGeometryRoot.transform.position.y;

		for(int i = 0; i < transform.childCount; ++i)
		{
			if(transform.GetChild(i).GetComponent<Spawn>())
			{
				m_spawnObject = transform.GetChild(i).GetComponent<Spawn>();
				break;
			}
		}

		if(ToxicBarrelPickup)
		{
			m_toxicBarrelObject = ToxicBarrelPickup;
			// The barrel becomes a sibling of the pickup geometry at the parent's origin and
			// starts hidden.
			m_toxicBarrelObject.transform.parent = PickupGeometryRoot.transform.parent;
			m_toxicBarrelObject.transform.localPosition = Vector3.zero;
			m_toxicBarrelObject.gameObject.SetActive(false);
		}
	}

	public virtual void Update()
	{
		if(m_humanPlayer == null)
		{
			// Looked up every frame until a human player exists.
			PlayerManager.Instance.GetHumanPlayer(ref m_humanPlayer);
		}

		UpdateToxicState();
	}

	private void UpdateToxicState()
	{
		switch(m_toxicState)
		{
		case ToxicState.None:
		{
			// The swap only starts while the human player has no ToxicTimer running; a player with
			// a timer keeps seeing normal pickups, and so does a pickup with no barrel.
			if(Gameplay.Instance.ToxicRefCount > 0 && m_humanPlayer && m_humanPlayer.ToxicTimer <= 0.0f && m_toxicBarrelObject)
			{
				m_toxicState = ToxicState.RemovePickup;
			}
		}
			break;
		case ToxicState.RemovePickup:
		{
			// Sinks at 15 units per second, so the 5-unit drop takes about a third of a second
			// before the barrel appears where the geometry stopped.
			PickupGeometryRoot.transform.position -= new Vector3(0.0f, TransitionSpeed * GameTime.Instance.DeltaTime(), 0.0f);

			if(m_startYPos - PickupGeometryRoot.transform.position.y > 5.0f)
			{
				PickupGeometryRoot.gameObject.SetActive(false);
				m_toxicBarrelObject.transform.position = PickupGeometryRoot.transform.position;
				
				m_toxicBarrelObject.gameObject.SetActive (true);

				m_toxicState = ToxicState.AddBarrel;
			}
		}
			break;
		case ToxicState.AddBarrel:
		{
			m_toxicBarrelObject.transform.position += new Vector3(0.0f, TransitionSpeed * GameTime.Instance.DeltaTime(), 0.0f);

			if(m_toxicBarrelObject.transform.position.y > m_startYPos)
			{
				Vector3 pos = m_toxicBarrelObject.transform.position;
				pos.y = m_startYPos;
				m_toxicBarrelObject.transform.position = pos;
				
				m_toxicState = ToxicState.WaitForFinish;
			}
		}
			break;
		case ToxicState.WaitForFinish:
		{
			// The barrel stays up until ToxicRefCount falls to zero, even if the human player's
			// timer starts meanwhile.
			if(Gameplay.Instance.ToxicRefCount == 0)
			{
				m_toxicState = ToxicState.RemoveBarrel;
			}
		}
			break;
		case ToxicState.RemoveBarrel:
		{
			m_toxicBarrelObject.transform.position -= new Vector3(0.0f, TransitionSpeed * GameTime.Instance.DeltaTime(), 0.0f);
			
			if(m_startYPos - m_toxicBarrelObject.transform.position.y > 5.0f)
			{
				m_toxicBarrelObject.gameObject.SetActive(false);
				// The geometry reappears at the barrel's sunken position and rises from there.
				PickupGeometryRoot.transform.position = m_toxicBarrelObject.transform.position;
				PickupGeometryRoot.SetActive(true);

				m_toxicState = ToxicState.AddPickup;
			}
		}
			break;
		case ToxicState.AddPickup:
		{
			PickupGeometryRoot.transform.position += new Vector3(0.0f, TransitionSpeed * GameTime.Instance.DeltaTime(), 0.0f);
			
			if(PickupGeometryRoot.transform.position.y > m_startYPos)
			{
				Vector3 pos = PickupGeometryRoot.transform.position;
				pos.y = m_startYPos;
				PickupGeometryRoot.transform.position = pos;

				m_toxicState = ToxicState.None;
			}
		}
			break;
		}
	}
	
	protected abstract bool CollectPickup(Player player);

	private void OnTriggerEnter(Collider other)
	{
		// A spawn that is not enabled ignores every trigger.
		if(!m_spawnObject.IsEnabled())
		{
			return;
		}
		
		bool pickedUp = false;
		
		Player player = null;
		Transform parent = other.gameObject.transform;

		do
		{
			// Walks up from the collider through its parents; the first Player found ends the
			// search, whether or not anything is collected.
			player = parent.gameObject.GetComponent<Player>();

			if(player != null)
			{
				// Normal collection happens when the pickup is not in a toxic state or the player's
				// ToxicTimer is running. Otherwise the player is hit by the hazard and the barrel
				// counts as taken.
				if(!InToxicState() || player.ToxicTimer > 0.0f)
				{
					pickedUp = CollectPickup(player);
				}
				else if(player.HitByWeapon(Gameplay.HitByType.Toxic))
				{
					pickedUp = true;
				}

				break;
			}

			parent = parent.parent;
		}while(parent != null);

		if(!pickedUp)
		{
			return;
		}

		m_spawnObject.RemoveFromGame();

		if(player != null)
		{
			// Effects and sound only play when the kart's rendering root is active.
			if(player.GetKartGeometry().ParentRenderingObject.activeSelf)
			{
				// Uses the same test as the collection above to choose the normal or the toxic
				// effect.
				if(!InToxicState() || player.ToxicTimer > 0.0f)
				{
					if(EffectPrefab)
					{
						ParticleSystem weaponEffect = Instantiate(EffectPrefab) as ParticleSystem;
						weaponEffect.transform.parent = transform;
						weaponEffect.transform.localPosition = LocalSpawnPosition;
						weaponEffect.transform.localRotation = Quaternion.identity;
						weaponEffect.Play();
						
						// The effect object is destroyed two seconds after its duration.
						Destroy(weaponEffect.gameObject, weaponEffect.duration + 2.0f);
					}

					player.PickupAudioSource.clip = NormalPickupAudio;
					player.PickupAudioSource.Play();
				}
				else
				{
					// The taken barrel is hidden, but the state machine keeps running, so once
					// ToxicRefCount reaches zero the pickup geometry comes back.
					m_toxicBarrelObject.gameObject.SetActive (false);

					if(ToxicBarrelParticles)
					{
						ParticleSystem weaponEffect = Instantiate(ToxicBarrelParticles) as ParticleSystem;
						weaponEffect.transform.parent = transform;
						weaponEffect.transform.localPosition = LocalSpawnPosition;
						weaponEffect.transform.localRotation = Quaternion.identity;
						weaponEffect.Play();
						
						Destroy(weaponEffect.gameObject, weaponEffect.duration + 2.0f);
					}

					player.PickupAudioSource.clip = ToxicPickupAudio;
					player.PickupAudioSource.Play();
				}
			}
		}
	}
}
