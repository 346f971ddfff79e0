// Stand-in for DG.Tweening.TweenSettingsExtensions and TweenExtensions (DOTween): the chained settings and the Kill/Complete controls.
using System;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (!t.started) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; }
            return t;
        }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t.active && t.isPlaying && !t.isComplete;
        public static bool IsComplete(this Tween t) => t.isComplete;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.active) return;
            if (complete && !t.infiniteLoops) { t.autoKill = false; t.Finish(); }
            DOTween.Remove(t);
        }

        public static void Complete(this Tween t)
        {
            if (t.active && !t.infiniteLoops) t.Finish();
        }

        /// <summary>
        /// Pause and Play return nothing here, while DOTween's versions return the tween, so here
        /// they cannot be chained.
        /// </summary>
        public static void Pause(this Tween t) { t.isPlaying = false; }
        public static void Play(this Tween t) { t.isPlaying = true; }
    }
}
