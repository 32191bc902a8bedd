// Stand-in for UnityEngine's runtime services: Time, Debug, Application, Screen, Cursor, PlayerPrefs (JSON under
// persistentDataPath), Resources (what the host registered, else a blank placeholder), QualitySettings, Caching,
// yield instructions and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityStandIn;

namespace UnityEngine
{
    public static class Time
    {
        static double _last;
        public static float time { get; private set; }
        public static float unscaledTime => time;
        public static float realtimeSinceStartup => (float)Host.Now;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// timeScale is stored but never applied, so time and deltaTime keep running at the real
        /// rate even at 0; in Unity both scale with it and stop at 0.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Reset() { _last = 0; time = 0; deltaTime = 0; frameCount = 0; }
        internal static void Advance(double now)
        {
            deltaTime = (float)(now - _last);
            _last = now;
            time = (float)now;
            frameCount++;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) => Host.Log(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Host.Log(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Host.Log(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Host.Log(LogType.Exception, exception.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        /// <summary>
        /// Both draw methods draw nothing here; Unity draws the line in the Scene view, and in the
        /// Game view when gizmos are on.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    public enum NetworkReachability
    {
        NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2,
        Unknown = -1 // the catalog app tests for it; the stand-in never reports it
    }
    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13, Android = 11, IPhonePlayer = 8 }

    public static class Application
    {
        // laid out as an installed player: <data folder>/Lanrolin/Lanrolin_Data/StreamingAssets
        public static string persistentDataPath => Folder("persistent");
        public static string dataPath => Folder(Path.Combine("Lanrolin", "Lanrolin_Data"));
        public static string streamingAssetsPath => Folder(Path.Combine("Lanrolin", "Lanrolin_Data", "StreamingAssets"));
        public static string temporaryCachePath => Folder("cache");
        static string Folder(string name)
        {
            string path = Path.Combine(Host.DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }
        /// <summary>
        /// Reachability, platform and version are fixed values here; Unity reports the device's
        /// connection, the running platform and the project's version setting.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;

        /// <summary>
        /// Only logs the URL, while Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"OpenURL: {url}");

        public static void Quit()
        {
            Host.SendToAll("OnApplicationQuit");
            Host.QuitAction();
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        /// <summary>
        /// The size and dpi are fixed at 1920×1080 and 96; Unity reports the real display or
        /// window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 96f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static Texture2D Texture { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Texture = texture;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
                return _values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is long or int or double ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is long or int or double ? Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        /// <summary>
        /// Every setter and delete writes the whole file at once; Unity keeps changes in memory
        /// until Save or application quit.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = (long)value; Save(); }
        public static void SetFloat(string key, float value) { Values[key] = (double)value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        internal static void Forget() => _values = null;
    }

    public static class Resources
    {
        public static Object Load(string path) => Host.LoadResource(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => Host.LoadResource(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => (T)Host.LoadResource(path, typeof(T));
        /// <summary>
        /// Frees nothing and returns an already finished operation; Unity unloads unreferenced
        /// assets over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);
    }

    public static class QualitySettings
    {
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int _level = 3;
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => _level = Math.Clamp(index, 0, names.Length - 1);
    }

    public static class Caching
    {
        public static bool ready => true;
        /// <summary>
        /// Clears nothing, yet reports success.
        /// </summary>
        public static bool ClearCache() => true;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _until;
        /// <summary>
        /// The deadline is fixed here, so setting waitTime later does nothing and the object cannot
        /// be reused; Unity takes the deadline from waitTime at the first check and clears it when
        /// the wait ends.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; _until = Time.realtimeSinceStartup + time; }
        public float waitTime { get; set; }
        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal int YieldFrame;
        internal float ResumeAt;
        internal bool Done;
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool _isDone;
        float _progress;
        public AsyncOperation() { }
        internal AsyncOperation(bool done) { if (done) Complete(); }
        public bool isDone => _isDone;
        public float progress { get => _isDone ? 1f : _progress; internal set => _progress = value; }
        /// <summary>
        /// Never read here; in Unity, false holds a scene load at progress 0.9 until it is set back
        /// to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            _isDone = true;
            completed?.Invoke(this);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets => asset == null ? Array.Empty<Object>() : new[] { asset };
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    /// <summary>
    /// Tooltip and Space drop their arguments; Unity keeps them in its tooltip and height fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}
