/*
 * Keeps named timers that keep running across app restarts, each holding seconds counted while the
 * app was active and seconds counted in total. The static StopWatch owns the timer and pause
 * dictionaries. Each update adds the time since a timer's stored end to its counters and then
 * moves end to now. A persistent MonoBehaviour, created after the first scene loads, updates all
 * timers on focus, pause and quit, and runs a coroutine that updates and saves on a fixed period.
 * Data is written as JSON through a replaceable save delegate and read back at startup through a
 * replaceable load delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace FentaTo.Services
{

	[Serializable]
	public class WatchTime
	{

		public string key;
		/// <summary>
		/// Times are kept as strings because JsonUtility serializes only fields; the start and end
		/// properties convert to and from these strings.
		/// </summary>
		public string startString;
		public string endString;
		public DateTimeOffset start
		{
			get { return DateTimeOffset.Parse(startString); }
			// Round-trip format with seven fractional digits and the UTC offset, so the Parse in
			// the getter gets back the same instant.
			set { startString = value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"); }
		}
		public DateTimeOffset end
		{
			get { return DateTimeOffset.Parse(endString); }
			set { endString = value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"); }
		}
		/// <summary>
		/// gameActive grows only while isPlaying is true; gameTotal grows whenever the timer is not
		/// paused.
		/// </summary>
		public float gameActive;
		public float gameTotal;
		/// <summary>
		/// Set when a stored end is later than the current clock, meaning the clock went backwards.
		/// </summary>
		public bool isMucked = false;

		public WatchTime(string aKey)
		{
			key = aKey;
			start = DateTimeOffset.Now;
			end = DateTimeOffset.Now;
			gameActive = 0f;
			gameTotal = 0f;
		}

		public override string ToString()
		{
			return "WatchTime " + (isMucked ? "Inval" : "Valid") + " " + key + " :\t(" + start + "----" + end + ")\tactive : " + gameActive.ToString("n2") + ",\ttotal : " + gameTotal.ToString("n2");
		}

	}

	/// <summary>
	/// JsonUtility cannot take a bare list as its root object, so the list is wrapped in a
	/// serializable object.
	/// </summary>
	[Serializable]
	internal class WatchSet
	{

		public List<WatchTime> watches;

		public WatchSet(WatchTime[] toWrap)
		{
			watches = new List<WatchTime>(toWrap);
		}
	}

	public class StopWatchMono : MonoBehaviour
	{
		public Dictionary<string, WatchTime> timers { get { return StopWatch.m_timers; } }
		public Dictionary<string, byte> pauses { get { return StopWatch.m_pauses; } }

		private void OnApplicationFocus(bool hasFocus)
		{
			StopWatch.ExternalUpdateAll();
			// Updating before isPlaying changes credits the elapsed interval under the state that
			// was in force during it.
			StopWatch.isPlaying = hasFocus;
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			StopWatch.ExternalUpdateAll();
			StopWatch.isPlaying = !pauseStatus;
		}

		private void OnApplicationQuit()
		{
			StopWatch.ExternalUpdateAll();
		}
	}

	public static class StopWatch
	{
		public static float m_autoUpdate = 5f;
		public static float autoUpdate
		{
			get { return m_autoUpdate; }
			set
			{
				m_autoUpdate = value;
				// Starts the coroutine only if none is running and the host object exists, so
				// assigning the property to itself restarts a loop that has stopped.
				if (!m_autoUpdating && monoWatch != null) monoWatch.StartCoroutine(AutoUpdateRoutine());
			}
		}
		private static LoadingFunction m_loadAction = DefaultLoadAction;
		public static LoadingFunction loadAction
		{
			get { return m_loadAction; }
			set
			{
				m_loadAction = value;
				if (m_loadAction != null && monoWatch != null) LoadFromFile();
			}
		}
		public static Action<string> saveAction = DefaultSaveAction;
		public static bool isMucked = false;
		public static Action<string> OnMuckingFound;
		internal static bool isPlaying = true;

		internal static Dictionary<string, WatchTime> m_timers = new Dictionary<string, WatchTime>();
		internal static Dictionary<string, byte> m_pauses = new Dictionary<string, byte>();
		private static StopWatchMono monoWatch;
		private static bool m_autoUpdating = false;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		static void Init()
		{
			if (!monoWatch)
			{
				// Loads before the host exists, so this call runs the load even though the
				// loadAction setter would not.
				bool prevData = LoadFromFile();
				monoWatch = new GameObject("StopWatchMono", typeof(StopWatchMono)).GetComponent<StopWatchMono>();
				UnityEngine.Object.DontDestroyOnLoad(monoWatch.gameObject);
				autoUpdate = autoUpdate;

				Debug.Log("StopWatch has finished starting up.\nStopWatchMono Created.\nPrevious timer data? " + prevData + 
					"\nCurrent timers = " + m_timers.Count + (autoUpdate < 1f ? "\nAuto update is off." : "\nAuto update period = " + autoUpdate));
			}
		}

		static IEnumerator AutoUpdateRoutine()
		{
			m_autoUpdating = true;
			// The loop stops when the period drops below one second or no timers remain, and it
			// clears m_autoUpdating so a later assignment can restart it.
			while (m_autoUpdate >= 1f && m_timers.Count > 0)
			{
				yield return new WaitForSecondsRealtime(m_autoUpdate);
				UpdateAll();
			}
			m_autoUpdating = false;
		}

		static void UpdateTimer(string key)
		{
			if (m_timers.ContainsKey(key))
			{
				// Example: end at 10:00:00 and now 10:00:05, not paused; playing adds 5 to both
				// counters, while not playing adds 5 to gameTotal only.
				if (m_timers[key].end <= DateTimeOffset.Now)
				{
					if (!m_pauses.ContainsKey(key))
					{
						if (isPlaying)
						{
							m_timers[key].gameActive += (float)(DateTimeOffset.Now - m_timers[key].end).TotalSeconds;
						}
						m_timers[key].gameTotal += (float)(DateTimeOffset.Now - m_timers[key].end).TotalSeconds;
					}
				}
				else
				{
					// The global flag is set even for paused timers, but the per-timer flag and
					// the callback fire only for unpaused ones.
					isMucked = true;
					if (!m_pauses.ContainsKey(key))
					{
						m_timers[key].isMucked = true;
						if (OnMuckingFound != null) OnMuckingFound.Invoke(key);
					}
				}
				// end always moves to now, so time spent paused is skipped rather than counted
				// later.
				m_timers[key].end = DateTimeOffset.Now;
			}
		}

		static void UpdateAll()
		{
			string[] keys = new string[m_timers.Count];
			// Iterates over a snapshot of the keys, so OnMuckingFound handlers that change
			// m_timers don't break the loop.
			m_timers.Keys.CopyTo(keys, 0);
			foreach (string key in keys) UpdateTimer(key);

			SaveToFile();
		}

		static void SaveToFile()
		{
			if (saveAction != null)
			{
				WatchTime[] values = new WatchTime[m_timers.Count];
				m_timers.Values.CopyTo(values, 0);
				saveAction(JsonUtility.ToJson(new WatchSet(values)));
			}
		}

		static void DefaultSaveAction(string dataString)
		{
			File.WriteAllText(Application.persistentDataPath + "/StopWatchData.bin", dataString);
		}

		static bool LoadFromFile()
		{
			if (loadAction != null)
			{
				string toDeserialize = loadAction();
				// With empty input the timers already in memory are kept.
				if (string.IsNullOrEmpty(toDeserialize)) return false;

				m_timers.Clear();
				List<WatchTime> timers = JsonUtility.FromJson<WatchSet>(toDeserialize).watches;
				for (int i = 0; i < timers.Count; i++)
				{
					// Add throws if the data holds the same key twice.
					m_timers.Add(timers[i].key, timers[i]);
					if (timers[i].end > DateTimeOffset.Now)
					{
						isMucked = true;
						timers[i].isMucked = true;
						if (OnMuckingFound != null) OnMuckingFound.Invoke(timers[i].key);
					}
					// Resetting end keeps the time while the app was closed out of both counters.
					timers[i].end = DateTimeOffset.Now;
				}
				return true;
			}
			return false;
		}

		public delegate string LoadingFunction();

		static string DefaultLoadAction()
		{
			if (!File.Exists(Application.persistentDataPath + "/StopWatchData.bin")) return "";

			string jsonString = File.ReadAllText(Application.persistentDataPath + "/StopWatchData.bin");
			// Content that doesn't start with a brace is treated as no data.
			if (!jsonString.StartsWith("{", StringComparison.Ordinal)) return "";

			return jsonString;
		}

		public static void ExternalUpdateAll()
		{
			UpdateAll();
		}

		public static void StartTimer(string key, bool replaceExisting = false)
		{
			// An existing timer is kept unless replaceExisting is true, and then it is replaced
			// with a fresh one.
			if (!m_timers.ContainsKey(key) || replaceExisting)
			{
				if (m_timers.ContainsKey(key)) m_timers.Remove(key);
				m_timers.Add(key, new WatchTime(key));
				UpdateTimer(key);
				// Assigning the property to itself restarts the auto-update loop if it ended
				// because there were no timers.
				autoUpdate = autoUpdate;
			}
		}

		public static void Pause(string key)
		{
			if (m_timers.ContainsKey(key) && !m_pauses.ContainsKey(key))
			{
				UpdateTimer(key);
				// Only the presence of the key matters; the byte value is ignored.
				m_pauses.Add(key, 0);
			}
		}

		public static void Unpause(string key)
		{
			if (m_timers.ContainsKey(key) && m_pauses.ContainsKey(key))
			{
				UpdateTimer(key);
				m_pauses.Remove(key);
			}
		}

		public static WatchTime GetCurrent(string key)
		{
			if (m_timers.ContainsKey(key))
			{
				UpdateTimer(key);
				return m_timers[key];
			}
			else return null;
		}

		public static WatchTime Finish(string key)
		{
			if (m_timers.ContainsKey(key))
			{
				// Brings the counters up to date before removing the timer, so the returned object
				// holds the final totals and is no longer tracked.
				WatchTime finished = GetCurrent(key);
				m_timers.Remove(key);
				if (m_pauses.ContainsKey(key)) m_pauses.Remove(key);
				return finished;
			}
			else return null;
		}
	}
}
