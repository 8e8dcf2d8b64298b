/*
 * Gives the owner a toxic timer of MaxToxicTime and raises a shared gameplay count while active.
 * After that time it lowers the count, never below zero, and repools itself.
 */
using UnityEngine;

public class ToxicWeapon : MonoBehaviour 
{
	[SerializeField]
	private float MaxToxicTime = 5;

	private Player m_player;
	private float m_timer;

	public void SetPlayer(Player player)
	{
		m_player = player;
		m_timer = Time.time + MaxToxicTime;

		m_player.ToxicTimer = MaxToxicTime;
		Gameplay.Instance.ToxicRefCount++;
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(Time.time > m_timer)
		{
			if(Gameplay.Instance.ToxicRefCount > 0)
				Gameplay.Instance.ToxicRefCount--;

			m_player = null;
			Gameplay.Instance.GetWeaponManager().RepoolObject(gameObject);
		}
	}
}
