/*
 * Wraps Unity time with a pause switch. Pause sets m_paused and sets Time.timeScale to 0 or 1, so
 * unpausing always restores a scale of 1. While paused, DeltaTime and SmoothedDeltaTime return 0.
 * Each frame Update moves the last recorded time into m_prevTime and stores Time.time in
 * m_currentTime, which CurrentTime and PrevTime report.
 */
using UnityEngine;

public class GameTime : MonoBehaviour
{
    #region Variables

    public static GameTime Instance = null;

    private bool m_paused;

    #endregion Variables

    #region Member Variables

    private float m_currentTime = 0;
    private float m_prevTime = 0;

    #endregion Member Variables
    #region Functions

    #endregion Functions

    #region Unity Functions
    
	void Awake () 
    {
        if (!Instance)
            Instance = this;
	}

	void Start ()
    {
        m_paused = false;
    }
	
	void Update ()
    {
        m_prevTime = m_currentTime;
        m_currentTime = Time.time;
    }

    #endregion Unity Functions

    #region Time functions

    public float DeltaTime()
    {
        if (m_paused)
            return 0;
 
        return Time.deltaTime;
    }

    public float SmoothedDeltaTime()
    {
        if (m_paused)
            return 0;

        return Time.smoothDeltaTime;
    }

    #endregion Time functions

    #region Get functions

    public float CurrentTime()
    {
        return m_currentTime;
    }

    public float PrevTime()
    {
        return m_prevTime;
    }

    #endregion Get functions

    #region Pausing

    public void Pause(bool pause)
    {
        m_paused = pause;
        Time.timeScale = pause ? 0 : 1;
    }

    public bool IsPaused()
    {
        return m_paused;
    }
    #endregion Pausing
}
