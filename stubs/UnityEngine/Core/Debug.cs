// Stand-in for UnityEngine.Debug (Unity engine): writes logs to the console and raises Application.logMessageReceived.
using System;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        [ThreadStatic] static bool s_inLog;

        /// <summary>
        /// Always true in this stub; in Unity it is true only in the Editor and in development
        /// player builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }

        internal static void Write(LogType type, string message, string stackTrace)
        {
            string line;
            switch (type)
            {
                case LogType.Warning: line = "Warning: " + message; break;
                case LogType.Error: line = "Error: " + message; break;
                case LogType.Assert: line = "Assertion failed: " + message; break;
                case LogType.Exception: line = message + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace); break;
                default: line = message; break;
            }
            lock (typeof(Debug)) { Console.Out.WriteLine(line); Console.Out.Flush(); }
            if (s_inLog) return;
            s_inLog = true;
            try { Application.RaiseLog(message, stackTrace ?? "", type); }
            catch (Exception) { }
            finally { s_inLog = false; }
        }

        static string Str(object o) => o == null ? "Null" : (o is Object u && (object)u != null && u.m_destroyed ? "null" : o.ToString());

        public static void Log(object message) => Write(LogType.Log, Str(message), "");
        /// <summary>
        /// The context object is ignored here and in every other overload that takes one; in Unity
        /// it ties the console entry to that object so the Editor can highlight it when the entry
        /// is selected.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, Str(message), "");
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), "");
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), "");
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message), "");
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Str(message), "");
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), "");
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), "");
        public static void LogError(object message) => Write(LogType.Error, Str(message), "");
        public static void LogError(object message, Object context) => Write(LogType.Error, Str(message), "");
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), "");
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), "");
        public static void LogAssertion(object message) => Write(LogType.Assert, Str(message), "");
        public static void LogAssertion(object message, Object context) => Write(LogType.Assert, Str(message), "");
        public static void LogAssertionFormat(string format, params object[] args) => Write(LogType.Assert, string.Format(format, args), "");
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) { Write(LogType.Exception, "Null", ""); return; }
            string head = exception.GetType().Name + ": " + exception.Message;
            Write(LogType.Exception, head, StackOf(exception));
            EngineHost.RaiseException(exception);
        }
        static string Clean(string st)
        {
            if (st == null) return null;
            var sb = new StringBuilder();
            foreach (var line in st.Split('\n'))
            {
                if (line.Contains("System.Reflection.") || line.Contains("InvokeStub_") || line.Contains("System.RuntimeMethodHandle")) continue;
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(line.TrimEnd('\r'));
            }
            return sb.ToString();
        }
        static string StackOf(Exception exception)
        {
            var sb = new StringBuilder();
            if (exception.StackTrace != null) sb.Append(Clean(exception.StackTrace));
            for (var e = exception.InnerException; e != null; e = e.InnerException)
            {
                if (sb.Length > 0) sb.Append('\n');
                sb.Append("Rethrow as ").Append(e.GetType().Name).Append(": ").Append(e.Message);
                if (e.StackTrace != null) sb.Append('\n').Append(Clean(e.StackTrace));
            }
            return sb.ToString();
        }

        public static void Assert(bool condition) { if (!condition) LogAssertion("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogAssertion(message); }
        public static void Assert(bool condition, Object context) { if (!condition) LogAssertion("Assertion failed", context); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) LogAssertion(message, context); }
        public static void Assert(bool condition, string message) { if (!condition) LogAssertion(message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) LogAssertionFormat(format, args); }

        /// <summary>
        /// These line and ray methods draw nothing in this stub; in Unity they draw the line into
        /// the Scene view for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        /// <summary>
        /// Does nothing in this stub; in Unity it pauses the Editor.
        /// </summary>
        public static void Break() { }
        /// <summary>
        /// Does nothing in this stub; in Unity it clears the errors shown in the development
        /// console of a player build.
        /// </summary>
        public static void ClearDeveloperConsole() { }
    }
}
