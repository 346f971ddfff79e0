// Stand-in for SmoothMoves.BoneAnimation (SmoothMoves): plays named clips over simulated frames and raises their user triggers; no bones are drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SmoothMoves
{
    public delegate void UserTriggerDelegate(UserTriggerEvent triggerEvent);

    public class UserTriggerEvent
    {
        public string animationName;
        public string boneName;
        public string tag;
        public float time;
        public float normalizedTime;
    }

    public class AnimationStateSM
    {
        internal readonly List<UserTriggerEvent> triggers = new List<UserTriggerEvent>();
        internal bool playing;

        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length => clip.length;
        public float normalizedTime { get => length > 0f ? time / length : 1f; set => time = value * length; }
        public WrapMode wrapMode { get => clip.wrapMode; set => clip.wrapMode = value; }
        public bool enabled { get => playing; set => playing = value; }
    }

    public class BoneAnimation : MonoBehaviour
    {
        // The clips a character's animation data would hold: length in seconds, wrap mode and user triggers (time, tag).
        // A clip played without a definition lasts defaultClipLength, plays once and has no triggers.
        static readonly Dictionary<string, KeyValuePair<float, WrapMode>> s_clips = new Dictionary<string, KeyValuePair<float, WrapMode>>();
        static readonly Dictionary<string, List<KeyValuePair<float, string>>> s_triggers = new Dictionary<string, List<KeyValuePair<float, string>>>();
        public static float defaultClipLength = 1f;

        public static void DefineClip(string clipName, float length, WrapMode wrapMode, params KeyValuePair<float, string>[] userTriggers)
        {
            s_clips[clipName] = new KeyValuePair<float, WrapMode>(length, wrapMode);
            s_triggers[clipName] = new List<KeyValuePair<float, string>>(userTriggers ?? new KeyValuePair<float, string>[0]);
        }

        readonly List<AnimationStateSM> m_states = new List<AnimationStateSM>();
        AnimationStateSM m_current;
        UserTriggerDelegate m_userTriggers;

        public AnimationStateSM[] mAnimationStates => m_states.ToArray();
        public AnimationClip clip => m_current != null ? m_current.clip : null;
        public bool isPlaying => m_current != null && m_current.playing;
        public AnimationStateSM this[string clipName] => GetState(clipName);

        public void RegisterUserTriggerDelegate(UserTriggerDelegate userTriggerDelegate) { m_userTriggers += userTriggerDelegate; }
        public void UnregisterUserTriggerDelegate(UserTriggerDelegate userTriggerDelegate) { m_userTriggers -= userTriggerDelegate; }

        public bool IsPlaying(string clipName) => m_current != null && m_current.playing && m_current.name == clipName;

        // As Unity's legacy Animation: a clip that is already playing goes on; any other clip replaces the current one from its start.
        public bool Play(string clipName)
        {
            if (IsPlaying(clipName)) return true;
            Stop();
            m_current = GetState(clipName);
            m_current.time = 0f;
            m_current.playing = true;
            return true;
        }

        public void Stop()
        {
            if (m_current != null) { m_current.playing = false; m_current.time = 0f; }
        }

        public void Stop(string clipName)
        {
            if (IsPlaying(clipName)) Stop();
        }

        AnimationStateSM GetState(string clipName)
        {
            foreach (var s in m_states) if (s.name == clipName) return s;
            var def = s_clips.TryGetValue(clipName, out var d) ? d : new KeyValuePair<float, WrapMode>(defaultClipLength, WrapMode.Once);
            var state = new AnimationStateSM { name = clipName, clip = new AnimationClip { name = clipName, length = def.Key, wrapMode = def.Value } };
            if (s_triggers.TryGetValue(clipName, out var trig))
                foreach (var kv in trig)
                    state.triggers.Add(new UserTriggerEvent { animationName = clipName, tag = kv.Value, time = kv.Key, normalizedTime = def.Key > 0f ? kv.Key / def.Key : 0f });
            m_states.Add(state);
            return state;
        }

        void Update()
        {
            var s = m_current;
            if (s == null || !s.playing) return;
            float from = s.time, to = from + Time.deltaTime * s.speed, len = s.length;
            // PingPong wraps the same way as Loop here, so time starts again at zero, whereas
            // Unity's WrapMode.PingPong plays the clip forward and then backward.
            bool loops = s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong;
            if (!loops && to >= len)
            {
                Fire(s, from, len, true);
                // Here time stays at the clip's length once a clip that does not loop ends, while
                // Unity's WrapMode.Once rewinds a finished clip to its start.
                s.time = len;
                if (s.wrapMode != WrapMode.ClampForever) s.playing = false;
                return;
            }
            if (loops && len > 0f && to >= len)
            {
                Fire(s, from, len, true);
                to -= len * (float)Math.Floor(to / len);
                Fire(s, 0f, to, false);
            }
            else Fire(s, from, to, false);
            s.time = to;
        }

        // Triggers whose time lies in [from, to), or [from, to] at the clip's end.
        void Fire(AnimationStateSM s, float from, float to, bool toEnd)
        {
            foreach (var t in s.triggers)
            {
                if (t.time < from || t.time > to || (!toEnd && t.time == to)) continue;
                if (m_current != s || !s.playing) return;
                m_userTriggers?.Invoke(t);
            }
        }
    }
}
