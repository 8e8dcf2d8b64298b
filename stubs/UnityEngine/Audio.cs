// Stand-in for the Unity engine (not the engine): audio sources, clips, listener and filters are
// plain holders that keep what is set on them. No sound is made; a playing source counts its time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] float m_startTime = -1f;
        /// <summary>Every clip PlayClipAtPoint was asked to play, for a host to read.</summary>
        public static readonly List<AudioClip> PlayedAtPoint = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float minDistance { get; set; } = 1f;
        public AudioClip lastOneShot { get; private set; }
        public bool isPlaying
        {
            get { return m_startTime >= 0 && clip != null && (loop || Time.time - m_startTime < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch))); }
        }
        public float time { get { return isPlaying ? Time.time - m_startTime : 0f; } set { m_startTime = Time.time - value; } }
        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        public void Play() { m_startTime = Time.time; }
        public void Stop() { m_startTime = -1f; }
        public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { lastOneShot = clip; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayedAtPoint.Add(clip); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { PlayedAtPoint.Add(clip); }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioLowPassFilter : Behaviour
    {
    }
}
