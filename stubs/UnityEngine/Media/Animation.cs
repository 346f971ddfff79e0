// Stand-in for UnityEngine.Animation, AnimationClip and AnimationState (Unity engine, legacy animation): clips play for their length in simulated time, nothing is animated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        float m_Length;

        // Settable here (Unity computes it from the curves) so a scene table or test can give a length.
        public float length { get { return m_Length; } set { m_Length = value; } }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        /// <summary>
        /// Here this is true only when the length is zero or below. In Unity it is true when the
        /// clip has no curves and no events, whatever length was given.
        /// </summary>
        public bool empty { get { return m_Length <= 0f; } }
        public Bounds localBounds { get; set; }
    }

    public class AnimationState
    {
        internal float startTime;
        internal bool playing;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public bool enabled { get { return playing; } set { if (value && !playing) startTime = Time.time; playing = value; } }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        public float time
        {
            get { return playing ? (Time.time - startTime) * speed : 0f; }
            set { startTime = Time.time - (speed != 0f ? value / speed : 0f); }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 1f; }
            set { time = value * length; }
        }

        public float normalizedSpeed
        {
            get { return length > 0f ? speed / length : speed; }
            set { speed = value * length; }
        }

        internal bool IsRunning(WrapMode fallback)
        {
            if (!playing) return false;
            WrapMode mode = wrapMode == WrapMode.Default ? fallback : wrapMode;
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
            if (speed == 0f) return true;
            if (time >= length)
            {
                playing = false;
                return false;
            }
            return true;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> m_StatesField = new List<AnimationState>();
        AnimationClip m_Clip;
        int m_OwnerId;

        public Animation() { m_OwnerId = GetInstanceID(); }

        // A copy made by Instantiate gets its own states on first use.
        List<AnimationState> m_States
        {
            get
            {
                if (m_OwnerId != GetInstanceID())
                {
                    var copy = new List<AnimationState>();
                    foreach (var s in m_StatesField)
                        copy.Add(new AnimationState(s.clip, s.name) { wrapMode = s.wrapMode, speed = s.speed, weight = s.weight, layer = s.layer, playing = s.playing, startTime = s.startTime });
                    m_StatesField = copy;
                    m_OwnerId = GetInstanceID();
                }
                return m_StatesField;
            }
        }

        public AnimationClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; if (value != null && GetState(value.name) == null) AddClip(value, value.name); }
        }

        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }

        public bool isPlaying
        {
            get
            {
                foreach (var s in m_States)
                    if (s.IsRunning(wrapMode)) return true;
                return false;
            }
        }

        public AnimationState this[string name] { get { return GetState(name); } }

        AnimationState GetState(string name)
        {
            foreach (var s in m_States)
                if (s.name == name) return s;
            return null;
        }

        public bool Play() { return m_Clip != null && Play(m_Clip.name); }

        /// <summary>
        /// Stops every state, whatever its layer, and restarts this one from time 0 even if it was
        /// already running. Unity by default stops only states on the same layer and does not
        /// rewind a state that is already playing.
        /// </summary>
        public bool Play(string animation)
        {
            AnimationState state = GetState(animation);
            if (state == null) return false;
            foreach (var s in m_States) s.playing = false;
            state.playing = true;
            state.startTime = Time.time;
            return true;
        }

        public void Stop()
        {
            foreach (var s in m_States) s.playing = false;
        }

        public void Stop(string name)
        {
            AnimationState state = GetState(name);
            if (state != null) state.playing = false;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = GetState(name);
            return state != null && state.IsRunning(wrapMode);
        }

        /// <summary>
        /// Both overloads just call Play, so the switch is instant and fadeLength is ignored. In
        /// Unity, CrossFade blends the new state in and the others out over the fade length.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            AnimationState old = GetState(newName);
            if (old != null) m_States.Remove(old);
            m_States.Add(new AnimationState(clip, newName));
        }

        public void RemoveClip(string clipName)
        {
            AnimationState state = GetState(clipName);
            if (state != null) m_States.Remove(state);
        }

        public int GetClipCount() { return m_States.Count; }

        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }

        private void Start()
        {
            if (playAutomatically && m_Clip != null) Play();
        }
    }
}
