using UnityEngine;

public class NitroWeapon : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	public void SetPlayer(Player player)
	{
		// The boost grows with race position. With 8 players, 1st place (order 0) gets the floor
		// of 0.2 and 7th gets 1.0.
		float boostVal =  1.0f / (PlayerManager.Instance.MaxPlayers - 1) * player.CurrentRaceOrder ;
		if(boostVal < 0.2f)
		{
			boostVal = 0.2f;
		}
		player.AddBoostAmount(boostVal);
	}

}
