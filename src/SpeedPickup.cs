/*
 * A pickup that adds kart speed. It disables itself when UsingDibberDabbers is set and hides its
 * mesh and refuses collection during early FTUE practice states.
 */
using UnityEngine;

public class SpeedPickup : Pickup
{
    public static float SpeedIncrease = 2f;
	/// <summary>
	/// Starts at the enum's default value, so Update reacts only once the FTUE state differs from
	/// it.
	/// </summary>
	private FTUE.FTUEState m_currentFTUEState;

    public override void Start()
    {
		if (GameSystem.Instance.UsingDibberDabbers)
		{
			gameObject.SetActive(false);
		}
		else if (FTUE.Instance && FTUE.Instance.State == FTUE.FTUEState.ReadyForPractice && NormalWeaponMesh.gameObject.activeSelf)
		{
			NormalWeaponMesh.gameObject.SetActive(false);
		}

		base.Start();
    }

	public override void Update()
	{
		if (FTUE.Instance && m_currentFTUEState != FTUE.Instance.State)
		{
			if (FTUE.Instance.State == FTUE.FTUEState.Practice1)
			{
				if (NormalWeaponMesh.gameObject.activeSelf)
				{
					NormalWeaponMesh.gameObject.SetActive(false);
				}
			}
			else if (!NormalWeaponMesh.gameObject.activeSelf)
			{
				NormalWeaponMesh.gameObject.SetActive(true);
			}

			m_currentFTUEState = FTUE.Instance.State;
		}

		base.Update();
	}

    protected override bool CollectPickup(Player player)
    {
		if (FTUE.Instance)
		{
			if (FTUE.Instance.State == FTUE.FTUEState.ReadyForPractice || FTUE.Instance.State == FTUE.FTUEState.Practice1)
			{
				return false;
			}
		}

	    // Speed rises by the shared static SpeedIncrease only when the player accepts the boost.
	    if (player.AddBoostAmount())
	    {
	        player.GetComponent<KartController>().IncreaseSpeedPickupAmount(SpeedIncrease);
	        return true;
	    }
	    return false;
    }
}
