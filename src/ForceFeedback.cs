/*
 * Runs timed controller vibration pulses. SetFeedback picks a feedback type and stamps its end
 * time from the matching FeedbackData or the test values. Update then passes that type's motor
 * values to SetVibration each frame until the end time, after which it sends zeros and returns to
 * None. A newer SetFeedback replaces the current pulse and restarts its timer.
 */
using UnityEngine;
using Merge;

public class ForceFeedback : MonoBehaviour 
{
	const int MaxNumControllers = 4;
	#region Member Variables
	public enum FeedbackType
	{
		None			= -1,
		KartCollision	= 0,
		Offroad			= 1,
		Test			= 2,
		Max				= 3
	}

	[System.Serializable]
	public struct FeedbackData
	{
		public float leftMotor;
		public float rightMotor;
		/// <summary>
		/// Pulse length in seconds, added to Time.time by SetFeedback.
		/// </summary>
		public float time;
		/// <summary>
		/// Passed to SetVibration with the motor values; the default data use -1.
		/// </summary>
		public float maxSpeed;

		public FeedbackData(float l, float r, float t, float max)
		{
			leftMotor = l;
			rightMotor = r;
			time = t;
			maxSpeed = max;
		}
	};

	#endregion Member Variables
	#region Public Variables
	public static ForceFeedback Instance	= null;

	/// <summary>
	/// Any inspector change of this box, on or off, fires one Test pulse from Update.
	/// </summary>
	[SerializeField] bool TestNow;

	[SerializeField] float TestLeftMotor	= 0.6f;
	[SerializeField] float TestRightMotor	= 0.6f;
	[SerializeField] float TestTime			= 0.6f;
	[SerializeField] float TestMaxSpeed		= -1f;

	[SerializeField] FeedbackData KartCollisionFeedback	= new FeedbackData(1.0f, 1.0f, 0.2f, -1f);
	[SerializeField] FeedbackData OffroadFeedback		= new FeedbackData(0.5f, 0.5f, 0.2f, -1f);
	#endregion Public Variables
	
	#region Private Variables
	private uint[] m_previousControllerValue = new uint[MaxNumControllers];
	private FeedbackType m_currentType = FeedbackType.None;
	/// <summary>
	/// Time.time at which the current pulse stops; read only while m_currentType is not None.
	/// </summary>
	private float m_feedbackEndTime = 0f;
	private bool m_testingNow = false;
	#endregion Private Variables

	#region Unity Functions
	void Awake()
	{
		if(!Instance)
			Instance = this;
	}

	#endregion Unity Functions

	#region Feedback Functions

	public void SetFeedback(FeedbackType type)
	{
		m_currentType = type;
		// None matches no case and leaves the end time as it was; Update then does nothing for it.
		switch(type)
		{
			case FeedbackType.KartCollision:
				m_feedbackEndTime = Time.time + KartCollisionFeedback.time;
				break;
			case FeedbackType.Offroad:
				m_feedbackEndTime = Time.time + OffroadFeedback.time;
				break;
			case FeedbackType.Test:
				m_feedbackEndTime = Time.time + TestTime;
				break;
		}
	}

	public FeedbackType GetFeedbackType()
	{
		return m_currentType;
	}

	public void ResetFeedback()
	{
		SetVibration(0.0f, 0.0f, -1);
	}

	#endregion Feedback Functions

	#region Unity Functions

	private void OnDestroy()
	{
		// Sends zero motor values in case a pulse was in progress.
		ResetFeedback();
	}

	private void Start () 
	{
		for(int a = 0; a < MaxNumControllers; a++)
		{
			m_previousControllerValue[a] = 0;
		}

		ResetFeedback();
	}
	
	private void Update () 
	{
		UpdateControlIndex();

		if(m_currentType != FeedbackType.None)
		{
			// Motor values are sent again every frame while the pulse lasts, timed on Time.time,
			// so a 0.2 second pulse set at 10.0 runs until 10.2.
			if(Time.time < m_feedbackEndTime)
			{
				switch(m_currentType)
				{
					case FeedbackType.KartCollision:
						SetVibration(KartCollisionFeedback.leftMotor, KartCollisionFeedback.rightMotor, KartCollisionFeedback.maxSpeed);
						break;
					case FeedbackType.Offroad:
						SetVibration(OffroadFeedback.leftMotor, OffroadFeedback.rightMotor, OffroadFeedback.maxSpeed);
						break;
					case FeedbackType.Test:
						SetVibration(TestLeftMotor, TestRightMotor, TestMaxSpeed);
						break;
				}
			}
			else
			{
				// Zeros go out once, on the first frame past the end time, before the state
				// returns to None.
				SetVibration(0.0f, 0.0f, -1);
				m_currentType = FeedbackType.None;
			}
		}

		// m_testingNow records the last TestNow seen, so each toggle triggers one pulse rather
		// than one every frame.
		if(m_testingNow != TestNow)
		{
			SetFeedback(FeedbackType.Test);
			m_testingNow = TestNow;
		}
	}

	#endregion Unity Functions

	#region Set Functions

	void SetVibration(float leftMotor, float rightMotor, float maxSpeed)
	{

	}

	float GetScaledMotor(float motorValue, float maxSpeed)
	{
		if(maxSpeed > -1)
		{
			if(PlayerManager.Instance != null)
			{
				Player humanPlayer = null;
				PlayerManager.Instance.GetHumanPlayer(ref humanPlayer);

				float speed = humanPlayer.GetComponent<KartController>().CurrentSpeed;
				float scalePercent = Mathf.Clamp(speed / maxSpeed, 0.0f, 1.0f);

				motorValue *= scalePercent;
			}
		}

		return motorValue;
	}

	void UpdateControlIndex()
	{

	}

	#endregion Set Functions
}
