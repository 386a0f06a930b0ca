// Stand-in for UnityEngine's runtime services (Debug, Application, Time, PlayerPrefs,
// SystemInfo, Input, yield instructions, assets): what the project calls, working on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        private static void Write(LogType type, object message, string stackTrace = null)
        {
            var condition = message?.ToString() ?? "Null";
            Console.WriteLine($"[{type}] {condition.ReplaceLineEndings(" ")}");
            Application.RaiseLog(condition, stackTrace ?? new System.Diagnostics.StackTrace(2, true).ToString(), type);
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>The host (example, tests) sets what the player would know of itself.</summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string streamingAssetsPath { get; set; } = "StreamingAssets";
        public static string dataPath { get; set; } = "Assets";
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Launcher";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }

        /// <summary>The loop ends after this frame; OnApplicationQuit runs first.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            PlayerLoop.quitRequested = true;
        }

        public static void OpenURL(string url) => Debug.Log($"OpenURL: {url}");

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class Time
    {
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
        internal static void BeginFrame() => time = realtimeSinceStartup;
    }

    /// <summary>Kept in a file under persistentDataPath, so values survive a restart.</summary>
    public static class PlayerPrefs
    {
        private static string _loadedFrom;
        private static Dictionary<string, string> _values = new();
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_loadedFrom == FilePath) return _values;
                _loadedFrom = FilePath;
                _values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
                return _values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key) => Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : 0;
        public static string GetString(string key) => Values.TryGetValue(key, out var v) ? v : "";
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_values));
        }
    }

    public enum DeviceType { Desktop = 3 }

    /// <summary>Read from this machine.</summary>
    public static class SystemInfo
    {
        private const string ProductFile = "/sys/class/dmi/id/product_name";
        public static string deviceModel => File.Exists(ProductFile) ? File.ReadAllText(ProductFile).Trim() : RuntimeInformation.OSArchitecture.ToString();
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceName => Environment.MachineName;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1048576);
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    public enum KeyCode { Escape = 27 }

    /// <summary>A key the host presses is down for the next frame only.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Pressed = new();
        private static HashSet<KeyCode> _down = new();
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        internal static void Press(KeyCode key) { lock (Pressed) Pressed.Add(key); }

        internal static void BeginFrame()
        {
            lock (Pressed)
            {
                _down = new HashSet<KeyCode>(Pressed);
                Pressed.Clear();
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    public class AudioClip : Object { }

    /// <summary>Plays nothing: there is no sound device; a start is logged.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public void Play() => Debug.Log($"AudioSource {name}: playing {clip?.name}");
    }
}
