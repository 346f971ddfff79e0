// Stand-in for UnityEngine.Animator, AnimatorStateInfo, AnimatorClipInfo, RuntimeAnimatorController and StateMachineBehaviour (Unity engine): parameters and a current state, no pose.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A state machine without a graph. Each change of a trigger, bool or int parameter (and each
    // Play/CrossFade) enters a state on the Animator's next update: a trigger "T" enters state "T",
    // a bool "B" enters "B=true" or "B=false" (only if its value at the update differs from the
    // last one entered), an int "I" enters "I=3", Play("S") enters "S".
    // A state is finished as soon as it is entered (normalizedTime >= 1), or once its clip has
    // played when the controller has a clip of the state's name; one update later it is left for
    // defaultState. StateMachineBehaviours added with AddBehaviour get OnStateEnter /
    // OnStateUpdate / OnStateExit for their state (or for every state when stateName is null).
    public class Animator : Behaviour
    {
        public const string BaseLayerName = "Base Layer";

        enum ParamType { Float, Int, Bool, Trigger }

        class Param
        {
            public ParamType type;
            public float f;
            public int i;
            public bool b;
        }

        class BehaviourEntry
        {
            public StateMachineBehaviour behaviour;
            public string stateName;
        }

        Dictionary<string, Param> m_ParamsField = new Dictionary<string, Param>();
        List<string> m_PendingField = new List<string>();
        List<BehaviourEntry> m_BehavioursField = new List<BehaviourEntry>();
        int m_OwnerId;
        string m_DefaultState = "Idle";
        string m_State;
        float m_StateEnterTime;
        int m_StateEnterUpdate;
        int m_Updates;

        static readonly Dictionary<int, string> s_HashNames = new Dictionary<int, string>();

        public Animator() { m_OwnerId = GetInstanceID(); }

        // A copy made by Instantiate shares the original's collections until it first uses them.
        void Own()
        {
            if (m_OwnerId == GetInstanceID()) return;
            var ps = new Dictionary<string, Param>();
            foreach (var kv in m_ParamsField) ps[kv.Key] = new Param { type = kv.Value.type, f = kv.Value.f, i = kv.Value.i, b = kv.Value.b };
            m_ParamsField = ps;
            m_PendingField = new List<string>(m_PendingField);
            m_BehavioursField = new List<BehaviourEntry>(m_BehavioursField);
            m_OwnerId = GetInstanceID();
        }

        Dictionary<string, Param> m_Params { get { Own(); return m_ParamsField; } }
        List<string> m_Pending { get { Own(); return m_PendingField; } }
        List<BehaviourEntry> m_Behaviours { get { Own(); return m_BehavioursField; } }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        /// <summary>
        /// This stub always reports true, whereas Unity reports false until the Animator has been
        /// initialized with a controller.
        /// </summary>
        public bool isInitialized { get { return true; } }
        /// <summary>
        /// The layer count is fixed at 1 in this stub, whereas Unity returns the number of layers
        /// in the assigned controller.
        /// </summary>
        public int layerCount { get { return 1; } }

        // Stand-in only: the state entered at start, after Rebind and after each finished state.
        public string defaultState
        {
            get { return m_DefaultState; }
            set { m_DefaultState = value; if (m_State == null || m_State == m_DefaultState) m_State = value; }
        }

        // Stand-in only: attaches a behaviour to the state named stateName (null: every state).
        public void AddBehaviour(StateMachineBehaviour behaviour, string stateName = null)
        {
            if ((object)behaviour == null) return;
            m_Behaviours.Add(new BehaviourEntry { behaviour = behaviour, stateName = StripLayer(stateName) });
        }

        // Stand-in only: the behaviours attached so far.
        public StateMachineBehaviour[] behaviours
        {
            get
            {
                var list = new List<StateMachineBehaviour>();
                foreach (var e in m_Behaviours) list.Add(e.behaviour);
                return list.ToArray();
            }
        }

        public static int StringToHash(string name)
        {
            int hash = (int)Crc32(name ?? string.Empty);
            lock (s_HashNames) s_HashNames[hash] = name ?? string.Empty;
            return hash;
        }

        static uint Crc32(string s)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(s))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }

        static string NameOf(int id)
        {
            string name;
            lock (s_HashNames) return s_HashNames.TryGetValue(id, out name) ? name : id.ToString();
        }

        static string StripLayer(string stateName)
        {
            if (stateName != null && stateName.StartsWith(BaseLayerName + ".", StringComparison.Ordinal))
                return stateName.Substring(BaseLayerName.Length + 1);
            return stateName;
        }

        /// <summary>
        /// A parameter that has not been defined is created on its first use in this stub, whereas
        /// Unity logs a warning and ignores the call.
        /// </summary>
        Param GetParam(string name, ParamType type)
        {
            StringToHash(name);
            Param p;
            if (!m_Params.TryGetValue(name, out p))
            {
                p = new Param { type = type };
                m_Params[name] = p;
            }
            return p;
        }

        public void SetTrigger(string name)
        {
            var p = GetParam(name, ParamType.Trigger);
            p.type = ParamType.Trigger;
            p.b = true;
            if (!m_Pending.Contains(name)) m_Pending.Add(name);
        }

        public void SetTrigger(int id) { SetTrigger(NameOf(id)); }

        public void ResetTrigger(string name)
        {
            var p = GetParam(name, ParamType.Trigger);
            p.b = false;
            m_Pending.Remove(name);
        }

        public void ResetTrigger(int id) { ResetTrigger(NameOf(id)); }

        public void SetBool(string name, bool value)
        {
            var p = GetParam(name, ParamType.Bool);
            if (p.b == value) return;
            p.b = value;
            // The update acts on the value set last, as Unity's does: a change that undoes one still pending takes it back.
            if (!m_Pending.Remove(name + (value ? "=false" : "=true"))) m_Pending.Add(name + (value ? "=true" : "=false"));
        }

        public void SetBool(int id, bool value) { SetBool(NameOf(id), value); }

        public bool GetBool(string name)
        {
            Param p;
            return m_Params.TryGetValue(name, out p) && p.b;
        }

        public bool GetBool(int id) { return GetBool(NameOf(id)); }

        public void SetInteger(string name, int value)
        {
            var p = GetParam(name, ParamType.Int);
            if (p.i == value) return;
            p.i = value;
            m_Pending.Add(name + "=" + value);
        }

        public void SetInteger(int id, int value) { SetInteger(NameOf(id), value); }

        public int GetInteger(string name)
        {
            Param p;
            return m_Params.TryGetValue(name, out p) ? p.i : 0;
        }

        public int GetInteger(int id) { return GetInteger(NameOf(id)); }

        public void SetFloat(string name, float value) { GetParam(name, ParamType.Float).f = value; }
        /// <summary>
        /// The damping arguments are ignored in this stub, so the value is set at once, whereas
        /// Unity moves the parameter toward it over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value) { SetFloat(NameOf(id), value); }

        public float GetFloat(string name)
        {
            Param p;
            return m_Params.TryGetValue(name, out p) ? p.f : 0f;
        }

        public float GetFloat(int id) { return GetFloat(NameOf(id)); }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        /// <summary>
        /// The layer and normalizedTime are ignored in this stub, so the state always starts from
        /// its beginning, whereas Unity starts it at the given normalized time.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            StringToHash(StripLayer(stateName));
            m_Pending.Add("\u0001" + StripLayer(stateName));
        }

        public void Play(int stateNameHash) { Play(NameOf(stateNameHash)); }
        public void Play(int stateNameHash, int layer) { Play(NameOf(stateNameHash)); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Play(NameOf(stateNameHash)); }

        /// <summary>
        /// The transition duration is ignored in this stub, so this acts exactly as Play, whereas
        /// Unity blends from the current state over that duration.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTime) { Play(stateName); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) { Play(stateHashName); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer) { Play(stateHashName); }

        /// <summary>
        /// This stub is never in a transition, whereas Unity returns true while a transition on the
        /// layer is running.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return MakeInfo(CurrentState, m_StateEnterTime);
        }

        /// <summary>
        /// This stub always returns an empty info, whereas Unity describes the destination state
        /// while a transition is running.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = FindClip(CurrentState);
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(clip, 1f) };
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (var e in m_Behaviours)
                if (e.behaviour is T) return (T)e.behaviour;
            return null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var list = new List<T>();
            foreach (var e in m_Behaviours)
                if (e.behaviour is T) list.Add((T)e.behaviour);
            return list.ToArray();
        }

        public void Rebind()
        {
            m_Pending.Clear();
            foreach (var p in m_Params.Values)
                if (p.type == ParamType.Trigger) p.b = false;
            m_State = m_DefaultState;
            m_StateEnterTime = Time.time;
            m_StateEnterUpdate = m_Updates;
        }

        string CurrentState { get { return m_State ?? m_DefaultState; } }

        AnimationClip FindClip(string state)
        {
            if (runtimeAnimatorController == null || runtimeAnimatorController.animationClips == null) return null;
            foreach (var clip in runtimeAnimatorController.animationClips)
                if (clip != null && clip.name == state) return clip;
            return null;
        }

        AnimatorStateInfo MakeInfo(string state, float enterTime)
        {
            AnimationClip clip = FindClip(state);
            float length = clip != null && clip.length > 0f ? clip.length : 1f;
            float elapsed = (Time.time - enterTime) * Math.Abs(speed);
            float normalized = clip != null && clip.length > 0f ? elapsed / length : Math.Max(1f, elapsed / length);
            return new AnimatorStateInfo(state, BaseLayerName + "." + state, normalized, length, speed,
                clip != null && clip.wrapMode == WrapMode.Loop);
        }

        // The Unity method: advances the state machine by one step (the time itself plays no part).
        public void Update(float deltaTime)
        {
            Step();
        }

        private void LateUpdate()
        {
            Step();
        }

        void Step()
        {
            m_Updates++;
            if (m_State == null) EnterState(m_DefaultState);
            if (m_State != m_DefaultState && m_StateEnterUpdate < m_Updates && MakeInfo(m_State, m_StateEnterTime).normalizedTime >= 1f) ChangeState(m_DefaultState);
            while (m_Pending.Count > 0)
            {
                string ev = m_Pending[0];
                m_Pending.RemoveAt(0);
                string target;
                Param p;
                if (ev.Length > 0 && ev[0] == '\u0001') target = ev.Substring(1);
                else if (m_Params.TryGetValue(ev, out p) && p.type == ParamType.Trigger)
                {
                    if (!p.b) continue;
                    p.b = false;
                    target = ev;
                }
                else target = ev;
                ChangeState(target);
            }
            var info = MakeInfo(CurrentState, m_StateEnterTime);
            foreach (var e in m_Behaviours.ToArray())
                if (e.stateName == null || e.stateName == CurrentState)
                    Call(() => e.behaviour.OnStateUpdate(this, info, 0));
        }

        void ChangeState(string target)
        {
            var oldInfo = MakeInfo(CurrentState, m_StateEnterTime);
            string old = CurrentState;
            foreach (var e in m_Behaviours.ToArray())
                if (e.stateName == null || e.stateName == old)
                    Call(() => e.behaviour.OnStateExit(this, oldInfo, 0));
            EnterState(target);
        }

        void EnterState(string target)
        {
            StringToHash(target);
            m_State = target;
            m_StateEnterTime = Time.time;
            m_StateEnterUpdate = m_Updates;
            var info = MakeInfo(target, m_StateEnterTime);
            foreach (var e in m_Behaviours.ToArray())
                if (e.stateName == null || e.stateName == target)
                    Call(() => e.behaviour.OnStateEnter(this, info, 0));
        }

        // As in Unity, an exception in a behaviour is logged and the state machine goes on.
        static void Call(Action callback)
        {
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public struct AnimatorStateInfo
    {
        string m_ShortName;
        string m_FullName;
        int m_FullPathHash;
        int m_ShortNameHash;
        float m_NormalizedTime;
        float m_Length;
        float m_Speed;
        bool m_Loop;

        internal AnimatorStateInfo(string shortName, string fullName, float normalizedTime, float length, float speed, bool loop)
        {
            m_ShortName = shortName;
            m_FullName = fullName;
            m_ShortNameHash = Animator.StringToHash(shortName);
            m_FullPathHash = Animator.StringToHash(fullName);
            m_NormalizedTime = normalizedTime;
            m_Length = length;
            m_Speed = speed;
            m_Loop = loop;
        }

        public bool IsName(string name)
        {
            if (name == null || m_ShortName == null) return false;
            return name == m_ShortName || name == m_FullName;
        }

        /// <summary>
        /// This stub never matches a tag, whereas Unity compares against the tag set on the state.
        /// </summary>
        public bool IsTag(string tag) { return false; }

        public int fullPathHash { get { return m_FullPathHash; } }
        public int shortNameHash { get { return m_ShortNameHash; } }
        [Obsolete("Use AnimatorStateInfo.fullPathHash instead.")]
        public int nameHash { get { return m_FullPathHash; } }
        /// <summary>
        /// The tag hash is fixed at 0 in this stub, whereas Unity returns the hash of the state's
        /// tag.
        /// </summary>
        public int tagHash { get { return 0; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        /// <summary>
        /// The speed multiplier is fixed at 1 in this stub, whereas Unity returns the value of the
        /// state's multiplier parameter.
        /// </summary>
        public float speedMultiplier { get { return 1f; } }
        public bool loop { get { return m_Loop; } }
    }

    public struct AnimatorClipInfo
    {
        AnimationClip m_Clip;
        float m_Weight;

        internal AnimatorClipInfo(AnimationClip clip, float weight) { m_Clip = clip; m_Weight = weight; }

        public AnimationClip clip { get { return m_Clip; } }
        public float weight { get { return m_Weight; } }
    }

    public class RuntimeAnimatorController : Object
    {
        // Settable here so a scene table or test can give the controller its clips.
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
