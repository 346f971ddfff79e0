// Stand-in for Unity's coroutine types (Unity engine): Coroutine and the yield instructions the engine loop waits on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Engine.WaitKind m_wait;
        internal int m_waitFrame;
        internal double m_waitUntil;
        internal object m_waitObj;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0) m_until = Time.s_unscaledTime + waitTime;
                if (Time.s_unscaledTime < m_until) return true;
                m_until = -1;
                return false;
            }
        }
        public override void Reset() { m_until = -1; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        internal float m_progress;
        internal bool m_allowSceneActivation = true;
        Action<AsyncOperation> m_completed;

        public bool isDone => IsDoneCore();
        public float progress => m_done ? 1f : ProgressCore();
        /// <summary>
        /// Only stored in this stub, and no queued load reads it; in Unity it sets the order in
        /// which pending asynchronous operations are carried out.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get => m_allowSceneActivation; set => m_allowSceneActivation = value; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else m_completed += value; }
            remove { m_completed -= value; }
        }

        protected virtual bool IsDoneCore() => m_done;
        protected virtual float ProgressCore() => m_progress;

        // Marks the operation finished and raises completed (for the engine and other stand-ins).
        protected internal void SetDone()
        {
            if (m_done) return;
            m_done = true; m_progress = 1f;
            var c = m_completed; m_completed = null;
            if (c != null) Engine.Call(null, () => c(this));
        }
    }
}
