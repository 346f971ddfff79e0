// Stand-in for UnityEngine.SystemInfo, QualitySettings, Handheld, Gizmos, Cursor and Caching (Unity engine): facts of this machine, kept settings, no-op drawing and vibration.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public sealed class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        static string s_DeviceId;

        // A stable id: the text of deviceid.txt in GAME_DATA_DIR when that file exists, else a
        // SHA-1 of the machine name.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceId != null) return s_DeviceId;
                try
                {
                    string file = Path.Combine(Application.persistentDataPath, "deviceid.txt");
                    if (File.Exists(file))
                    {
                        string id = File.ReadAllText(file).Trim();
                        if (id.Length > 0) return s_DeviceId = id;
                    }
                }
                catch (Exception) { }
                using (var sha = SHA1.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName ?? "machine"));
                    var sb = new StringBuilder();
                    foreach (byte b in hash) sb.Append(b.ToString("x2"));
                    return s_DeviceId = sb.ToString();
                }
            }
        }

        public static string deviceModel { get { return "Stand-in PC (" + RuntimeInformation.ProcessArchitecture + ")"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : ""); } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        /// <summary>
        /// processorFrequency and graphicsMemorySize are fixed at 0 here, whereas Unity reports the
        /// machine's values in MHz and MB.
        /// </summary>
        public static int processorFrequency { get { return 0; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return ""; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static int maxTextureSize { get { return 16384; } }
        /// <summary>
        /// These support flags are always false here, whatever the hardware. Unity reports what the
        /// device actually has.
        /// </summary>
        public static bool supportsVibration { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
    }

    public sealed class QualitySettings
    {
        /// <summary>
        /// The level names are a fixed list here, whereas Unity takes them from the project's
        /// quality settings.
        /// </summary>
        static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_Level = 5;

        public static string[] names { get { return (string[])s_Names.Clone(); } }
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1); }
        public static void IncreaseLevel() { SetQualityLevel(s_Level + 1); }
        public static void DecreaseLevel() { SetQualityLevel(s_Level - 1); }
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static int pixelLightCount { get; set; } = 4;
        public static float lodBias { get; set; } = 2f;
        public static int masterTextureLimit { get; set; }
    }

    public sealed class Handheld
    {
        public static void Vibrate() { }
        public static bool use32BitDisplayBuffer { get; set; } = true;
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// SetCursor ignores its arguments and changes nothing, whereas Unity replaces the cursor
        /// image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    // Unity's download cache; WWW and UnityWebRequest here keep no cache, so there is nothing to clear.
    public sealed class Caching
    {
        public static bool ClearCache() { return true; }
        public static bool ClearCache(int expiration) { return true; }
        public static bool ready { get { return true; } }
        public static bool compressionEnabled { get; set; } = true;
    }
}
