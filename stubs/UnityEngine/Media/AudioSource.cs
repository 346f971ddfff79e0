// Stand-in for UnityEngine.AudioSource and AudioListener (Unity engine): a source "plays" its clip for the clip's length in simulated (unscaled) time, nothing is heard.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing;
        bool m_Paused;
        float m_StartTime;      // unscaled time at which the playback position was 0
        float m_PausedPosition;
        float m_OneShotEnd = float.NegativeInfinity;
        float m_Volume = 1f;
        float m_Pitch = 1f;
        int m_Priority = 128;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get { return m_Priority; } set { m_Priority = Mathf.Clamp(value, 0, 256); } }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                float pos = Position();
                m_Pitch = value;
                SetPosition(pos);
            }
        }

        static float Now { get { return Time.unscaledTime; } }

        float Position()
        {
            if (!m_Playing) return 0f;
            if (m_Paused) return m_PausedPosition;
            return (Now - m_StartTime) * Math.Abs(m_Pitch);
        }

        void SetPosition(float pos)
        {
            if (m_Paused) m_PausedPosition = pos;
            else m_StartTime = Now - (m_Pitch != 0f ? pos / Math.Abs(m_Pitch) : 0f);
        }

        bool MainPlaying()
        {
            if (!m_Playing || m_Paused || m_Clip == null) return false;
            if (loop) return true;
            if (Position() < m_Clip.length) return true;
            m_Playing = false;
            return false;
        }

        public bool isPlaying
        {
            get { return MainPlaying() || (!m_Paused && Now < m_OneShotEnd); }
        }

        public float time
        {
            get
            {
                if (m_Clip == null || !m_Playing) return 0f;
                float pos = Position();
                float len = m_Clip.length;
                if (len <= 0f) return 0f;
                return loop ? pos % len : Math.Min(pos, len);
            }
            set { if (m_Playing) SetPosition(Math.Max(0f, value)); }
        }

        public int timeSamples
        {
            get { return m_Clip == null ? 0 : (int)(time * m_Clip.frequency); }
            set { if (m_Clip != null && m_Clip.frequency > 0) time = (float)value / m_Clip.frequency; }
        }

        public void Play()
        {
            m_Playing = m_Clip != null;
            m_Paused = false;
            m_StartTime = Now;
        }

        public void Play(ulong delay)
        {
            Play();
            if (m_Clip != null && m_Clip.frequency > 0) m_StartTime = Now + (float)delay / m_Clip.frequency;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            m_StartTime = Now + Math.Max(0f, delay);
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        /// <summary>
        /// volumeScale is ignored in this stub, whereas Unity scales the shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            float end = Now + (m_Pitch != 0f ? clip.length / Math.Abs(m_Pitch) : 0f);
            if (end > m_OneShotEnd) m_OneShotEnd = end;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedPosition = Position();
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            SetPosition(m_PausedPosition);
        }

        /// <summary>
        /// This stub does nothing, whereas Unity creates a temporary object that plays the clip at
        /// the given position and then destroys itself.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }

        private void OnEnable()
        {
            if (playOnAwake && m_Clip != null && !m_Playing) Play();
        }

        private void OnDisable()
        {
            Stop();
        }
    }

    public class AudioListener : Behaviour
    {
        static float s_Volume = 1f;

        public static float volume { get { return s_Volume; } set { s_Volume = Mathf.Clamp01(value); } }
        public static bool pause { get; set; }
    }
}
