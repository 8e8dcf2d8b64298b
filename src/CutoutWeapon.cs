/*
 * A pickup that turns on the player's weapon, except in the FTUE practice states, where its weapon
 * mesh is hidden and collection is refused so the pickup stays in the game.
 */
using UnityEngine;

public class CutoutWeapon : Pickup 
{
	private FTUE.FTUEState m_currentFTUEState;

	public override void Start ()
	{
		if(GameSystem.Instance.UsingDibberDabbers)
		{
			gameObject.SetActive(false);
		}

		base.Start ();
	}

	public override void Update()
	{		
		// Mesh visibility only changes when the FTUE state changes, so the first frame with an
		// FTUE instance is compared against the enum's default value.
		if(FTUE.Instance && m_currentFTUEState != FTUE.Instance.State)
		{
			if(FTUE.Instance.State == FTUE.FTUEState.Practice1 
			   || FTUE.Instance.State == FTUE.FTUEState.Practice2)
			{
				if(NormalWeaponMesh.gameObject.activeSelf)
					NormalWeaponMesh.gameObject.SetActive(false);
			}
			else
			{
				if(!NormalWeaponMesh.gameObject.activeSelf)
					NormalWeaponMesh.gameObject.SetActive(true);
			}
			
			m_currentFTUEState = FTUE.Instance.State;
		}
		
		base.Update();
	}

	protected override bool CollectPickup(Player player)
	{
		if(FTUE.Instance)
		{
			if(FTUE.Instance.State== FTUE.FTUEState.Practice1  ||
			   FTUE.Instance.State== FTUE.FTUEState.Practice2
			   )
			{
				return false;
			}
		}

		player.EnableWeapon(true);

		return true;
	}
}
