// Stand-in for com.adjust.sdk Adjust, AdjustConfig, AdjustEvent and AdjustEnvironment (Adjust SDK for Unity): records tracked events (TrackedEvents); enabled once started (scene component or Adjust.start); no Google Play ad id on this machine.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }

    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            this.appToken = appToken;
            this.environment = environment;
        }

        public string appToken;
        public AdjustEnvironment environment;
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }

        public string eventToken;
        public double? revenue;
        public string currency;
        public readonly Dictionary<string, string> callbackParameters = new Dictionary<string, string>();

        public void setRevenue(double amount, string currency)
        {
            revenue = amount;
            this.currency = currency;
        }

        public void addCallbackParameter(string key, string value) { callbackParameters[key] = value; }
    }

    public class Adjust : MonoBehaviour
    {
        public string appToken = "";
        public AdjustEnvironment environment = AdjustEnvironment.Sandbox;
        public bool startManually;

        static AdjustConfig s_Config;
        static string s_Adid;

        public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

        void Awake()
        {
            if (!startManually) start(new AdjustConfig(appToken, environment));
        }

        public static void start(AdjustConfig config)
        {
            if (config == null) throw new ArgumentNullException("config");
            s_Config = config;
            // The device id that Adjust's server would assign: derived here from this device and the app token.
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier + "/" + config.appToken));
                var sb = new StringBuilder();
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                s_Adid = sb.ToString();
            }
        }

        public static bool isEnabled() { return s_Config != null; }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (adjustEvent == null) throw new ArgumentNullException("adjustEvent");
            TrackedEvents.Add(adjustEvent);
        }

        public static string getAdid() { return s_Adid; }

        // No Google Play services here, so there is no advertising id to hand back.
        public static void getGoogleAdId(Action<string> onDeviceIdsRead)
        {
            if (onDeviceIdsRead != null) onDeviceIdsRead(null);
        }
    }
}
