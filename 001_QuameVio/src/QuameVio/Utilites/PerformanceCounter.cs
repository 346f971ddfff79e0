/*
 * Measures named intervals in two ways, both on Time.realtimeSinceStartup, so time scale does not
 * affect them. Load timing stores a start time per key and returns the elapsed seconds on finish.
 * FPS tracking gives each key its own FPSTracker, and one hidden FrameSampler that persists across
 * scene loads feeds every tracker each frame's duration. Starting a key again discards its earlier
 * data, and finishing an unknown key returns an all-zero result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Utilites
{
	public static class PerformanceCounter
	{
		public struct TrackLoadTimeResult
		{
			public float elapsedTime;
		}

		public struct TrackFPSResult
		{
			public float averageFPS;
			public float averageMS;
			public float lowestFPS;
			public float lowestMS;
			public float highestAverageRollingFPS;
			public float highestAverageRollingMS;
			public float lowestAverageRollingFPS;
			public float lowestAverageRollingMS;
			public int stutterFrameCount;
		}

		// Frames averaged together for the rolling figures.
		private const int RollingFrameCount = 30;
		// A frame slower than this many milliseconds counts as a stutter.
		private const float StutterMS = 100f;

		private class FPSTracker
		{
			/// <summary>
			/// After each AddFrame this holds at most RollingFrameCount durations, and
			/// rollingTotalMS is their sum.
			/// </summary>
			public readonly Queue<float> rollingFrames = new Queue<float>();
			public float rollingTotalMS;
			public float totalMS;
			public int frameCount;
			public float longestMS;
			public float highestRollingMS;
			/// <summary>
			/// Starts at MaxValue so the first full window always sets it.
			/// </summary>
			public float lowestRollingMS = float.MaxValue;
			public int stutterFrameCount;

			public void AddFrame(float frameMS)
			{
				totalMS += frameMS;
				frameCount++;
				longestMS = Mathf.Max(longestMS, frameMS);
				// A frame of exactly 100 ms is not counted as a stutter.
				if (frameMS > StutterMS)
				{
					stutterFrameCount++;
				}

				rollingFrames.Enqueue(frameMS);
				rollingTotalMS += frameMS;
				// On the 31st frame the queue briefly holds 31 entries, and the oldest is dropped
				// to bring it back to 30.
				if (rollingFrames.Count > RollingFrameCount)
				{
					rollingTotalMS -= rollingFrames.Dequeue();
				}
				// Rolling extremes are only taken over a full window. With fewer than 30 frames
				// highestRollingMS stays 0, which FinishTrackingFPS reads as no rolling data.
				if (rollingFrames.Count == RollingFrameCount)
				{
					float rollingMS = rollingTotalMS / RollingFrameCount;
					highestRollingMS = Mathf.Max(highestRollingMS, rollingMS);
					lowestRollingMS = Mathf.Min(lowestRollingMS, rollingMS);
				}
			}
		}

		private class FrameSampler : MonoBehaviour
		{
			private float m_lastFrameTime = -1f;

			private void Update()
			{
				float now = Time.realtimeSinceStartup;
				// The first Update only records the time, because there is no previous frame yet.
				// The value -1 works as the marker because realtimeSinceStartup is never negative.
				if (m_lastFrameTime >= 0f)
				{
					// A gap of 0.016 s gives a 16 ms frame.
					float frameMS = (now - m_lastFrameTime) * 1000f;
					foreach (FPSTracker tracker in s_fpsTrackers.Values)
					{
						tracker.AddFrame(frameMS);
					}
				}
				m_lastFrameTime = now;
			}
		}

		private static readonly Dictionary<string, float> s_loadStartTimes = new Dictionary<string, float>();
		private static readonly Dictionary<string, FPSTracker> s_fpsTrackers = new Dictionary<string, FPSTracker>();
		private static FrameSampler s_sampler;

		public static void StartTrackingLoadTime(string key)
		{
			// Overwrites any start time the key already has.
			s_loadStartTimes[key] = Time.realtimeSinceStartup;
		}

		public static bool IsTrackingLoadTime(string key)
		{
			return s_loadStartTimes.ContainsKey(key);
		}

		public static TrackLoadTimeResult FinishTrackingLoadTime(string key)
		{
			TrackLoadTimeResult result = new TrackLoadTimeResult();
			float startTime;
			if (s_loadStartTimes.TryGetValue(key, out startTime))
			{
				result.elapsedTime = Time.realtimeSinceStartup - startTime;
				// Removing the key makes IsTrackingLoadTime false, and a second finish returns 0.
				s_loadStartTimes.Remove(key);
			}
			return result;
		}

		public static void StartTrackingFPS(string key)
		{
			// A restarted key gets a fresh tracker and loses its frames so far.
			s_fpsTrackers[key] = new FPSTracker();
			// This uses Unity's null check, so a sampler that was destroyed is created again.
			if (s_sampler == null)
			{
				GameObject samplerObject = new GameObject("PerformanceCounter");
				Object.DontDestroyOnLoad(samplerObject);
				s_sampler = samplerObject.AddComponent<FrameSampler>();
			}
		}

		public static TrackFPSResult FinishTrackingFPS(string key)
		{
			TrackFPSResult result = new TrackFPSResult();
			FPSTracker tracker;
			if (!s_fpsTrackers.TryGetValue(key, out tracker))
			{
				return result;
			}
			s_fpsTrackers.Remove(key);

			if (tracker.frameCount > 0)
			{
				// For example, 500 ms over 25 frames gives 20 ms, or 50 FPS.
				result.averageMS = tracker.totalMS / tracker.frameCount;
				result.averageFPS = ToFPS(result.averageMS);
				// The lowest FPS comes from the longest frame: a 50 ms frame gives 20 FPS.
				result.lowestMS = tracker.longestMS;
				result.lowestFPS = ToFPS(tracker.longestMS);
				result.stutterFrameCount = tracker.stutterFrameCount;
			}
			if (tracker.highestRollingMS > 0f)
			{
				// The slowest window gives the lowest rolling FPS. Windows averaging 20 ms and 40
				// ms give a highest of 50 FPS and a lowest of 25 FPS.
				result.lowestAverageRollingMS = tracker.highestRollingMS;
				result.lowestAverageRollingFPS = ToFPS(tracker.highestRollingMS);
				result.highestAverageRollingMS = tracker.lowestRollingMS;
				result.highestAverageRollingFPS = ToFPS(tracker.lowestRollingMS);
			}
			return result;
		}

		private static float ToFPS(float frameMS)
		{
			// Guards against dividing by zero when no time was measured.
			return frameMS > 0f ? 1000f / frameMS : 0f;
		}
	}
}
