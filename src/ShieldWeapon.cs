/*
 * Turns on the owner's shield for MaxShieldTime seconds and repools when that time passes or the
 * shield is switched off elsewhere; disabling the object also forces the owner's effects off while
 * an owner is set.
 */
using UnityEngine;

public class ShieldWeapon : MonoBehaviour 
{
	[SerializeField]
	private float MaxShieldTime = 5;

	private Player m_player;
	private float m_timer;

	public void SetPlayer(Player player)
	{
		m_player = player;
		SetupShield();
	}

	void OnDisable()
	{
		if(m_player)
		{
			m_player.ForceEffectsOff();
		}
	}

	void SetupShield()
	{
	   m_timer = Time.time + MaxShieldTime;
		m_player.SetShieldEnabled(true);
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(Time.time > m_timer || !m_player.IsShieldEnabled())
		{
			m_player.SetShieldEnabled(false);
			m_player = null;
			Gameplay.Instance.GetWeaponManager().RepoolObject(gameObject);
		}
	}
}
