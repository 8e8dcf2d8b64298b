/*
 * Supplies per-kart AI speed multipliers and the human start speed from one speed tier. Both
 * getters call UpdateSpeedType, which resolves the tier once, from a debug override or the
 * profile, and also sets LapManager's lap count. After the first call, the tier and the lap count
 * stay fixed for this component's lifetime.
 */
using UnityEngine;

public class AIManager : MonoBehaviour 
{
	enum KartSpeedType
	{
		None,
		Slow,
		Medium,
		Fast
	};

	[System.Serializable]
	public class AIData
	{
        // Configurable values affecting race.
		[HideInInspector]public VRWaypointCircuit WayPointCircuit;
		[SerializeField]public float AIStartSpeed = 100.0f;
		/// <summary>
		/// One multiplier per player index for each tier; the defaults hold eight entries, for
		/// indices 0 to 7.
		/// </summary>
		[SerializeField]public float[] KartSpeedFast   = new float[]{ 2.0f, 1.9f, 2.1f, 1.4f, 1.2f, 1.8f, 2.4f, 1.2f };
		[SerializeField]public float[] KartSpeedMedium = new float[]{ 1.6f, 1.2f, 1.7f, 1.0f, 0.6f, 1.2f, 1.4f, 0.9f };
		[SerializeField]public float[] KartSpeedSlow   = new float[]{ 0.4f, 0.2f, 0.92f, 0.68f, 0.4f, 0.6f, 0.5f, 0.25f };
		[HideInInspector]public float AIRecoveryTime = 2.0f; 		// Time before the AI kart recovers to normal speed.
		[HideInInspector]public float NetworkRecoveryTime = 0.4f; 	// Time before the network kart recovers to normal speed.
		[SerializeField]public float AIGridStartOffset = 0.2f;
	};

	[SerializeField]public AIData AI;
	private KartSpeedType m_speedType = KartSpeedType.None;

	void Start()
	{
	}

    /// <summary>
    /// For example, the Medium tier with playerIndex 2 gives 1.7; an index past the array length
    /// throws.
    /// </summary>
    public float GetKartSpeed(int playerIndex)
	{
		UpdateSpeedType();
		if (m_speedType == KartSpeedType.Slow)
		{
			return AI.KartSpeedSlow[playerIndex];
		}
		if (m_speedType == KartSpeedType.Medium)
		{
			return AI.KartSpeedMedium[playerIndex];
		}
		return AI.KartSpeedFast[playerIndex];
    }

    public float GetPlayerStartSpeed()
    {
		UpdateSpeedType();
		if (m_speedType == KartSpeedType.Slow)
		{
			return PlayerManager.Instance.SpeedForHumanSlow;
		}
		if (m_speedType == KartSpeedType.Medium)
		{
			return PlayerManager.Instance.SpeedForHumanMedium;
		}
		if (m_speedType == KartSpeedType.Fast)
		{
			return PlayerManager.Instance.SpeedForHumanFast;
		}
		// An unresolved tier falls back to the fast human speed, the same as Fast.
		return PlayerManager.Instance.SpeedForHumanFast;
    }

    private void UpdateSpeedType()
    {
		// Does nothing once the tier is set. A debug override other than None wins over the
		// profile, and any override except Slow yields Fast.
		if (m_speedType == KartSpeedType.None)
		{
			// Determine speed type.
			if (GameDebug.Instance.SpeedState == GameDebug.OverrideSpeedState.None)
			{
				// Use player speed
				if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Slow)
				{
					m_speedType = KartSpeedType.Slow;
				}
				else if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Medium)
				{
					m_speedType = KartSpeedType.Medium;
				}
				else
				{
					m_speedType = KartSpeedType.Fast;
				}
			}
			else
			{
				// Speed Override from debug
				m_speedType = (GameDebug.Instance.SpeedState == GameDebug.OverrideSpeedState.Slow) ? KartSpeedType.Slow : KartSpeedType.Fast;
			}

			// Set up number of laps.
			if (ProfileManager.Instance.FTUE == 1)
			{
				// An FTUE value of 1 forces three laps before any mode check.
				LapManager.Instance.NumLaps = 3;
			}
			// Champ or Multiplayer.
			else if (GameSystem.Instance.GetChampionshipMode().ModeInProgress() ||
					((NetworkLogin.Instance) && (NetworkLogin.Instance.JoinedRoom())))
			{
				// Always use same number of laps for multiplayer and tournament mode.
				if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Slow ||
					ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Medium)
				{
					// In championship or a joined room, Slow and Medium give two laps and Fast
					// gives three; any other speed leaves NumLaps unchanged.
					LapManager.Instance.NumLaps = 2;
				}
				else if (ProfileManager.Instance.Speed == ProfileManager.PlayerSpeed.Fast)
				{
					LapManager.Instance.NumLaps = 3;
				}
			}
			else
			{
				// Free play uses the profile's own lap count.
				LapManager.Instance.NumLaps = ProfileManager.Instance.NumLaps;
			}
		}
    }

	void Update()
	{
	}
};
