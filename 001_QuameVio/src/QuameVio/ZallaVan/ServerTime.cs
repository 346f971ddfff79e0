/*
 * Estimates network time. A persistent object created at startup fetches a web page's Date header
 * every few seconds while online, and each success stores that time with the current real-time
 * clock reading. GetCurrentServerTime adds the seconds elapsed since then. It falls back to the
 * local clock when the last update is more than ten seconds old. Awake seeds the state from the
 * local clock, so early reads still return a value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class ServerTime : MonoBehaviour
    {
        public static bool isServerTimeFetched = false;
        /// <summary>
        /// Seconds between fetch attempts; twice this, 10 seconds, is how long a stored value stays
        /// in use.
        /// </summary>
        private const int timeLoop = 5;
        public static bool isFetchingServerTime = false;

        private static long serverTime;
        private static float lastUpdatedServerTime;

        private bool m_isRunning;

        private void Awake()
        {
            // Seeding from the local clock means ServerTimeSafe can be true in the first 10
            // seconds before any fetch; isServerTimeFetched tells whether a real fetch has
            // succeeded.
            lastUpdatedServerTime = Time.realtimeSinceStartup;
            serverTime = Utilities.TotalSeconds(DateTime.Now);
            StartCoroutine(UpdateLoop(timeLoop));
        }

        private void OnTimeFetched(bool success, DateTime epoch)
        {
            if (success)
            {
                lastUpdatedServerTime = Time.realtimeSinceStartup;
                serverTime = Utilities.TotalSeconds(epoch);
                isServerTimeFetched = true;
            }

            // Cleared on failure too, so UpdateLoop may try again on its next pass.
            isFetchingServerTime = false;
        }

        private void FetchServerTime()
        {
            isFetchingServerTime = true;
            StartCoroutine(GetServerTimeCoroutine(OnTimeFetched));
        }

        private IEnumerator GetServerTimeCoroutine(Action<bool, DateTime> callback)
        {
            WWW request = new WWW("https://www.microsoft.com/en-us/");
            yield return request;

            DateTime outDateTime;
            if (request.responseHeaders != null
                && request.responseHeaders.ContainsKey("DATE")
                && DateTime.TryParse(request.responseHeaders["DATE"], out outDateTime)
                && callback != null)
            {
                callback(true, outDateTime);
                yield break;
            }

            if (!string.IsNullOrEmpty(request.error))
            {
                LogIt.Error(this, request.error);
            }

            if (callback != null)
            {
                // A failed fetch leaves the stored time untouched, so estimates keep counting from
                // the last success until it is more than 10 seconds old.
                callback(false, DateTime.MinValue);
            }
        }

        public static long GetCurrentServerTime()
        {
            float timeSincLastUpdate = Time.realtimeSinceStartup - lastUpdatedServerTime;
            
            // For example, if the value was updated at realtime 100, a read at 107 gives the
            // stored time plus 7, and a read at 112 uses the local clock. UseLocalTime always
            // reads false, so only elapsed time picks the branch.
            if (UseLocalTime || timeSincLastUpdate < 0 || timeSincLastUpdate > timeLoop * 2)
            {
                return Utilities.TotalSeconds(DateTime.Now) - Utilities.TotalSeconds(DateTime.MinValue);

            }
            // Subtracting TotalSeconds of DateTime.MinValue gives the count that
            // GetCurrentServerDateTime adds to DateTime.MinValue.
            return serverTime + Mathf.RoundToInt(timeSincLastUpdate) - Utilities.TotalSeconds(DateTime.MinValue);
        }

        public static bool ServerTimeSafe()
        {
            float timeSincLastUpdate = Time.realtimeSinceStartup - lastUpdatedServerTime;   
            return InternetChecker.hasConnection && timeSincLastUpdate >= 0 && timeSincLastUpdate <= timeLoop * 2;
        }

        public static DateTime GetCurrentServerDateTime()
        {
            DateTime dateTime = DateTime.MinValue;
            return dateTime.AddSeconds(GetCurrentServerTime());
        }

        private IEnumerator UpdateLoop(float interval)
        {
            // Prevents a second loop on the same component.
            if (!m_isRunning)
            {
                m_isRunning = true;
                while (gameObject != null)
                {
                    if (InternetChecker.hasConnection && !isFetchingServerTime)
                    {
                        FetchServerTime();
                    }
                    yield return CoroutineUtil.WaitForRealSeconds(interval);
                }
                m_isRunning = false;
            }
        }

        static bool m_useLocalTime = false;
        public static bool UseLocalTime
        {
            set
            {
            }
            get
            {
                return false;
            }
        }

        [RuntimeInitializeOnLoadMethod]
        private static void CreateInternetChecker()
        {
            GameObject go = new GameObject("ServerTime");
            go.AddComponent<ServerTime>();
            DontDestroyOnLoad(go);
        }

        public static DateTimeOffset GetNetworkTimeOffset()
        {
            // The DateTime's Kind is Unspecified, which the implicit conversion to DateTimeOffset
            // treats as local, so the result carries the machine's local offset.
            return GetCurrentServerDateTime();
        }
    }
}
