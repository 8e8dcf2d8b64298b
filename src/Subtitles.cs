/*
 * Shows a subtitle for a speech clip only while its audio source plays. SetText looks up the clip
 * name in the string table and arms a wait. Update shows the text and background once the source
 * starts playing, then clears both and drops the source once it stops.
 */
using UnityEngine;
using UnityEngine.UI;

public class Subtitles : MonoBehaviour
{
    [SerializeField]
    private Text Textfield;
    [SerializeField]
    private Image Background;
    
    private StringTable m_stringTable;
    private string m_currentTranslation = string.Empty;

    private AudioSource m_currentAudioSource;
    private bool m_waitingForSpeech;
        
    /// <summary>
    /// Does nothing until Start has fetched the string table. A later call replaces the current
    /// clip and source.
    /// </summary>
    public void SetText(AudioClip sfxClip, AudioSource sfxSource)
    {
        if (!m_stringTable)
            return;
        m_currentTranslation = m_stringTable.GetTranslationByIdentifier(sfxClip.name);
        m_currentAudioSource = sfxSource;
        m_waitingForSpeech = true;
    }

    // Use this for initialization
    void Start()
    {
        m_stringTable = GameSystem.Instance.GetStringTable();
        Textfield.text = string.Empty;
        Background.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (m_currentAudioSource)
        {
            if (m_waitingForSpeech)
            {
                // The text stays hidden until the source actually reports that it is playing.
                if (m_currentAudioSource.isPlaying)
                {
                    Textfield.text = m_currentTranslation;
                    Background.gameObject.SetActive(true);
                    m_waitingForSpeech = false;
                }
            }
            else if (!m_currentAudioSource.isPlaying)
            {
                // Once playback ends, everything is cleared, so Update stays idle until the next
                // SetText call.
                Textfield.text = string.Empty;
                Background.gameObject.SetActive(false);
                m_currentTranslation = string.Empty;
                m_currentAudioSource = null;
            }
        }
    }
}
