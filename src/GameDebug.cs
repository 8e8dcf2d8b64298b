/*
 * Drives an on-screen debug display that follows the current camera. Update quits on Escape when
 * no GameEntry exists, and in fly-cam mode shows the camera's first child while m_debugTextTimer
 * is positive. It then refreshes the FPS readout and places this object in front of the camera.
 * Other code writes lines through SetDebugText and SetDetailedText; Start blanks them all and sets
 * the debug plane from m_debugActive.
 */
using UnityEngine;

public class GameDebug : MonoBehaviour 
{
	#region Variables

    public static GameDebug Instance = null;

	[SerializeField] private GameObject m_debugPlane;
	[SerializeField] private TextMesh m_fpsText;
	[SerializeField] TextMesh[] DebugText;
	[SerializeField] private GameObject DetailedDebugText;
	[SerializeField] public int CameraOverrideIndex;
    [SerializeField] GameObject FrameDot;

    ////////////////////////////////////
    //S_FPS////////////////////////////

    private float Accum = 0; // FPS accumulated over the interval 
    private int Frames = 0; // Frames drawn over the interval 
    private float TimeLeft; // Left time for current interval 

    float UpdateInterval = 0.5f;
    string strFPS = "FPS: 0";

    //E_FPS////////////////////////////
    ////////////////////////////////////

    private bool m_debugActive = false;

	#endregion Variables

    #region Enums

    public enum OverrideSpeedState
    {
        None = 0,
        Slow,
        Fast,
        Max
    };

    #endregion Enums

    #region Member Variables

    private CameraManager.CameraType m_prevCamType;

    private float m_debugTextTimer = 0;

    private OverrideSpeedState m_overrideSpeedState = OverrideSpeedState.None;

    public OverrideSpeedState SpeedState
    {
        get { return m_overrideSpeedState; }
    }

    #endregion Member Variables
    #region Functions

    public void SetDebugText(int index, string text)
	{
        // index must fall within the DebugText array.
        DebugText[index].text = text;
    }

	public void SetDetailedText(int index, string text)
	{
		// index picks a child of DetailedDebugText, and that child must carry a TextMesh.
		DetailedDebugText.transform.GetChild(index).GetComponent<TextMesh>().text = text;
	}

	#endregion Functions

	#region Unity Functions

	void Awake()
	{
		if(!Instance)
			Instance = this;
	}

	void Start () 
	{
		for(int a = 0; a < DebugText.Length; ++a)
			SetDebugText(a, string.Empty);

		for(int a = 0; a < DetailedDebugText.transform.childCount; ++a)
			SetDetailedText(a, string.Empty);

		m_debugPlane.gameObject.SetActive(m_debugActive);
	}

	void Update () 
	{
        if(GameEntry.Instance == null && Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        if (CameraManager.Instance.GetCurrentType() == CameraManager.CameraType.DebugFlyCam)
        {
            if (m_debugTextTimer > 0)
                m_debugTextTimer -= 0.0166666675f;

            CameraManager.Instance.GetCurrentCamera().transform.GetChild(0).gameObject.SetActive(m_debugTextTimer > 0);
        }

        UpdateFPS();

        if (CameraManager.Instance)
        {
            // Sits 2 units ahead of and 0.5 below the first camera of the current rig, with the
            // same rotation, so the text stays in view.
            transform.position = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.position;
            transform.position += CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.forward * 2.0f;
            transform.position -= CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.up * 0.5f;
            transform.rotation = CameraManager.Instance.GetCurrentCamera().m_cameraArray[0].transform.rotation;
        }
    }

    void UpdateFPS()
    {
        TimeLeft -= Time.deltaTime;
        // Each frame adds its own rate scaled by timeScale; at 0.02 seconds a frame and timeScale
        // 1 that is 50.
        Accum += Time.timeScale / Time.deltaTime;
        ++Frames;

        // if interval has been reached
        if (TimeLeft <= 0.0)
        {
            // display 
            float fps = Accum / Frames;
            // The mean of the per-frame rates over the interval: 25 frames of 50 each give FPS:
            // 50.00. TimeLeft starts at 0, so the first frame already shows a value.
            strFPS = string.Format("FPS: {0:F2}", fps);
            
            // Adding rather than resetting carries any overshoot into the next 0.5 second
            // interval.
            TimeLeft += UpdateInterval;
            Accum = 0f;
            Frames = 0;

            FrameDot.SetActive(false);
        }

        // The text is written every frame but only changes when an interval ends.
        m_fpsText.text = strFPS;
    }

    #endregion Unity Functions
}
