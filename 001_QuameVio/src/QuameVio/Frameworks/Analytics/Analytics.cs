using System.Collections.Generic;

namespace QuameVio.Frameworks.Analytics
{
    /// <summary>
    /// Facts that help explain a later crash (device culture and the like). They go to the log,
    /// which crash reports carry.
    /// </summary>
    public static class Analytics
    {
        public static void CrashResearch(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return;
            }

            foreach (KeyValuePair<string, object> pair in data)
            {
                LogIt.Log("CrashResearch", pair.Key + " = " + pair.Value);
            }
        }
    }
}
