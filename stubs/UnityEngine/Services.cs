// Stand-in for Unity's player services that the scripts call: Debug (to the console),
// Application, PlayerPrefs (in memory, optionally a file), JsonUtility, Input (driven by the
// device stand-in), Resources, AssetBundle, WWW and UnityEngine.Networking.UnityWebRequest
// (real HTTP, loopback only), and UnityEngine.SceneManagement. The host API that sets them up
// and drives them (UnityEngine.Host: Build, Records, InputDevice, Content, Scenes) is not Unity
// API; it is for the example and the tests only.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Host;
using UnityEngine.SceneManagement;

// ---------------------------------------------------------------------------------------------
// Host API (not Unity API): settings of the running "player build", records of what the
// scripts did, the device stand-in, and the registries of content that the host builds in code.
// ---------------------------------------------------------------------------------------------
namespace UnityEngine.Host
{
    /// <summary>
    /// Settings of the running player build. Defaults come from environment variables (read
    /// again by Engine.Reset): UNITY_APP_VERSION (Application.version, default "1.0"),
    /// UNITY_PLATFORM (a RuntimePlatform name, default WindowsPlayer: the game's PC build),
    /// UNITY_DEBUG_BUILD ("1"/"true": Debug.isDebugBuild, default false: a release build),
    /// UNITY_ABSOLUTE_URL (Application.absoluteURL, default ""), UNITY_PERSISTENT_DATA_PATH,
    /// UNITY_PLAYERPREFS_FILE (a file that backs PlayerPrefs; none by default),
    /// UNITY_LOG_QUIET ("1"/"true": Debug writes nothing to the console).
    /// </summary>
    public static class Build
    {
        public static string Version { get; set; }
        public static RuntimePlatform Platform { get; set; }
        public static bool DebugBuild { get; set; }
        public static string AbsoluteURL { get; set; }
        public static string PersistentDataPath { get; set; }
        /// <summary>Whether Debug writes to the console (it counts and raises logMessageReceived anyway).</summary>
        public static bool LogToConsole { get; set; }

        static Build()
        {
            Defaults();
            Engine.Resetting += Defaults;
        }

        internal static void Touch() { }

        private static void Defaults()
        {
            Version = Env("UNITY_APP_VERSION") ?? "1.0";
            Platform = Enum.TryParse(Env("UNITY_PLATFORM") ?? "", true, out RuntimePlatform p) ? p : RuntimePlatform.WindowsPlayer;
            DebugBuild = IsTrue(Env("UNITY_DEBUG_BUILD"));
            AbsoluteURL = Env("UNITY_ABSOLUTE_URL") ?? "";
            PersistentDataPath = Env("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
            LogToConsole = !IsTrue(Env("UNITY_LOG_QUIET"));
        }

        internal static string Env(string name)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        private static bool IsTrue(string v) { return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase); }
    }

    /// <summary>What the player did, for the host and the tests. Cleared by Engine.Reset.</summary>
    public static class Records
    {
        private static int errors, warnings;
        private static readonly object gate = new object();
        private static readonly List<string> openedUrls = new List<string>();
        private static readonly List<KeyValuePair<string, IDictionary<string, object>>> analytics = new List<KeyValuePair<string, IDictionary<string, object>>>();
        private static readonly List<string> ads = new List<string>();

        static Records() { Engine.Resetting += Clear; }

        /// <summary>Errors logged (Debug.LogError, LogErrorFormat, LogException and exceptions in scripts).</summary>
        public static int ErrorCount { get { return Volatile.Read(ref errors); } }
        /// <summary>Warnings logged.</summary>
        public static int WarningCount { get { return Volatile.Read(ref warnings); } }
        /// <summary>URLs given to Application.OpenURL (nothing is opened).</summary>
        public static string[] OpenedURLs { get { lock (gate) return openedUrls.ToArray(); } }
        /// <summary>Analytics.CustomEvent calls: event name and its parameters (empty when none).</summary>
        public static KeyValuePair<string, IDictionary<string, object>>[] AnalyticsEvents { get { lock (gate) return analytics.ToArray(); } }
        /// <summary>Ads shown with Advertisement.Show, by placement id.</summary>
        public static string[] AdsShown { get { lock (gate) return ads.ToArray(); } }

        internal static void Error() { Interlocked.Increment(ref errors); }
        internal static void Warning() { Interlocked.Increment(ref warnings); }
        internal static void OpenedURL(string url) { lock (gate) openedUrls.Add(url); }
        internal static void AnalyticsEvent(string name, IDictionary<string, object> data)
        {
            lock (gate) analytics.Add(new KeyValuePair<string, IDictionary<string, object>>(name, data));
        }
        internal static void AdShown(string placement) { lock (gate) ads.Add(placement); }

        private static void Clear()
        {
            Interlocked.Exchange(ref errors, 0);
            Interlocked.Exchange(ref warnings, 0);
            lock (gate)
            {
                openedUrls.Clear();
                analytics.Clear();
                ads.Clear();
            }
        }
    }

    /// <summary>
    /// The device stand-in: keys, mouse buttons (KeyCode.Mouse0..Mouse6) and the pointer.
    /// Changes are taken at the start of the next frame, in order; a key changes at most once
    /// per frame, its later changes wait for the next frames (so Tap is down in one frame and
    /// up in the next). Safe to call from any thread.
    /// </summary>
    public static class InputDevice
    {
        /// <summary>The key or mouse button goes down.</summary>
        public static void Press(KeyCode key) { Input.Queue(new Input.DeviceEvent { kind = 0, key = key }); }
        /// <summary>The key or mouse button goes up.</summary>
        public static void Release(KeyCode key) { Input.Queue(new Input.DeviceEvent { kind = 1, key = key }); }
        /// <summary>Press, then release in the following frame.</summary>
        public static void Tap(KeyCode key) { Press(key); Release(key); }
        /// <summary>Moves the pointer to (x, y) in screen pixels (origin bottom left, as Unity's).</summary>
        public static void MovePointer(float x, float y) { Input.Queue(new Input.DeviceEvent { kind = 2, x = x, y = y }); }
    }

    /// <summary>Content the host builds in code: what Resources.Load and asset bundles find. Cleared by Engine.Reset.</summary>
    public static class Content
    {
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, Object[]> bundles = new Dictionary<string, Object[]>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);

        static Content()
        {
            Engine.Resetting += () =>
            {
                resources.Clear();
                bundles.Clear();
                loadedBundles.Clear();
            };
        }

        /// <summary>Makes Resources.Load(path) find the asset (path as in a Resources folder, without extension).</summary>
        public static void AddResource(string path, Object asset) { resources[path] = asset; }

        /// <summary>
        /// Registers an asset bundle by name. A download (UnityWebRequest.GetAssetBundle or
        /// WWW.assetBundle) whose bytes are the UTF-8 bundle name (see BundleBytes) yields it;
        /// its assets are found by their names.
        /// </summary>
        public static void AddBundle(string name, params Object[] assets) { bundles[name] = assets.ToArray(); }

        /// <summary>The bytes that stand for the named bundle (what a web stand-in serves).</summary>
        public static byte[] BundleBytes(string name) { return Encoding.UTF8.GetBytes(name); }

        internal static Object FindResource(string path)
        {
            return path != null && resources.TryGetValue(path.Replace('\\', '/'), out var o) ? o : null;
        }

        /// <summary>Opens the bundle whose bytes were downloaded; sets error and returns null when it cannot.</summary>
        internal static AssetBundle OpenBundle(byte[] bytes, string url, out string error)
        {
            error = null;
            var name = bytes == null ? "" : Encoding.UTF8.GetString(bytes).Trim();
            if (!bundles.TryGetValue(name, out var assets))
            {
                error = "Failed to decompress data for the AssetBundle '" + url + "'.";
                Debug.LogError(error);
                return null;
            }
            if (loadedBundles.TryGetValue(name, out var live) && live)
            {
                error = "The AssetBundle '" + url + "' can't be loaded because another AssetBundle with the same files is already loaded.";
                Debug.LogError(error);
                return null;
            }
            var bundle = new AssetBundle(assets) { name = name };
            loadedBundles[name] = bundle;
            return bundle;
        }
    }

    /// <summary>Scene loading, for the host: the scenes of the build and the loads the scripts asked for.</summary>
    public static class Scenes
    {
        /// <summary>Scene names by build index (the build settings). When empty, any name loads (index -1).</summary>
        public static readonly List<string> BuildScenes = new List<string>();
        private static readonly List<string> requests = new List<string>();

        /// <summary>Scene names that SceneManager.LoadScene was asked for, in order. Cleared by Engine.Reset.</summary>
        public static string[] Requests { get { return requests.ToArray(); } }

        /// <summary>
        /// Raised at the start of the frame after a LoadScene request, before sceneLoaded: the host
        /// builds the scene in code here (and clears the old one if it wants). Kept across Engine.Reset.
        /// </summary>
        public static event Action<Scene, LoadSceneMode> Loading;

        /// <summary>Names the scene the host built (what SceneManager.GetActiveScene returns).</summary>
        public static void SetActive(string name)
        {
            SceneManager.active = SceneManager.Make(name);
        }

        internal static void Requested(string name) { requests.Add(name); }
        internal static void RaiseLoading(Scene scene, LoadSceneMode mode) { Loading?.Invoke(scene, mode); }
        internal static void Clear() { requests.Clear(); }
    }

    /// <summary>Runs the services' per-frame work (web completions, input, scene loads) from Engine.PreUpdate.</summary>
    internal static class ServiceLoop
    {
        private static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();

        static ServiceLoop()
        {
            Engine.PreUpdate += Frame;
            Engine.Resetting += () => { while (mainThread.TryDequeue(out _)) { } };
        }

        internal static void Touch() { }

        /// <summary>Queues work for the main thread (run at the start of the next frame).</summary>
        internal static void Post(Action action) { mainThread.Enqueue(action); }

        private static void Frame()
        {
            while (mainThread.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Engine.LogException(e); }
            }
            Input.Frame();
            SceneManager.Frame();
        }
    }
}

namespace UnityEngine
{
    // -----------------------------------------------------------------------------------------
    // Debug: writes to the console (Log to stdout, warnings and errors to stderr), counts
    // warnings and errors in Host.Records and raises Application.logMessageReceived.
    // -----------------------------------------------------------------------------------------
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static readonly object consoleGate = new object();

        public static bool isDebugBuild { get { return Build.DebugBuild; } }

        public static void Log(object message) { Write(LogType.Log, Text(message), ""); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), ""); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), ""); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception)
        {
            if (exception == null) { LogError("Null exception"); return; }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());
        }
        public static void LogException(Exception exception, Object context) { LogException(exception); }

        /// <summary>Pauses the editor in Unity; a player build goes on.</summary>
        public static void Break() { }

        /// <summary>Scene-view gizmos: nothing is drawn.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true) { }

        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        private static void Write(LogType type, string condition, string stackTrace, string printed = null)
        {
            if (type == LogType.Warning) Records.Warning();
            else if (type != LogType.Log) Records.Error();
            if (Build.LogToConsole)
            {
                lock (consoleGate)
                {
                    switch (type)
                    {
                        case LogType.Log: Console.Out.WriteLine(condition); break;
                        case LogType.Warning: Console.Error.WriteLine("Warning: " + condition); break;
                        case LogType.Exception: Console.Error.WriteLine(printed ?? condition); break;
                        default: Console.Error.WriteLine("Error: " + condition); break;
                    }
                }
            }
            Application.RaiseLog(condition, stackTrace, type);
        }
    }

    // -----------------------------------------------------------------------------------------
    // Application: the player's settings come from Host.Build; OpenURL only logs; Quit asks the
    // host loop to stop (Engine.QuitRequested).
    // -----------------------------------------------------------------------------------------
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32,
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug message (kept across Engine.Reset: the host may listen).</summary>
        public static event LogCallback logMessageReceived;

        public static string version { get { return Build.Version; } }
        public static RuntimePlatform platform { get { return Build.Platform; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isEditor
        {
            get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; }
        }
        public static bool isPlaying { get { return true; } }
        public static string absoluteURL { get { return Build.AbsoluteURL; } }
        public static string persistentDataPath
        {
            get
            {
                var path = Build.PersistentDataPath;
                try { Directory.CreateDirectory(path); } catch (Exception) { }
                return path;
            }
        }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        static Application() { Engine.Resetting += () => { targetFrameRate = -1; runInBackground = false; }; }

        /// <summary>Logs the URL and records it in Host.Records.OpenedURLs; nothing is opened or contacted.</summary>
        public static void OpenURL(string url)
        {
            Records.OpenedURL(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Saves PlayerPrefs and asks the host loop to stop (Engine.QuitRequested).</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers == null) return;
            try { handlers(condition, stackTrace, type); }
            catch (Exception) { }
        }
    }

    // -----------------------------------------------------------------------------------------
    // PlayerPrefs: typed values in memory; when UNITY_PLAYERPREFS_FILE names a file, they are
    // read from it at first use and written to it by Save (and by Application.Quit).
    // -----------------------------------------------------------------------------------------
    public static class PlayerPrefs
    {
        private static readonly object gate = new object();
        private static Dictionary<string, object> values;

        static PlayerPrefs() { Engine.Resetting += () => { lock (gate) values = null; }; }

        private static string FilePath { get { return Build.Env("UNITY_PLAYERPREFS_FILE"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                var path = FilePath;
                if (path != null && File.Exists(path))
                {
                    try { Load(File.ReadAllText(path)); }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message); }
                }
                return values;
            }
        }

        private static void Load(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    var type = p.Value.GetProperty("type").GetString();
                    var v = p.Value.GetProperty("value");
                    if (type == "int") values[p.Name] = v.GetInt32();
                    else if (type == "float") values[p.Name] = v.GetSingle();
                    else values[p.Name] = v.GetString() ?? "";
                }
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (gate) return key != null && Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        }

        private static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate) Values[key] = value;
        }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static bool HasKey(string key) { lock (gate) return key != null && Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) if (key != null) Values.Remove(key); }
        public static void DeleteAll() { lock (gate) Values.Clear(); }

        public static void Save()
        {
            var path = FilePath;
            if (path == null) return;
            string text;
            lock (gate)
            {
                using (var stream = new MemoryStream())
                {
                    using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                    {
                        w.WriteStartObject();
                        foreach (var pair in Values.OrderBy(p => p.Key, StringComparer.Ordinal))
                        {
                            w.WriteStartObject(pair.Key);
                            switch (pair.Value)
                            {
                                case int i: w.WriteString("type", "int"); w.WriteNumber("value", i); break;
                                case float f: w.WriteString("type", "float"); w.WriteNumber("value", f); break;
                                default: w.WriteString("type", "string"); w.WriteString("value", (string)pair.Value); break;
                            }
                            w.WriteEndObject();
                        }
                        w.WriteEndObject();
                    }
                    text = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(path, text);
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot write " + path + ": " + e.Message); }
        }
    }

    // -----------------------------------------------------------------------------------------
    // JsonUtility, with Unity's serializer rules: public fields and [SerializeField] non-public
    // ones (not static, const, readonly or [NonSerialized]), of primitive, enum (as a number),
    // string, [Serializable] class or struct (Unity's structs too), arrays and List<T> of those;
    // no properties, dictionaries, interfaces or polymorphism; null strings write "", null arrays
    // [], null objects as a default instance; depth is limited to 10.
    // -----------------------------------------------------------------------------------------
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            var sb = new StringBuilder();
            if (type.IsPrimitive || type.IsEnum || obj is string || type.IsArray || IsList(type)) return "{}";
            WriteObject(sb, obj, type, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = New(type);
            return Read(json, target, type);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            var type = objectToOverwrite.GetType();
            if (type.IsValueType) throw new ArgumentException("Cannot overwrite a value type; box it through FromJson instead.");
            Read(json, objectToOverwrite, type);
        }

        private static object Read(string json, object target, Type type)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                return Populate(doc.RootElement, target, type, 0);
            }
        }

        #region Fields

        private static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type type)
        {
            return fieldCache.GetOrAdd(type, t =>
            {
                var chain = new List<Type>();
                for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType) && !IsEngineBase(b); b = b.BaseType) chain.Insert(0, b);
                var list = new List<FieldInfo>();
                foreach (var c in chain)
                    foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        if (!Serializable(f.FieldType)) continue;
                        list.Add(f);
                    }
                return list.ToArray();
            });
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        private static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        private static bool IsLeaf(Type t) { return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal); }

        private static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null; }

        private static bool Serializable(Type t)
        {
            if (t == typeof(IntPtr) || t == typeof(UIntPtr)) return false;
            if (IsLeaf(t) || typeof(Object).IsAssignableFrom(t)) return true;
            var element = ElementType(t);
            if (element != null)
            {
                if (t.IsArray && t.GetArrayRank() != 1) return false;
                return ElementType(element) == null && Serializable(element);
            }
            if (t.IsInterface || t.IsAbstract || t.IsGenericType || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object New(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        #endregion

        #region Writing

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            var fields = Fields(type);
            sb.Append('{');
            var first = true;
            foreach (var f in fields)
            {
                if (depth >= MaxDepth && !IsLeaf(f.FieldType)) continue;
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first) NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        private static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', depth * 4);
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string)) { WriteString(sb, (string)value ?? ""); return; }
            if (type == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
            if (type == typeof(char)) { sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture)); return; }
            if (type == typeof(float)) { WriteReal(sb, (float)value, ((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type == typeof(double)) { WriteReal(sb, (double)value, ((double)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type.IsPrimitive || type == typeof(decimal)) { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = value as Object;
                sb.Append("{\"instanceID\":").Append(o ? o.GetInstanceID() : 0).Append('}');
                return;
            }
            var element = ElementType(type);
            if (element != null)
            {
                var items = value as IList;
                sb.Append('[');
                if (items != null && items.Count > 0)
                {
                    for (var i = 0; i < items.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        NewLine(sb, pretty, depth + 1);
                        WriteValue(sb, items[i], element, pretty, depth + 1);
                    }
                    NewLine(sb, pretty, depth);
                }
                sb.Append(']');
                return;
            }
            WriteObject(sb, value ?? New(type), type, pretty, depth);
        }

        private static void WriteReal(StringBuilder sb, double value, string text)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) WriteString(sb, text);
            else sb.Append(text);
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        #endregion

        #region Reading

        private static object Populate(JsonElement json, object target, Type type, int depth)
        {
            var fields = Fields(type);
            foreach (var p in json.EnumerateObject())
            {
                var f = fields.FirstOrDefault(x => x.Name == p.Name);
                if (f == null) continue;
                if (depth >= MaxDepth && !IsLeaf(f.FieldType)) continue;
                if (TryConvert(p.Value, f.FieldType, f.GetValue(target), depth + 1, out var value)) f.SetValue(target, value);
            }
            return target;
        }

        private static bool TryConvert(JsonElement json, Type type, object current, int depth, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string))
                {
                    switch (json.ValueKind)
                    {
                        case JsonValueKind.String: value = json.GetString(); return true;
                        case JsonValueKind.Number:
                        case JsonValueKind.True:
                        case JsonValueKind.False: value = json.GetRawText(); return true;
                        case JsonValueKind.Null: value = ""; return true;
                        default: return false;
                    }
                }
                if (type == typeof(bool))
                {
                    if (json.ValueKind == JsonValueKind.True || json.ValueKind == JsonValueKind.False) { value = json.GetBoolean(); return true; }
                    if (json.ValueKind == JsonValueKind.Number) { value = json.GetDouble() != 0; return true; }
                    if (json.ValueKind == JsonValueKind.String && bool.TryParse(json.GetString(), out var b)) { value = b; return true; }
                    return false;
                }
                if (type.IsEnum)
                {
                    if (json.ValueKind == JsonValueKind.Number) { value = Enum.ToObject(type, json.GetInt64()); return true; }
                    if (json.ValueKind == JsonValueKind.String)
                    {
                        var s = json.GetString();
                        if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) { value = Enum.ToObject(type, n); return true; }
                        if (Enum.TryParse(type, s, true, out var e)) { value = e; return true; }
                    }
                    return false;
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    string text;
                    if (json.ValueKind == JsonValueKind.Number) text = json.GetRawText();
                    else if (json.ValueKind == JsonValueKind.String) text = json.GetString();
                    else if (json.ValueKind == JsonValueKind.True || json.ValueKind == JsonValueKind.False) text = json.GetBoolean() ? "1" : "0";
                    else return false;
                    return TryNumber(text, type, out value);
                }
                if (typeof(Object).IsAssignableFrom(type)) return false;
                var element = ElementType(type);
                if (element != null)
                {
                    var items = new List<object>();
                    if (json.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var item in json.EnumerateArray())
                        {
                            if (!TryConvert(item, element, null, depth, out var v)) v = element.IsValueType ? Activator.CreateInstance(element) : IsLeaf(element) || typeof(Object).IsAssignableFrom(element) ? null : New(element);
                            items.Add(v);
                        }
                    }
                    else if (json.ValueKind != JsonValueKind.Null) return false;
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(element, items.Count);
                        for (var i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                        value = array;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(type);
                        foreach (var item in items) list.Add(item);
                        value = list;
                    }
                    return true;
                }
                if (json.ValueKind == JsonValueKind.Null) { value = New(type); return true; }
                if (json.ValueKind != JsonValueKind.Object) return false;
                var target = current ?? New(type);
                value = Populate(json, target, type, depth);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidOperationException)
            {
                return false;
            }
        }

        private static bool TryNumber(string text, Type type, out object value)
        {
            value = null;
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                if (!double.TryParse(text, NumberStyles.Float, inv, out var d)) return false;
                value = type == typeof(float) ? (object)(float)d : type == typeof(double) ? d : (object)(decimal)d;
                return true;
            }
            if (type == typeof(char))
            {
                if (!int.TryParse(text, NumberStyles.Integer, inv, out var c)) return false;
                value = (char)c;
                return true;
            }
            if (decimal.TryParse(text, NumberStyles.Float, inv, out var m))
            {
                try { value = Convert.ChangeType(decimal.Truncate(m), type, inv); return true; }
                catch (OverflowException) { return false; }
            }
            if (type == typeof(ulong) && ulong.TryParse(text, NumberStyles.Integer, inv, out var u)) { value = u; return true; }
            return false;
        }

        #endregion
    }

    // -----------------------------------------------------------------------------------------
    // Input, driven by the device stand-in (Host.InputDevice). Down/Up hold for the frame after
    // a change. Axes: Horizontal (A/D, arrows), Vertical (W/S, arrows), Fire1 (LeftControl,
    // Mouse0), Fire2 (LeftAlt, Mouse1), Fire3 (LeftShift, Mouse2), Jump (Space), Submit
    // (Return, KeypadEnter), Cancel (Escape), Mouse X / Mouse Y (pointer delta x 0.1) and
    // Mouse ScrollWheel (0); GetAxis is not smoothed (it equals GetAxisRaw). No touches.
    // -----------------------------------------------------------------------------------------
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269,
        KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal struct DeviceEvent
        {
            public int kind; // 0 press, 1 release, 2 pointer
            public KeyCode key;
            public float x, y;
        }

        private static readonly object gate = new object();
        private static readonly List<DeviceEvent> pending = new List<DeviceEvent>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static float mouseX, mouseY, deltaX, deltaY;

        private static readonly Dictionary<string, KeyValuePair<KeyCode[], KeyCode[]>> axes = new Dictionary<string, KeyValuePair<KeyCode[], KeyCode[]>>
        {
            { "Horizontal", Axis(new[] { KeyCode.LeftArrow, KeyCode.A }, new[] { KeyCode.RightArrow, KeyCode.D }) },
            { "Vertical", Axis(new[] { KeyCode.DownArrow, KeyCode.S }, new[] { KeyCode.UpArrow, KeyCode.W }) },
            { "Fire1", Axis(new KeyCode[0], new[] { KeyCode.LeftControl, KeyCode.Mouse0 }) },
            { "Fire2", Axis(new KeyCode[0], new[] { KeyCode.LeftAlt, KeyCode.Mouse1 }) },
            { "Fire3", Axis(new KeyCode[0], new[] { KeyCode.LeftShift, KeyCode.Mouse2 }) },
            { "Jump", Axis(new KeyCode[0], new[] { KeyCode.Space }) },
            { "Submit", Axis(new KeyCode[0], new[] { KeyCode.Return, KeyCode.KeypadEnter }) },
            { "Cancel", Axis(new KeyCode[0], new[] { KeyCode.Escape }) },
        };

        static Input()
        {
            ServiceLoop.Touch();
            Engine.Resetting += () =>
            {
                lock (gate)
                {
                    pending.Clear();
                    held.Clear();
                    down.Clear();
                    up.Clear();
                    mouseX = mouseY = deltaX = deltaY = 0f;
                }
            };
        }

        private static KeyValuePair<KeyCode[], KeyCode[]> Axis(KeyCode[] negative, KeyCode[] positive)
        {
            return new KeyValuePair<KeyCode[], KeyCode[]>(negative, positive);
        }

        internal static void Queue(DeviceEvent e) { lock (gate) pending.Add(e); }

        /// <summary>Start of a frame: the last frame's Down/Up end, the device's changes are taken.</summary>
        internal static void Frame()
        {
            lock (gate)
            {
                down.Clear();
                up.Clear();
                var lastX = mouseX;
                var lastY = mouseY;
                var changed = new HashSet<KeyCode>();
                var later = new List<DeviceEvent>();
                foreach (var e in pending)
                {
                    if (e.kind == 2) { mouseX = e.x; mouseY = e.y; continue; }
                    if (!changed.Add(e.key)) { later.Add(e); continue; }
                    if (e.kind == 0 && held.Add(e.key)) down.Add(e.key);
                    if (e.kind == 1 && held.Remove(e.key)) up.Add(e.key);
                }
                pending.Clear();
                pending.AddRange(later);
                deltaX = mouseX - lastX;
                deltaY = mouseY - lastY;
            }
        }

        public static bool GetKey(KeyCode key) { lock (gate) return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { lock (gate) return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { lock (gate) return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool anyKey { get { lock (gate) return held.Count > 0; } }
        public static bool anyKeyDown { get { lock (gate) return down.Count > 0; } }
        public static Vector3 mousePosition { get { lock (gate) return new Vector3(mouseX, mouseY, 0f); } }
        public static bool mousePresent { get { return true; } }

        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }

        public static float GetAxisRaw(string axisName)
        {
            lock (gate)
            {
                switch (axisName)
                {
                    case "Mouse X": return deltaX * 0.1f;
                    case "Mouse Y": return deltaY * 0.1f;
                    case "Mouse ScrollWheel": return 0f;
                }
                var axis = Find(axisName);
                var value = 0f;
                if (axis.Key.Any(held.Contains)) value -= 1f;
                if (axis.Value.Any(held.Contains)) value += 1f;
                return value;
            }
        }

        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
        public static bool GetButton(string buttonName) { return Keys(buttonName).Any(GetKey); }
        public static bool GetButtonDown(string buttonName) { return Keys(buttonName).Any(GetKeyDown); }
        public static bool GetButtonUp(string buttonName) { return Keys(buttonName).Any(GetKeyUp); }

        private static IEnumerable<KeyCode> Keys(string name)
        {
            var axis = Find(name);
            return axis.Key.Concat(axis.Value).ToArray();
        }

        private static KeyValuePair<KeyCode[], KeyCode[]> Find(string name)
        {
            if (name != null && axes.TryGetValue(name, out var axis)) return axis;
            throw new ArgumentException("Input Axis " + name + " is not setup.\n To change the input settings use: Edit -> Project Settings -> Input");
        }
    }

    // -----------------------------------------------------------------------------------------
    // Resources and AssetBundle: assets that the host built in code and registered with
    // Host.Content.
    // -----------------------------------------------------------------------------------------
    public static class Resources
    {
        public static Object Load(string path) { return Content.FindResource(path); }
        public static Object Load(string path, Type systemTypeInstance) { return Pick(Content.FindResource(path), systemTypeInstance); }
        public static T Load<T>(string path) where T : Object { return (T)Pick(Content.FindResource(path), typeof(T)); }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static Object Pick(Object asset, Type type)
        {
            if (!asset) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }
    }

    public sealed class AssetBundle : Object
    {
        private readonly Object[] assets;

        internal AssetBundle(Object[] assets) { this.assets = assets; }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            if (destroyed || name == null) return null;
            var wanted = Path.GetFileNameWithoutExtension(name);
            foreach (var a in assets)
            {
                if (!a || !(string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(a.name, wanted, StringComparison.OrdinalIgnoreCase))) continue;
                var picked = Resources.Pick(a, type);
                if (picked) return picked;
            }
            return null;
        }

        public Object[] LoadAllAssets() { return destroyed ? new Object[0] : assets.Where(a => a).ToArray(); }
        public T[] LoadAllAssets<T>() where T : Object
        {
            return LoadAllAssets().Select(a => Resources.Pick(a, typeof(T))).Where(a => a).Cast<T>().ToArray();
        }

        /// <summary>The assets' names, lower case as Unity gives them.</summary>
        public string[] GetAllAssetNames() { return destroyed ? new string[0] : assets.Where(a => a).Select(a => a.name.ToLowerInvariant()).ToArray(); }

        /// <summary>Unloads the bundle (it becomes null); the host's assets stay, so a new download yields them again.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
            if (Content.loadedBundles.TryGetValue(name ?? "", out var live) && ReferenceEquals(live, this)) Content.loadedBundles.Remove(name);
        }
    }

    // -----------------------------------------------------------------------------------------
    // WWW: real HTTP through Http below; done at the start of a frame after the answer came.
    // -----------------------------------------------------------------------------------------
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private byte[] data;
        private AssetBundle bundle;
        private bool bundleOpened;

        public WWW(string url) : this(url, null) { }

        /// <summary>POSTs postData when it is not null (as application/x-www-form-urlencoded, as Unity does).</summary>
        public WWW(string url, byte[] postData)
        {
            this.url = url;
            Http.Send(postData == null ? "GET" : "POST", url, null, postData, "application/x-www-form-urlencoded", 0, result =>
            {
                data = result.Data ?? new byte[0];
                error = result.NetworkError ?? (result.Status >= 400 ? result.Status + " " + result.Reason : null);
                isDone = true;
            });
        }

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        public byte[] bytes { get { return isDone ? data : new byte[0]; } }
        public string text { get { return isDone ? Http.Decode(data) : ""; } }

        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || error != null) return null;
                if (!bundleOpened)
                {
                    bundleOpened = true;
                    bundle = Content.OpenBundle(data, url, out _);
                }
                return bundle;
            }
        }

        public override bool keepWaiting { get { return !isDone; } }

        public void Dispose() { }
    }

    /// <summary>
    /// HTTP for WWW and UnityWebRequest, on background tasks; the answer is handed to the main
    /// thread at the start of the next frame. Only loopback addresses (localhost, 127.0.0.0/8,
    /// ::1) are contacted: any other host fails at once with "Cannot resolve destination host".
    /// </summary>
    internal static class Http
    {
        internal sealed class Result
        {
            public long Status;
            public string Reason;
            public byte[] Data;
            public string NetworkError;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,
            AllowAutoRedirect = true,
            ConnectTimeout = TimeSpan.FromSeconds(10),
        })
        { Timeout = Timeout.InfiniteTimeSpan };

        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);

        internal static string Decode(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }

        internal static bool IsLoopback(Uri uri)
        {
            if (uri.IsLoopback) return true;
            var host = uri.Host.Trim('[', ']');
            return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip);
        }

        internal static void Send(string method, string url, IDictionary<string, string> headers, byte[] body, string contentType, int timeoutSeconds, Action<Result> done)
        {
            ServiceLoop.Touch();
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                Fail(done, "Malformed URL");
                return;
            }
            if (!IsLoopback(uri))
            {
                Fail(done, "Cannot resolve destination host");
                return;
            }
            var request = new HttpRequestMessage(new HttpMethod(method), uri);
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
                if (contentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            if (headers != null)
                foreach (var h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
            var timeout = timeoutSeconds > 0 ? TimeSpan.FromSeconds(timeoutSeconds) : DefaultTimeout;
            Task.Run(async () =>
            {
                var result = new Result();
                using (var cts = new CancellationTokenSource(timeout))
                {
                    try
                    {
                        using (var response = await client.SendAsync(request, cts.Token).ConfigureAwait(false))
                        {
                            result.Status = (long)response.StatusCode;
                            result.Reason = response.ReasonPhrase ?? response.StatusCode.ToString();
                            result.Data = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                            foreach (var h in response.Headers.Concat(response.Content.Headers))
                                result.Headers[h.Key] = string.Join(", ", h.Value);
                        }
                    }
                    catch (OperationCanceledException) { result.NetworkError = "Request timeout"; }
                    catch (HttpRequestException e)
                    {
                        var socket = e.InnerException as System.Net.Sockets.SocketException;
                        result.NetworkError = socket != null && socket.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                            ? "Cannot resolve destination host"
                            : e.HttpRequestError == HttpRequestError.ConnectionError || socket != null ? "Cannot connect to destination host" : "Unknown Error";
                    }
                    catch (Exception) { result.NetworkError = "Unknown Error"; }
                    finally { request.Dispose(); }
                }
                ServiceLoop.Post(() => done(result));
            });
        }

        private static void Fail(Action<Result> done, string error)
        {
            var result = new Result { NetworkError = error };
            ServiceLoop.Post(() => done(result));
        }
    }
}

// ---------------------------------------------------------------------------------------------
// UnityEngine.Networking's web requests (the UNET part of this namespace is another file):
// UnityWebRequest with real HTTP, loopback only, completed at the start of a frame.
// ---------------------------------------------------------------------------------------------
namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;

        public bool isDone { get; internal set; }
        public virtual byte[] data { get { return bytes; } }
        public virtual string text { get { return Http.Decode(bytes); } }

        internal virtual void Received(UnityWebRequest request) { }

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public DownloadHandlerAssetBundle(string url, uint crc) { }
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) { }

        /// <summary>The downloaded bundle (the bytes name a bundle registered with Host.Content), or null.</summary>
        public AssetBundle assetBundle { get; private set; }

        public override byte[] data { get { throw new NotSupportedException("Raw data access is not supported for asset bundles"); } }
        public override string text { get { throw new NotSupportedException("String access is not supported for asset bundles"); } }

        public static AssetBundle GetContent(UnityWebRequest www) { return ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle; }

        internal override void Received(UnityWebRequest request)
        {
            if (request.isNetworkError || request.responseCode >= 400) return;
            assetBundle = Content.OpenBundle(bytes, request.url, out var error);
            if (error != null) request.error = error;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> responseHeaders;
        private byte[] body;
        private string contentType;
        private UnityWebRequestAsyncOperation operation;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public bool isDone { get; private set; }
        public string error { get; internal set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        /// <summary>Unity 5/2017.1's name: a system (network) error.</summary>
        public bool isError { get { return isNetworkError; } }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        /// <summary>POSTs postData URL-escaped, as application/x-www-form-urlencoded (as Unity does).</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST) { downloadHandler = new DownloadHandlerBuffer() };
            request.body = Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? "").Replace("%20", "+"));
            request.contentType = "application/x-www-form-urlencoded";
            return request;
        }

        public static UnityWebRequest GetAssetBundle(string uri) { return GetAssetBundle(uri, 0u); }
        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerAssetBundle(uri, crc) };
        }
        /// <summary>version and crc are not checked: the downloaded bytes name the bundle.</summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerAssetBundle(uri, version, crc) };
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            headers[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            return responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;
        }

        /// <summary>Starts the request; the operation is done at the start of a frame after the answer came.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            if (contentType != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = contentType;
            var send = new Dictionary<string, string>(headers);
            string type = null;
            if (send.TryGetValue("Content-Type", out type)) send.Remove("Content-Type");
            Http.Send(method ?? kHttpVerbGET, url, send, body ?? (method == kHttpVerbPOST ? new byte[0] : null), type, timeout, Received);
            return operation;
        }

        /// <summary>Unity 5/2017.1's name for SendWebRequest.</summary>
        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        private void Received(Http.Result result)
        {
            responseCode = result.Status;
            responseHeaders = result.Headers;
            isNetworkError = result.NetworkError != null;
            error = result.NetworkError ?? (result.Status >= 400 ? "HTTP/1.1 " + result.Status + " " + result.Reason : null);
            if (downloadHandler != null)
            {
                downloadHandler.bytes = result.Data ?? new byte[0];
                downloadHandler.Received(this);
                downloadHandler.isDone = true;
            }
            isDone = true;
            operation.Complete();
        }

        public void Abort() { }

        public void Dispose() { downloadHandler?.Dispose(); }
    }
}

// ---------------------------------------------------------------------------------------------
// UnityEngine.SceneManagement: scenes are built in code by the host; LoadScene records the
// request and, at the start of the next frame (as Unity loads it), makes it the active scene,
// raises Host.Scenes.Loading (the host builds it) and then sceneLoaded.
// ---------------------------------------------------------------------------------------------
namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal string sceneName;
        internal int index;

        public string name { get { return sceneName; } }
        public int buildIndex { get { return sceneName == null ? -1 : index; } }
        public bool isLoaded { get { return sceneName != null; } }
        public bool IsValid() { return sceneName != null; }

        public bool Equals(Scene other) { return sceneName == other.sceneName && index == other.index; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return (sceneName ?? "").GetHashCode() ^ index; }
        public static bool operator ==(Scene a, Scene b) { return a.Equals(b); }
        public static bool operator !=(Scene a, Scene b) { return !a.Equals(b); }
    }

    public static class SceneManager
    {
        private struct Load
        {
            public Scene scene;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        internal static Scene active;
        private static readonly List<Load> loads = new List<Load>();

        /// <summary>Raised when a requested scene has loaded (cleared by Engine.Reset: its listeners are scripts).</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            ServiceLoop.Touch();
            Engine.Resetting += () =>
            {
                active = default(Scene);
                loads.Clear();
                sceneLoaded = null;
                Scenes.Clear();
            };
        }

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Request(sceneName, -1, mode); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { Request(null, sceneBuildIndex, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return Request(sceneName, -1, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return Request(null, sceneBuildIndex, mode); }

        internal static Scene Make(string name)
        {
            var i = Scenes.BuildScenes.FindIndex(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase) ||
                                                      string.Equals(Path.GetFileNameWithoutExtension(s), name, StringComparison.OrdinalIgnoreCase));
            return new Scene { sceneName = i >= 0 ? Path.GetFileNameWithoutExtension(Scenes.BuildScenes[i]) : name, index = i };
        }

        private static AsyncOperation Request(string name, int index, LoadSceneMode mode)
        {
            Scene scene;
            if (name == null)
            {
                if (index < 0 || index >= Scenes.BuildScenes.Count)
                {
                    Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
                    return null;
                }
                scene = new Scene { sceneName = Path.GetFileNameWithoutExtension(Scenes.BuildScenes[index]), index = index };
            }
            else
            {
                scene = Make(name);
                if (scene.index < 0 && Scenes.BuildScenes.Count > 0)
                {
                    Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                    return null;
                }
            }
            Scenes.Requested(scene.name);
            var op = new AsyncOperation();
            loads.Add(new Load { scene = scene, mode = mode, operation = op });
            return op;
        }

        /// <summary>Start of a frame: the scenes requested before it load.</summary>
        internal static void Frame()
        {
            if (loads.Count == 0) return;
            var now = loads.ToArray();
            loads.Clear();
            foreach (var load in now)
            {
                if (load.mode == LoadSceneMode.Single) active = load.scene;
                try { Scenes.RaiseLoading(load.scene, load.mode); }
                catch (Exception e) { Engine.LogException(e); }
                var handlers = sceneLoaded;
                if (handlers != null)
                    foreach (UnityAction<Scene, LoadSceneMode> h in handlers.GetInvocationList())
                    {
                        try { h(load.scene, load.mode); }
                        catch (Exception e) { Engine.LogException(e); }
                    }
                load.operation.Complete();
            }
        }
    }
}
