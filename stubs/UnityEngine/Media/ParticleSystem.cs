// Stand-in for UnityEngine.ParticleSystem (Unity engine): a system plays for main.duration of simulated time (loop keeps it playing; defaults: 1 s, no loop); emitted particles are only counted, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        // Stand-in defaults: a one-shot effect of 1 s (Unity's new-system defaults are 5 s, looping),
        // so code that waits while isPlaying goes on.
        float m_Duration = 1f;
        bool m_Loop = false;
        bool m_PlayOnAwake = true;
        float m_StartLifetime = 5f;
        float m_SimulationSpeed = 1f;
        bool m_EmissionEnabled = true;
        float m_RateOverTime = 10f;

        bool m_Playing;
        bool m_Paused;
        float m_StartTime;
        float m_PausedAt;
        List<float> m_DeathsField = new List<float>();   // simulated time at which each emitted particle dies
        int m_OwnerId;

        public ParticleSystem() { m_OwnerId = GetInstanceID(); }

        // A copy made by Instantiate gets its own particle list on first use.
        List<float> m_ParticleDeaths
        {
            get
            {
                if (m_OwnerId != GetInstanceID()) { m_DeathsField = new List<float>(m_DeathsField); m_OwnerId = GetInstanceID(); }
                return m_DeathsField;
            }
        }
        bool m_Started;

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            /// <summary>
            /// Can be set while the system is playing, unlike Unity, which reports an error when
            /// duration is set on a playing system.
            /// </summary>
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = Math.Max(0.05f, value); } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public float startLifetimeMultiplier { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public float simulationSpeed { get { return m_System.m_SimulationSpeed; } set { m_System.m_SimulationSpeed = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public float rateOverTimeMultiplier { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        [Obsolete("duration property is deprecated. Use main.duration instead.")]
        public float duration { get { return m_Duration; } }
        [Obsolete("loop property is deprecated. Use main.loop instead.")]
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        float Now { get { return Time.time; } }

        float Elapsed
        {
            get
            {
                if (!m_Playing) return 0f;
                return ((m_Paused ? m_PausedAt : Now) - m_StartTime) * m_SimulationSpeed;
            }
        }

        bool Emitting
        {
            get
            {
                if (!m_Playing) return false;
                if (m_Loop) return true;
                if (Elapsed < m_Duration) return true;
                return false;
            }
        }

        public bool isEmitting { get { return Emitting && !m_Paused; } }
        public bool isPlaying { get { return !m_Paused && (Emitting || particleCount > 0); } }
        public bool isPaused { get { return m_Paused; } }
        public bool isStopped { get { return !m_Paused && !isPlaying; } }

        public float time
        {
            get { return m_Loop ? Elapsed % m_Duration : Math.Min(Elapsed, m_Duration); }
            set { if (m_Playing) m_StartTime = (m_Paused ? m_PausedAt : Now) - value / Math.Max(1e-4f, m_SimulationSpeed); }
        }

        /// <summary>
        /// Only Emit adds particles. A playing system with emission enabled adds none here, while
        /// Unity emits rateOverTime particles per second, so a system that has only been played
        /// keeps a count of 0.
        /// </summary>
        public int particleCount
        {
            get
            {
                float now = Now;
                m_ParticleDeaths.RemoveAll(t => t <= now);
                return m_ParticleDeaths.Count;
            }
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            if (m_Paused)
            {
                m_StartTime += Now - m_PausedAt;
                m_Paused = false;
            }
            else if (!Emitting)
            {
                m_Playing = true;
                m_StartTime = Now;
            }
            if (withChildren) ForChildren(c => c.Play(false));
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_Playing = false;
            m_Paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_ParticleDeaths.Clear();
            if (withChildren) ForChildren(c => c.Stop(false, stopBehavior));
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            if (m_Playing && !m_Paused)
            {
                m_Paused = true;
                m_PausedAt = Now;
            }
            if (withChildren) ForChildren(c => c.Pause(false));
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            m_ParticleDeaths.Clear();
            if (withChildren) ForChildren(c => c.Clear(false));
        }

        /// <summary>
        /// There is no cap on the count here, unlike Unity, which emits no particles beyond
        /// main.maxParticles (1000 by default).
        /// </summary>
        public void Emit(int count)
        {
            float death = Now + m_StartLifetime / Math.Max(1e-4f, m_SimulationSpeed);
            for (int i = 0; i < count; i++) m_ParticleDeaths.Add(death);
        }

        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            if (restart || !m_Playing) { m_Playing = true; m_StartTime = Now; }
            m_Paused = true;
            m_PausedAt = Now;
            m_StartTime -= t / Math.Max(1e-4f, m_SimulationSpeed);
            if (withChildren) ForChildren(c => c.Simulate(t, false, restart));
        }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            if (Emitting || particleCount > 0) return true;
            if (!withChildren) return false;
            foreach (var c in GetComponentsInChildren<ParticleSystem>())
                if ((object)c != this && c.IsAlive(false)) return true;
            return false;
        }

        void ForChildren(Action<ParticleSystem> action)
        {
            foreach (var c in GetComponentsInChildren<ParticleSystem>())
                if ((object)c != this) action(c);
        }

        private void Start()
        {
            if (m_Started) return;
            m_Started = true;
            if (m_PlayOnAwake && !m_Playing) Play(false);
        }
    }
}
