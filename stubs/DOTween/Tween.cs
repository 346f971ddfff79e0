// Stand-in for DG.Tweening.Tween and Tweener (DOTween): a tween's state, advanced each frame by the DOTween runner.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween's LoopType also has Incremental, which is missing here.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        public object target;
        public object id;
        public TweenCallback onStart, onUpdate, onComplete, onKill;

        internal float duration, delay;
        internal double elapsedDelay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isIndependentUpdate, isPlaying = true, autoKill = true;
        internal bool started, isComplete, active = true;

        // Reads the start value when the tween starts (after its delay) and writes the value at eased progress t.
        internal abstract void Begin();
        internal abstract void Apply(float t);

        internal bool infiniteLoops => loops < 0;

        internal void Update(float dt)
        {
            if (!active || !isPlaying || isComplete) return;
            if (target is UnityEngine.Object o && o == null) { DOTween.Remove(this); return; }
            if (!started)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = (float)(elapsedDelay - delay);
                Start();
                if (!active) return;
            }
            elapsed += dt;
            if (!infiniteLoops && (duration <= 0f || elapsed >= (double)duration * loops)) { Finish(); return; }
            if (duration <= 0f) { Set(1f); Call(onUpdate); return; }
            int loop = (int)(elapsed / duration);
            float t = (float)((elapsed - loop * (double)duration) / duration);
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            Set(t);
            Call(onUpdate);
        }

        internal void Start()
        {
            started = true;
            elapsedDelay = delay;
            try { Begin(); }
            catch (Exception e) { Debug.LogWarning("DOTween: the tween's target or getter failed, the tween is killed: " + e.Message); DOTween.Remove(this); return; }
            Call(onStart);
        }

        internal void Finish()
        {
            if (isComplete) return;
            if (!started) Start();
            if (!active) return;
            isComplete = true;
            elapsed = (double)duration * Math.Max(loops, 1);
            Set(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f);
            Call(onUpdate);
            Call(onComplete);
            if (autoKill) DOTween.Remove(this);
        }

        void Set(float t)
        {
            try { Apply(EaseManager.Evaluate(ease, t)); }
            catch (Exception e) { Debug.LogWarning("DOTween: the tween's target or setter failed, the tween is killed: " + e.Message); DOTween.Remove(this); }
        }

        internal void Call(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e); }
        }
    }

    public abstract class Tweener : Tween { }

    internal sealed class TweenerCore<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T endValue;
        T startValue;

        internal TweenerCore(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration; this.lerp = lerp;
        }

        internal override void Begin() { startValue = getter(); }
        internal override void Apply(float t) { setter(lerp(startValue, endValue, t)); }
    }
}
