/*
 * Plays the AudioSource once at start. After each play ends it waits a random delay and replays at
 * a random pitch, keeping the source silent outside the Game state.
 */
using UnityEngine;

public class RandomAudioPlayer : MonoBehaviour
{
    [SerializeField]
    private float MinRandomTime;
    [SerializeField]
    private float MaxRandomTime;
    [SerializeField]
    private float MinRandomPitch;
    [SerializeField]
    private float MaxRandomPitch;

    /// <summary>
    /// Next play time; 0.0 means nothing is scheduled.
    /// </summary>
    private float m_timeToPlay;
    private float m_volume;
    
	// Use this for initialization
	void Start ()
    {
        m_volume = GetComponent<AudioSource>().volume;
        GetComponent<AudioSource>().Play();
	}

    void SetTimeToPlay()
    {
        m_timeToPlay = Time.time + Random.Range(MinRandomTime, MaxRandomTime);
    }

	// Update is called once per frame
	void Update ()
    {
        if (GameEntry.Instance != null && GameEntry.Instance.GetCurrentState() != GameEntry.GameState.Game)
        {
            // Muted here; the volume it started with comes back in the game state.
            GetComponent<AudioSource>().volume = 0.0f;
            return;
        }
        GetComponent<AudioSource>().volume = m_volume;

        // Schedules only once the clip has stopped. With times 2 and 5 and Time.time 10, the clip
        // replays between 12 and 15.
        if (m_timeToPlay == 0.0f && !GetComponent<AudioSource>().isPlaying)
        {
            SetTimeToPlay();
        }

        if (m_timeToPlay > 0.0f)
        {
            if (Time.time > m_timeToPlay)
            {
                m_timeToPlay = 0.0f;

                // With pitches 0.9 and 1.1, the pitch is 0.9 plus a value from 0 to 0.2.
                GetComponent<AudioSource>().pitch = MinRandomPitch + (Random.Range(0.0f, MaxRandomPitch - MinRandomPitch)); 
                GetComponent<AudioSource>().Play();
            }
        }
	}
}
