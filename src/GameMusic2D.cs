/*
 * Plays music at a volume that follows the profile music setting and drops as the fade alpha
 * rises, starting playback once that volume passes 0.2.
 */
using UnityEngine;

public class GameMusic2D : MonoBehaviour {
    
    private AudioSource m_audioSource;
    private float m_defaultVolume;
    /// <summary>
    /// Cleared at the end of each UpdateVolumes, so an override only blocks the profile value for
    /// one update.
    /// </summary>
    private bool m_overrideVolume;

    private bool m_waitForPlay = true;

    public void OverrideDefaultVolume(float vol)
    {
        m_overrideVolume = true;
        m_defaultVolume = vol;
    }

    public float GetVolume()
    {
        return m_defaultVolume;
    }

	// Use this for initialization
    void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();
        if (m_audioSource)
        {
            // Ignoring listener volume leaves this class's scaling in sole control, and a volume
            // of zero keeps it silent until the first update.
            m_audioSource.ignoreListenerVolume = true;
            m_audioSource.volume = 0.0f;

            if (ProfileManager.Instance)
            {
                m_defaultVolume = ProfileManager.Instance.MusicVolume;
            }
            else
            {
                m_defaultVolume = 1.0f;
            }
        }
    }
	void Start () {
        UpdateVolumes();
    }
	
	// Update is called once per frame
	void Update () {
        // Plays at most once, because m_waitForPlay is never reset here. Example: volume 1.0 and
        // fade alpha 0.5 give 1.0 * 0.5 * 0.8 = 0.4, which is enough to start.
        if (m_waitForPlay && m_audioSource.isPlaying == false && m_audioSource.volume > 0.2f)
        {
            m_waitForPlay = false;
            m_audioSource.Play();
        }


        UpdateVolumes();
	}

    void UpdateVolumes()
    {
        if(ProfileManager.Instance == null)
        {
            return;
        }

        if (!m_overrideVolume && Mathf.Abs(m_audioSource.volume - ProfileManager.Instance.MusicVolume) > 0.001f &&
            FadeManager.Instance.FinishedFading() == true)
        {
            m_defaultVolume = ProfileManager.Instance.MusicVolume;
        }

        m_audioSource.volume = m_defaultVolume * (1.0f - FadeManager.Instance.GetFadeAlpha()) * 0.8f;
        m_overrideVolume = false;
    }
}
