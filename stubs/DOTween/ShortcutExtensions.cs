// Stand-in for DG.Tweening.ShortcutExtensions (DOTween): Transform tweens (move, scale, rotate, shake) that the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Make(target, () => target.position, v => target.position = Snap(v, snapping), endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Make(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        /// <summary>
        /// Takes no RotateMode, unlike DOTween's DORotate; the end becomes a quaternion, so an end
        /// of 360 degrees equals the start and gives no turn.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            var end = Quaternion.Euler(endValue);
            var t = new TweenerCore<Quaternion>(() => target.rotation, v => target.rotation = v, end, duration, Quaternion.SlerpUnclamped);
            t.target = target;
            return DOTween.Add(t);
        }

        // Random offsets around the start position, vibrato shakes a second, fading towards the start by the end.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var shake = new ShakeTweener(target, duration, strength, vibrato, randomness, snapping, fadeOut);
            shake.target = target;
            return DOTween.Add(shake);
        }

        static Tweener Make(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            var t = new TweenerCore<Vector3>(get, set, end, duration, Vector3.LerpUnclamped);
            t.target = target;
            return DOTween.Add(t);
        }

        static Vector3 Snap(Vector3 v, bool snapping)
            => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

        sealed class ShakeTweener : Tweener
        {
            readonly Transform tr;
            readonly float strength, randomness;
            readonly int vibrato;
            readonly bool snapping, fadeOut;
            Vector3 start;
            readonly List<Vector3> points = new List<Vector3>();

            internal ShakeTweener(Transform tr, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
            {
                this.tr = tr; this.duration = duration; this.strength = strength; this.vibrato = vibrato;
                this.randomness = randomness; this.snapping = snapping; this.fadeOut = fadeOut;
                ease = Ease.Linear;
            }

            internal override void Begin()
            {
                start = tr.localPosition;
                int n = Math.Max(2, (int)(vibrato * duration));
                float angle = UnityEngine.Random.Range(0f, 360f);
                points.Clear();
                points.Add(Vector3.zero);
                for (int i = 1; i < n; i++)
                {
                    float s = fadeOut ? strength * (1f - (float)i / n) : strength;
                    angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                    float r = angle * Mathf.Deg2Rad;
                    points.Add(new Vector3(Mathf.Cos(r), Mathf.Sin(r), 0f) * s);
                }
                points.Add(Vector3.zero);
            }

            internal override void Apply(float t)
            {
                float f = Mathf.Clamp01(t) * (points.Count - 1);
                int i = Math.Min((int)f, points.Count - 2);
                tr.localPosition = Snap(start + Vector3.LerpUnclamped(points[i], points[i + 1], f - i), snapping);
            }
        }
    }
}
