/*
 * Shows the human's race position and the total racer count on two text meshes, but only while the
 * game is in the Game state.
 */
using UnityEngine;

public class PositionBoard : MonoBehaviour
{
	[SerializeField] TextMesh PositionText = null;
	[SerializeField] TextMesh TotalRacersText = null;
	static int PositionBoardFrameIndex = 0;
	int m_boardFrameUpdateIndex;
	void Start()
	{
		m_boardFrameUpdateIndex = PositionBoardFrameIndex;
		++PositionBoardFrameIndex;
	}
	void Update()
	{
		// With three boards, slots are 0, 1 and 2; frame 7 gives 7 % 3 = 1, so only the second
		// board refreshes.
		int updateFrame = Time.frameCount % PositionBoardFrameIndex;
		if (updateFrame != m_boardFrameUpdateIndex)
		{
			return;
		}
		if (GameEntry.Instance == null || GameEntry.Instance.GetCurrentState() != GameEntry.GameState.Game)
		{
			return;
		}
		// The human's place in the race (CurrentRaceOrder is zero-based) out of all racers.
		Player human = null;
		if (PlayerManager.Instance != null && PlayerManager.Instance.GetHumanPlayer(ref human))
		{
			PositionText.text = (human.CurrentRaceOrder + 1).ToString();
			TotalRacersText.text = PlayerManager.Instance.GetPlayerList().Count.ToString();
		}
	}
}
