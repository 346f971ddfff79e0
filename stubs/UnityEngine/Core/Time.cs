// Stand-in for UnityEngine.Time (Unity engine): simulated frames of 1/60 s, so runs are repeatable.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameLength = 1.0 / 60.0;
        internal static double s_time, s_unscaledTime, s_fixedTime, s_levelLoadTime;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        internal static int s_frameCount;
        internal static bool s_inFixedTimeStep;
        static float s_timeScale = 1f;
        static float s_fixedDeltaTime = 0.02f;

        public static float time => (float)(s_inFixedTimeStep ? s_fixedTime : s_time);
        public static float deltaTime => s_inFixedTimeStep ? s_fixedDeltaTime : s_deltaTime;
        public static float unscaledTime => (float)s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float realtimeSinceStartup => (float)s_unscaledTime;
        public static double realtimeSinceStartupAsDouble => s_unscaledTime;
        public static double timeAsDouble => s_time;
        public static float timeSinceLevelLoad => (float)(s_time - s_levelLoadTime);
        public static int frameCount => s_frameCount;
        public static int renderedFrameCount => s_frameCount;
        public static float fixedTime => (float)s_fixedTime;
        public static float fixedUnscaledTime => (float)s_fixedTime;
        public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = Math.Max(0.0001f, value); }
        public static float fixedUnscaledDeltaTime => s_fixedDeltaTime;
        public static float smoothDeltaTime => s_deltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep => s_inFixedTimeStep;
        public static float timeScale
        {
            get => s_timeScale;
            set
            {
                if (value < 0f || value > 100f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                s_timeScale = value;
            }
        }

        internal static void Advance()
        {
            s_frameCount++;
            s_unscaledDeltaTime = (float)FrameLength;
            s_deltaTime = Math.Min((float)(FrameLength * s_timeScale), maximumDeltaTime);
            s_time += s_deltaTime;
            s_unscaledTime += FrameLength;
        }

        internal static void ResetAll()
        {
            s_time = s_unscaledTime = s_fixedTime = s_levelLoadTime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_frameCount = 0; s_inFixedTimeStep = false;
            s_timeScale = 1f; s_fixedDeltaTime = 0.02f; maximumDeltaTime = 0.3333333f;
        }
    }
}
