// Stand-in for UnityEngine.Application, Debug and PlayerPrefs: the player's environment, its log and its in-memory preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public static class Application
    {
        /// <summary>The environment variable that names the folder of persistentDataPath; a temp folder when unset.</summary>
        public const string PersistentDataPathVariable = "GAME_PERSISTENT_DATA_PATH";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>
        /// These are fixed values here. In a Unity player, isFocused follows the window's focus.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "";
        /// <summary>
        /// Any OS other than Windows reports LinuxPlayer here, macOS included, where Unity reports
        /// OSXPlayer.
        /// </summary>
        public static RuntimePlatform platform => Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        /// <summary>
        /// This is settable and stays NotReachable until set. Unity's is read-only and reports the
        /// device's real network state.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;
        /// <summary>
        /// This is the executable's own folder here. In a Unity player, dataPath is the _Data
        /// folder that sits beside the executable.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static bool hasQuit { get; internal set; }

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "GamePersistentData");
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/');
            }
        }

        /// <summary>As the player does before it closes: every live behaviour gets OnApplicationQuit, then quitting is raised.</summary>
        public static void Quit()
        {
            // Nothing exits here, and the process keeps running after these calls, whereas a Unity
            // player shuts down.
            hasQuit = true;
            foreach (var behaviour in Lifecycle.Behaviours.ToArray())
                if (behaviour.awoken && !behaviour.destroyed) Messages.Send(behaviour, "OnApplicationQuit");
            quitting?.Invoke();
        }

        /// <summary>
        /// Only logs the address. Unity hands it to the system's browser or URL handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Debug
    {
        /// <summary>The build players run is a release build.</summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition, object message = null) { if (!condition) Write(LogType.Assert, message ?? "Assertion failed"); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 direction, Color color = default, float duration = 0f) { }
        public static void Break() { }

        static void Write(LogType type, object message)
        {
            var text = message is Exception exception ? exception.GetType().Name + ": " + exception.Message : message?.ToString() ?? "Null";
            var trace = message is Exception e ? e.StackTrace ?? "" : "";
            var writer = type == LogType.Log ? Console.Out : Console.Error;
            writer.WriteLine($"[{type}] {text}" + (trace.Length > 0 ? Environment.NewLine + trace : ""));
            Application.Log(text, trace, type);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Preferences live only in this dictionary and are lost when the process ends. Unity
        /// stores them on disk.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
        /// <summary>
        /// Does nothing here, as nothing is ever written to disk.
        /// </summary>
        public static void Save() { }
    }
}
