using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Round-based rule machine run only on the master player; None waits for the race, then one bomb
/// is fired and the state waits for BombExploded.
/// </summary>
public class BombheadMode : MonoBehaviour
{
	private enum RuleState
	{
		None,
		ChooseBombPlayer,		//	Pick a random player to be the bomb carrier
		
		WaitForExplosion,		//	Wait for a player to explode
		
		Results,				//	Display player results
		
		WaitForFinish,			//	Wait for a player to make it to the end
	};
	
	private RuleState m_ruleState;
	
	public static BombheadMode Instance = null;
	
	//	Racers
	private List<Player> m_playerList;
	
	//	Gameplay
	public void BombExploded( Player player )
	{
		m_ruleState = RuleState.Results;
	}
	
	//	Unity Member Functions
	void Awake()
	{
		if( Instance == false )
			Instance = this;
	}
	
	// Use this for initialization
	void Start ()
	{
		m_playerList = PlayerManager.Instance.GetPlayerList ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Only the master player picks the carrier, so the choice is made once and sent to the
		// server rather than per client.
		if (NetworkLogin.Instance == false)
			return;
		if (NetworkLogin.Instance.IsMasterPlayer() == false)
			return;
		
		switch( m_ruleState )
		{
		case RuleState.None:
			if( FadeManager.Instance.FinishedFading() && Gameplay.Instance.RaceStarted() )
			{
				m_ruleState = RuleState.ChooseBombPlayer;
			}
			break;
		case RuleState.ChooseBombPlayer:
			{
				// Upper bound is exclusive, so any index in the list can be chosen, including 0.
				int playerIndex = Random.Range( 0, m_playerList.Count );
				
				// The bomb is always fired by the first player in the list at the chosen target.
				Gameplay.Instance.FireWeapon ( m_playerList [0], m_playerList [playerIndex], WeaponManager.WeaponType.Bombhead );
				
				if (NetworkLogin.Instance != null)
				{
					// The target is sent as its online index so other clients resolve the same
					// racer.
					NetworkLogin.Instance.GetServer ().SetGameplayEvent ( m_playerList [0].SeatIndex, NetworkClient.GameplayEvent.Bombhead );
					m_playerList [0].WeaponTargetIndex = m_playerList [playerIndex].OnlinePlayerIndex;
				}
				
				m_ruleState = RuleState.WaitForExplosion;
			}
			break;
		case RuleState.WaitForExplosion:
			break;
		case RuleState.Results:
			FadeManager.Instance.FadeOut();
			m_ruleState = RuleState.WaitForFinish;
			break;
		case RuleState.WaitForFinish:
			if( FadeManager.Instance.FinishedFading() )
			{
				FadeManager.Instance.FadeIn();
				// Back to None, so a new carrier is chosen once fading and the race check pass
				// again.
				m_ruleState = RuleState.None;
			}
			break;
		}		
	}
}
