/*
 * Plays positional music whose minimum distance and volume both scale with the profile music
 * setting, with the volume also dropping as the fade alpha rises. Playback starts once volume
 * reaches 0.2, and again after each re-enable.
 */
using UnityEngine;

public class GameMusic3D : MonoBehaviour {
    private AudioSource m_audioSource;
    private float m_originalMinDistance;
    private float m_defaultVolume;

    private bool m_waitForPlay = true;

    public void OverrideDefaultVolume(float vol)
    {
        m_defaultVolume = vol;
    }

	// Use this for initialization
    void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();
        if (m_audioSource)
        {
            m_audioSource.ignoreListenerVolume = true;
            // Base value that the music setting scales.
            m_originalMinDistance = m_audioSource.minDistance;
            m_audioSource.volume = 0.0f;

            // The profile is read only once it reports Loaded; otherwise full volume is assumed.
            if (ProfileManager.Instance && ProfileManager.Instance.Loaded)
            {
                m_defaultVolume = ProfileManager.Instance.MusicVolume;
            }
            else
            {
                m_defaultVolume = 1.0f;
            }
        }
    }

    void OnEnable()
    {
        m_waitForPlay = true;
    }

	void Start () {
        UpdateVolumes();
    }
	
	// Update is called once per frame
	void Update () {
        if (m_waitForPlay && m_audioSource.isPlaying == false && m_audioSource.volume >= 0.2f)
        {
            m_waitForPlay = false;
            m_audioSource.Play();
        }

        UpdateVolumes();
	}

    void UpdateVolumes()
    {
        if (ProfileManager.Instance == null)
        {
            return;
        }

        // Example: minDistance 10 and setting 0.5 give 5. The profile volume is adopted only when
        // this target changes, so an override holds until the setting changes.
        float optVol = m_originalMinDistance * ProfileManager.Instance.MusicVolume;
        if(Mathf.Abs(m_audioSource.minDistance - optVol) > 0.001f)
        {
            m_audioSource.minDistance = optVol;
            m_defaultVolume = ProfileManager.Instance.MusicVolume;
        }

        m_audioSource.volume = m_defaultVolume * (1.0f - FadeManager.Instance.GetFadeAlpha()) * 0.8f;
    }
}
