/*
 * Stores level names for each trophy tier and tracks a three-track championship run. Names are
 * added into arrays that Awake allocates. StartChampionshipMode resets progress and returns the
 * first level, and MoveOntoNextTrack advances and returns the next. A separate eight-slot list
 * records which driver finished in each position.
 */
using UnityEngine;

public class ChampionshipMode : MonoBehaviour
{
	public enum TrophyGroupingType
	{
		None,
		
		Rookie,
		Amateur,
		Pro,
		MaxUserLevels,
		
		/// <summary>
		/// Random has the same value as MaxUserLevels, so GetLevelName's MaxUserLevels branch is
		/// the one that serves a Random trophy.
		/// </summary>
		Random = MaxUserLevels,
		
		Max,
	};
	
	public static int MaxLevelsPerTrophy = 3;
		
	private const int TracksPerTrophy = 3;
	struct TrophyTrackData
	{
		public string[] LevelName;
	};
	
	bool m_modeInProgress;
	int m_currentTrackIndex;
	int m_randomTrackMask;
	TrophyGroupingType m_currentTrophyType;
	
	TrophyTrackData[] m_trophyTrackData = new TrophyTrackData[ 4 ];
	string[] m_prevWinnerList = new string[ 8 ];

	public static string[] GetName()
	{
		return new string[] { "None", "Rookie", "Amateur", "Pro" };
	}
	
	public static string[] GetTrophyIndex()
	{
		return new string[] { "1", "2", "3" };
	}
	
	public void AddLevelName( TrophyGroupingType trophyType, int index, string levelName )
	{
		// Only an empty slot is written, so the first name registered for a slot is kept and later
		// ones are ignored.
		if( m_trophyTrackData[ (int)trophyType ].LevelName[ index ] == string.Empty )
			m_trophyTrackData[ (int)trophyType ].LevelName[ index ] = levelName;
	}
	
	public string GetLevelName( TrophyGroupingType trophyType, int index)
	{
		if( trophyType == TrophyGroupingType.MaxUserLevels )
		{
			int trackIndex;
			int randomIndex;
			int maskIndex;
			// A tier from 1 to 3 and a slot are picked, and maskIndex flattens them: tier 2, slot
			// 1 gives bit 4. The loop retries empty slots and any slot already served since
			// StartChampionshipMode cleared the mask, so a random run never repeats a level.
			do
			{
				trackIndex = Random.Range( 1, 4 );
				randomIndex = Random.Range( 0, MaxLevelsPerTrophy );
				maskIndex = (trackIndex-1)*MaxLevelsPerTrophy + randomIndex;
			}
			while ( m_trophyTrackData[ trackIndex ].LevelName[ randomIndex ].Length == 0 
				|| ( m_randomTrackMask & ( 1 << maskIndex ) ) != 0 );
			
			m_randomTrackMask |=  (1 << (maskIndex & 31));
			
			return m_trophyTrackData[ trackIndex ].LevelName[ randomIndex ];
		}
		else
		{
			// For a named tier the index is the track position, so that tier's slots play in
			// order.
			return m_trophyTrackData[ (int)trophyType ].LevelName[ index ];
		}
	}
	
	public bool ModeInProgress()
	{
		return m_modeInProgress;
	}
	
	public void EndChampionshipMode()
	{
		m_modeInProgress = false;
	}
	
	public TrophyGroupingType GetTrophyType()
	{
		return m_currentTrophyType;
	}
	
	public string StartChampionshipMode( TrophyGroupingType trophyType )
	{
		m_modeInProgress = true;
		m_currentTrackIndex = 0;
		m_randomTrackMask = 0;
		
		m_currentTrophyType = trophyType;
		
		return GetLevelName( m_currentTrophyType, m_currentTrackIndex );
	}
	
	public int CurrentTrackProgress()
	{
		return m_currentTrackIndex;
	}
	
	public string MoveOntoNextTrack()
	{
		m_currentTrackIndex++;
		return GetLevelName( m_currentTrophyType, m_currentTrackIndex );
	}
	
	public bool ShouldMoveOn()
	{
		// True while the index is 0 or 1. At 2 the last of the three tracks is running.
		return m_currentTrackIndex < TracksPerTrophy-1;
	}
	
	public int TracksRemaining()
	{
		return ((TracksPerTrophy-1)-m_currentTrackIndex);
	}
	
	public void SetLastDriverPosition( string driverName, int pos )
	{
		m_prevWinnerList [pos] = driverName;
	}
	
	public bool FindDriverPosition( string driverName, ref int pos )
	{
		// On a match, pos holds the first matching position. Otherwise pos ends at the list length
		// of 8 and false is returned.
		pos = 0;
		while ( pos < m_prevWinnerList.Length )
		{
			if ( driverName == m_prevWinnerList [pos] )
			{
				return true;
			}

			pos++;
		}
		
		return false;
	}
	
	// Use this for initialization
	void Awake ()
	{
		for( int trophyIndex = 0; trophyIndex < (int)TrophyGroupingType.MaxUserLevels; ++trophyIndex )
		{
			m_trophyTrackData[ trophyIndex ].LevelName = new string[3];
			for( int trackIndex = 0; trackIndex < TracksPerTrophy; ++trackIndex )
			{
				m_trophyTrackData[ trophyIndex ].LevelName[ trackIndex ] = string.Empty;
			}
		}
	}
	
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
