// Stand-in for Unity's audio (UnityEngine: AudioSource, AudioClip, AudioListener): keeps the state, plays no sound.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float m_Length;
        /// <summary>
        /// Every clip reports 44100 Hz and two channels here, while Unity gives the imported file's
        /// own frequency and channel count.
        /// </summary>
        private int m_Frequency = 44100;
        private int m_Channels = 2;

        // For the host: a silent clip of that name and length in seconds.
        internal AudioClip(string clipName, float length)
        {
            name = clipName;
            m_Length = length;
        }

        public float length { get { return m_Length; } }
        public int frequency { get { return m_Frequency; } }
        public int channels { get { return m_Channels; } }
        public int samples { get { return (int)(m_Length * m_Frequency); } }
        public bool isReadyToPlay { get { return true; } }
    }

    public class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Volume = 1f;
        private float m_Pitch = 1f;
        private bool m_Loop;
        private bool m_Mute;
        private bool m_PlayOnAwake = true;
        private float m_MinDistance = 1f;
        private float m_MaxDistance = 500f;

        // Playback state: a clone starts afresh.
        [NonSerialized] private bool playing;
        [NonSerialized] private bool started;
        [NonSerialized] private float playStart;
        [NonSerialized] private float pausedAt = -1f;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }

        // Playing from Play until Stop/Pause, or until the clip has run out (clip.length / pitch of game time) unless it loops.
        // Until Play, Stop or Pause is called, playOnAwake decides, counting from the source's creation.
        public bool isPlaying
        {
            get
            {
                bool on = started ? playing : (m_PlayOnAwake && m_Clip != null);
                if (!on || m_Clip == null || !enabled || !gameObject.activeInHierarchy)
                    return false;
                if (m_Loop)
                    return true;
                float speed = Math.Abs(m_Pitch) > 0f ? Math.Abs(m_Pitch) : 1f;
                return Time.time - playStart < m_Clip.length / speed;
            }
        }

        // Seconds into the clip.
        public float time
        {
            get
            {
                if (pausedAt >= 0f)
                    return pausedAt;
                if (!isPlaying)
                    return 0f;
                float t = (Time.time - playStart) * Math.Abs(m_Pitch);
                return m_Loop && m_Clip.length > 0f ? t % m_Clip.length : t;
            }
        }

        public void Play()
        {
            started = true;
            playing = true;
            playStart = Time.time - (pausedAt >= 0f ? pausedAt / (Math.Abs(m_Pitch) > 0f ? Math.Abs(m_Pitch) : 1f) : 0f);
            pausedAt = -1f;
        }

        /// <summary>
        /// The delay is ignored and playback starts at once. Unity waits that many samples, counted
        /// at 44.1 kHz, before starting.
        /// </summary>
        public void Play(ulong delay) { Play(); }

        public void Stop()
        {
            started = true;
            playing = false;
            pausedAt = -1f;
        }

        public void Pause()
        {
            if (isPlaying)
                pausedAt = time;
            started = true;
            playing = false;
        }

        // A one-off sound over whatever plays: nothing to keep.
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        /// <summary>
        /// Nothing is created or heard here. Unity spawns a temporary object with an AudioSource
        /// that plays the clip at that position and is destroyed once the clip ends.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }

        internal override void OnCreated()
        {
            base.OnCreated();
            playStart = Time.time;
        }
    }

    public class AudioListener : Behaviour
    {
        private static float s_Volume = 1f;

        // The master volume, 0..1.
        public static float volume { get { return s_Volume; } set { s_Volume = value; } }
        public static bool pause { get; set; }
    }
}
