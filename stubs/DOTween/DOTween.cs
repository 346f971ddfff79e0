// Stand-in for DG.Tweening.DOTween (DOTween): keeps the live tweens and advances them every frame from a hidden runner object.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> s_tweens = new List<Tween>();
        static DOTweenComponent s_runner;

        /// <summary>
        /// Only float and int getters are offered here; DOTween's own To also has overloads for
        /// types such as Vector3 and Color.
        /// </summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new TweenerCore<float>(() => getter(), v => setter(v), endValue, duration, Mathf.LerpUnclamped));

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Add(new TweenerCore<int>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t)));

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in s_tweens.ToArray())
            {
                if (!t.active || (!Equals(t.target, targetOrId) && !Equals(t.id, targetOrId))) continue;
                t.Kill(complete);
                n++;
            }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            var all = s_tweens.ToArray();
            foreach (var t in all) t.Kill(complete);
            return all.Length;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (s_runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<DOTweenComponent>();
            }
            s_tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween t)
        {
            if (!t.active) return;
            t.active = false;
            s_tweens.Remove(t);
            t.Call(t.onKill);
        }

        internal static void UpdateAll()
        {
            foreach (var t in s_tweens.ToArray())
                t.Update(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        internal static void Clear(DOTweenComponent runner)
        {
            if (s_runner != (object)runner) return;
            foreach (var t in s_tweens) t.active = false;
            s_tweens.Clear();
            s_runner = null;
        }
    }

    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.UpdateAll(); }
        void OnDestroy() { DOTween.Clear(this); }
    }
}
