/*
 * Spawns a shockwave at the owner's merge locator that, after HitDelay, immobilizes each other
 * racer within MaxDistance while its geometry grows and fades. Start caches the player list, and
 * SetPlayer positions and resets the effect. Update applies damage once, grows the geometry up to
 * MaxSize and waits for the player particle system to stop. The object is repooled only when both
 * the damage pass and the visual have finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShockwaveWeapon : MonoBehaviour 
{
	[HideInInspector]
	public static float MaxDistance = 20;
	public static float ControllerFlickAmount = 10.5f;

	[SerializeField]
	private float HitDelay = 0.25f;
	[SerializeField]
	private float GrowSpeed = 1;
	[SerializeField]
	private float MaxSize = 5;
	[SerializeField]
	private float SizeBeforeAlphaFade = 1;
	[SerializeField]
	private float AlphaFadeSpeed = 1;
	[SerializeField]
	private ParticleSystem ShockwaveAI;
	[SerializeField]
	private ParticleSystem ShockwavePlayer;
	[SerializeField]
	private MeshRenderer Sphere;
	[SerializeField]
	private MeshRenderer Quad;
	[SerializeField]
	private MeshRenderer Cylinder;
	[SerializeField]
	private GameObject GeometryRoot;

	private const float MinImmobilizeTime = 1;
	private const float MaxImmobilizeTime = 3;

	private Player m_player;
	private List<Player> m_playerList;
	private float m_delayTimer;
	private bool m_finishedDamage;
	private bool m_finishedShockwave;

	private float m_currentScale;
	private float m_currentAlpha;


	public void SetPlayer(Player player)
	{
		m_player = player;
		InitWeapon();
	}

	void InitWeapon()
	{
		transform.position = m_player.MergeLocator.position;
		ShockwavePlayer.Play();
		// The damage time is in game time, HitDelay after activation.
		m_delayTimer = GameTime.Instance.CurrentTime() + HitDelay;
		m_finishedDamage = false;
		m_finishedShockwave = false;
		m_currentScale = 0;
		m_currentAlpha = 1;
		GeometryRoot.transform.localScale = Vector3.zero;
	}

	// Use this for initialization
	void Start () 
	{
		m_playerList = PlayerManager.Instance.GetPlayerList();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!m_finishedDamage && GameTime.Instance.CurrentTime() > m_delayTimer)
		{
			ApplyDamage();
			m_delayTimer = 0;
			m_finishedDamage = true;
		}

		// The visual is done only when full size has been reached and the player particle system
		// has stopped playing.
		if(!m_finishedShockwave && m_currentScale >= MaxSize && ShockwavePlayer && !ShockwavePlayer.isPlaying)
		{
			m_finishedShockwave = true;
		}

		if(m_finishedDamage && m_finishedShockwave)
		{
			WeaponManager.Instance.RepoolObject(gameObject);
		}
		else
		{
			UpdateShockwaveGeometry();
		}
	}

	void UpdateShockwaveGeometry()
	{
		if(m_currentScale < MaxSize)
		{
			m_currentScale += GrowSpeed * GameTime.Instance.DeltaTime();
			if(m_currentScale > MaxSize)
				m_currentScale = MaxSize;
		}

		// Fading begins only when the scale passes SizeBeforeAlphaFade. With the defaults (grow
		// 1/s, fade 1/s), alpha starts dropping after 1 second and reaches zero at about 2, while
		// the scale reaches 5 at 5 seconds.
		if(m_currentAlpha > 0 && m_currentScale > SizeBeforeAlphaFade)
		{
			m_currentAlpha -= AlphaFadeSpeed * GameTime.Instance.DeltaTime();
			if(m_currentAlpha < 0)
				m_currentAlpha = 0;
		}

		GeometryRoot.transform.localScale = new Vector3(m_currentScale, m_currentScale, m_currentScale);
		
		// Reading .material gives each renderer its own material instance, so the alpha change
		// doesn't alter the shared asset.
		Color quadColor = Quad.material.GetColor("_Color");
		quadColor.a = m_currentAlpha;
		Quad.material.SetColor("_Color", quadColor);

		Color sphereColor = Sphere.material.GetColor("_Color");
		sphereColor.a = m_currentAlpha;
		Sphere.material.SetColor("_Color", sphereColor);

		Color cylinderColor = Cylinder.material.GetColor("_Color");
		cylinderColor.a = m_currentAlpha;
		Cylinder.material.SetColor("_Color", cylinderColor);
	}

	void ApplyDamage()
	{
		for(int i = 0; i < m_playerList.Count; ++i)
		{
			Player target = m_playerList[i];
			if(target != null && target != m_player)
			{
				// Distance is measured from the owner, not from the shockwave's position.
				float distance = (target.transform.position - m_player.transform.position).magnitude;
				if(distance < MaxDistance)
				{
					// Time falls linearly with distance: 3 seconds at distance 0, 1.5 at 10, and
					// from about 13.3 outward the 1-second floor applies.
					float distanceRatio = 1.0f - (distance / MaxDistance);
					float immobilizeTime = MaxImmobilizeTime * distanceRatio;
					// do not immobilize racers for less than min time
					if ( immobilizeTime < MinImmobilizeTime )
					{
						immobilizeTime = MinImmobilizeTime;
					}

					target.GetComponent<KartController>().Immobilize(immobilizeTime, Gameplay.HitByType.Shockwave);
				}
			}
		}
	}
}
