/*
 * Grows a stinger along its local x axis, damages racers passed to Hit, then retracts and repools.
 * InitWeapon resets width and timers on each enable, and SetPlayer copies only the owner's yaw and
 * plays the expand sound. Update widens the root to MaxWidth, then retracts when the hit timer or
 * the idle timer runs out. Once the stinger is more than DistanceBeforeActive from the owner, the
 * owner reference is dropped, and after that the owner can be hit too.
 */
using UnityEngine;

public class StingerWeapon : MonoBehaviour 
{
    [SerializeField]
    private AudioClip ExpandSFX;
    [SerializeField]
    private AudioClip RetractSFX;

    private AudioSource m_audioSource;

	[SerializeField]
	private float MaxWidth = 16;
	[SerializeField]
	private float GrowSpeed = 60.0f;
	[SerializeField]
	private float RetractSpeed = 30.0f;
	[SerializeField]
	private float TimeBeforeRetract = 1f;
	[SerializeField]
	private float TimeBeforeRetractNoHit = 10f;
	[SerializeField]
	private float DistanceBeforeActive = 8;
	[SerializeField]
	private GameObject StingerRoot;

	private Player m_player;
	private float m_currentWidth = 1;
	private float m_hitTimer;
	private float m_idleTimer;
	private bool m_retract;

	public void SetPlayer(Player player)
	{
		m_player = player;
		Vector3 parentRotation = m_player.transform.localEulerAngles;
		parentRotation.x = 0;
		parentRotation.z = 0;
		transform.localEulerAngles = parentRotation;

        m_audioSource.clip = ExpandSFX;
        m_audioSource.Play();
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
		// Width starts at zero here, replacing the field initializer of 1.
		m_currentWidth = 0;
		m_hitTimer = 0;
		m_idleTimer = 0;
		m_retract = false;

        if(m_audioSource == null)
        {
            m_audioSource = GetComponent<AudioSource>();
        }
	}

	void UpdateGrowth()
	{
		if(m_currentWidth < MaxWidth)
		{
			m_currentWidth += GrowSpeed * GameTime.Instance.DeltaTime();
			if(m_currentWidth > MaxWidth)
			{
				m_currentWidth = MaxWidth;
				// The idle countdown starts only at full width. With the defaults that is about
				// 0.27 seconds of growth (16 / 60), then 10 seconds without a hit before
				// retracting.
				m_idleTimer = TimeBeforeRetractNoHit;
			}

			Vector3 scaleVec = new Vector3(m_currentWidth, StingerRoot.transform.localScale.y, StingerRoot.transform.localScale.z);
			StingerRoot.transform.localScale = scaleVec;
		}
	}

	void UpdateRetract()
	{
		if(m_currentWidth > 0)
		{
			m_currentWidth -= RetractSpeed * GameTime.Instance.DeltaTime();
			// Retraction repools at 0.1 instead of scaling to zero; at 30 per second a full 16
			// width takes about 0.53 seconds.
			if(m_currentWidth <= 0.1f)
			{
				DestroyStinger();
			}
			else
			{
				Vector3 scaleVec = new Vector3(m_currentWidth, StingerRoot.transform.localScale.y, StingerRoot.transform.localScale.z);
				StingerRoot.transform.localScale = scaleVec;
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(m_retract)
		{
			UpdateRetract();
		}
		else
		{
			if(m_player)
			{
				float sqrDistFromPlayer = (transform.position - m_player.transform.position).sqrMagnitude;

				if(sqrDistFromPlayer > DistanceBeforeActive * DistanceBeforeActive)
				{
					m_player = null;
				}
			}

			UpdateGrowth();


			if(m_hitTimer > 0)
			{
				m_hitTimer -= GameTime.Instance.DeltaTime();
				if(m_hitTimer <= 0)
				{
					m_retract = true; 
                    m_audioSource.clip = RetractSFX;
                    m_audioSource.Play();
				}
			}

			if(m_idleTimer > 0)
			{
				m_idleTimer -= GameTime.Instance.DeltaTime();
				if(m_idleTimer <= 0)
				{
					m_retract = true; 
                    m_audioSource.clip = RetractSFX;
                    m_audioSource.Play();
				}
			}
		}
	}

	public void Hit(Player player)
	{
		if(player && m_player != player)
		{
			if(player.HitByWeapon(Gameplay.HitByType.NormalWeapon))
			{
				// Only the first hit that lands starts this timer; it stays nonzero afterwards, so
				// later hits don't extend it. Whichever timer ends first starts the retract.
				if(m_hitTimer == 0)
					m_hitTimer = TimeBeforeRetract;
			}

			if (player.GetPlayerType() == Player.PlayerType.Human && ForceFeedback.Instance)
			{
				ForceFeedback.Instance.SetFeedback(ForceFeedback.FeedbackType.KartCollision);
			}
		}
	}

	void DestroyStinger()
	{
		WeaponManager.Instance.RepoolObject(gameObject);
	}
}
