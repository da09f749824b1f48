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

namespace UnityEngine.Host
{
    // Settings of the running player build; defaults from environment variables, read again by Engine.Reset.
    public static class Build
    {
        public static string Version { get; set; }
        public static RuntimePlatform Platform { get; set; }
        public static bool DebugBuild { get; set; }
        public static string AbsoluteURL { get; set; }
        public static string PersistentDataPath { get; set; }
        // Whether Debug writes to the console (it counts and raises logMessageReceived anyway).
        public static bool LogToConsole { get; set; }

        static Build() { Defaults(); Engine.Resetting += Defaults; }

        private static void Defaults()
        {
            Version = Env("UNITY_APP_VERSION") ?? "1.0";
            Platform = Enum.TryParse(Env("UNITY_PLATFORM") ?? "", true, out RuntimePlatform p) ? p : RuntimePlatform.WindowsPlayer;
            DebugBuild = IsTrue(Env("UNITY_DEBUG_BUILD"));
            AbsoluteURL = Env("UNITY_ABSOLUTE_URL") ?? "";
            PersistentDataPath = Env("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
            LogToConsole = !IsTrue(Env("UNITY_LOG_QUIET"));
        }

        internal static string Env(string name) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? null : v; }
        private static bool IsTrue(string v) => v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
    }

    // What the player did. Cleared by Engine.Reset.
    public static class Records
    {
        private static int errors, warnings;
        private static readonly object gate = new();
        private static readonly List<string> openedUrls = new(), ads = new();
        private static readonly List<KeyValuePair<string, IDictionary<string, object>>> analytics = new();

        static Records() { Engine.Resetting += Clear; }

        public static int ErrorCount => Volatile.Read(ref errors);
        public static int WarningCount => Volatile.Read(ref warnings);
        public static string[] OpenedURLs { get { lock (gate) return openedUrls.ToArray(); } }
        public static KeyValuePair<string, IDictionary<string, object>>[] AnalyticsEvents { get { lock (gate) return analytics.ToArray(); } }
        public static string[] AdsShown { get { lock (gate) return ads.ToArray(); } }

        internal static void Error() => Interlocked.Increment(ref errors);
        internal static void Warning() => Interlocked.Increment(ref warnings);
        internal static void OpenedURL(string url) { lock (gate) openedUrls.Add(url); }
        internal static void AnalyticsEvent(string name, IDictionary<string, object> data) { lock (gate) analytics.Add(new KeyValuePair<string, IDictionary<string, object>>(name, data)); }
        internal static void AdShown(string placement) { lock (gate) ads.Add(placement); }

        private static void Clear()
        {
            Interlocked.Exchange(ref errors, 0);
            Interlocked.Exchange(ref warnings, 0);
            lock (gate) { openedUrls.Clear(); analytics.Clear(); ads.Clear(); }
        }
    }

    // The device: keys, mouse buttons (KeyCode.Mouse0 + n) and the pointer (pixels, origin bottom left).
    // Changes are taken at the start of the next frame, in order; a key changes at most once per
    // frame (so Tap is down in one frame and up in the next). Safe from any thread.
    public static class InputDevice
    {
        public static void Press(KeyCode key) => Input.Queue(new Input.DeviceEvent { kind = 0, key = key });
        public static void Release(KeyCode key) => Input.Queue(new Input.DeviceEvent { kind = 1, key = key });
        public static void Tap(KeyCode key) { Press(key); Release(key); }
        public static void MovePointer(float x, float y) => Input.Queue(new Input.DeviceEvent { kind = 2, x = x, y = y });
    }

    // What Resources.Load and downloaded asset bundles find. Cleared by Engine.Reset.
    public static class Content
    {
        internal static readonly Dictionary<string, Object> resources = new(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, Object[]> bundles = new(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, AssetBundle> loadedBundles = new(StringComparer.OrdinalIgnoreCase);

        static Content() { Engine.Resetting += () => { resources.Clear(); bundles.Clear(); loadedBundles.Clear(); }; }

        // path as in a Resources folder, without extension.
        public static void AddResource(string path, Object asset) { resources[path] = asset; }
        // A download whose bytes are BundleBytes(name) yields this bundle; its assets are found by name.
        public static void AddBundle(string name, params Object[] assets) { bundles[name] = assets.ToArray(); }
        public static byte[] BundleBytes(string name) => Encoding.UTF8.GetBytes(name);

        internal static Object FindResource(string path) => path != null && resources.TryGetValue(path.Replace('\\', '/'), out var o) ? o : null;

        internal static AssetBundle OpenBundle(byte[] bytes, string url, out string error)
        {
            error = null;
            var name = bytes == null ? "" : Encoding.UTF8.GetString(bytes).Trim();
            if (!bundles.TryGetValue(name, out var assets)) error = "Failed to decompress data for the AssetBundle '" + url + "'.";
            else if (loadedBundles.TryGetValue(name, out var live) && live)
                error = "The AssetBundle '" + url + "' can't be loaded because another AssetBundle with the same files is already loaded.";
            if (error != null) { Debug.LogError(error); return null; }
            return loadedBundles[name] = new AssetBundle(assets) { name = name };
        }
    }

    public static class Scenes
    {
        // Scene names by build index. When empty, any name loads (index -1).
        public static readonly List<string> BuildScenes = new();
        private static readonly List<string> requests = new();

        // What SceneManager.LoadScene was asked for, in order. Cleared by Engine.Reset.
        public static string[] Requests => requests.ToArray();
        // Raised at the start of the frame after a LoadScene, before sceneLoaded: the host builds the scene here. Kept across Engine.Reset.
        public static event Action<Scene, LoadSceneMode> Loading;
        // Names the scene the host built (what SceneManager.GetActiveScene returns).
        public static void SetActive(string name) { SceneManager.active = SceneManager.Make(name); }

        internal static void Requested(string name) => requests.Add(name);
        internal static void RaiseLoading(Scene scene, LoadSceneMode mode) => Loading?.Invoke(scene, mode);
        internal static void Clear() => requests.Clear();
    }

    // The services' per-frame work, from Engine.PreUpdate: main-thread posts (web answers), input, scene loads.
    internal static class ServiceLoop
    {
        private static readonly ConcurrentQueue<Action> mainThread = new();

        static ServiceLoop()
        {
            Engine.PreUpdate += Frame;
            Engine.Resetting += () => { while (mainThread.TryDequeue(out _)) { } };
        }

        internal static void Touch() { }
        internal static void Post(Action action) => mainThread.Enqueue(action);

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
    public enum LogType { Error, Assert, Warning, Log, Exception }

    // Log to stdout, warnings and errors to stderr; counted in Host.Records.
    public static class Debug
    {
        private static readonly object consoleGate = new();

        public static bool isDebugBuild => Build.DebugBuild;

        public static void Log(object message) => Write(LogType.Log, Text(message), "");
        /// <summary>
        /// The context object is ignored here and the message is logged as by Log(message); in
        /// Unity the context object is highlighted in the Editor when the message is selected in
        /// the Console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), "");
        public static void LogError(object message) => Write(LogType.Error, Text(message), "");
        public static void LogException(Exception exception)
        {
            if (exception == null) { LogError("Null exception"); return; }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());
        }
        // Pauses the editor in Unity; a player goes on.
        public static void Break() { }

        private static string Text(object message) => message == null ? "Null" : message.ToString();

        private static void Write(LogType type, string condition, string stackTrace, string printed = null)
        {
            if (type == LogType.Warning) Records.Warning();
            else if (type != LogType.Log) Records.Error();
            if (Build.LogToConsole)
                lock (consoleGate)
                {
                    if (type == LogType.Log) Console.Out.WriteLine(condition);
                    else if (type == LogType.Warning) Console.Error.WriteLine("Warning: " + condition);
                    else Console.Error.WriteLine(type == LogType.Exception ? printed ?? condition : "Error: " + condition);
                }
            Application.RaiseLog(condition, stackTrace, type);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
        WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Raised for every Debug message; kept across Engine.Reset (the host may listen).
        public static event LogCallback logMessageReceived;

        public static string version => Build.Version;
        public static RuntimePlatform platform => Build.Platform;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string absoluteURL => Build.AbsoluteURL;
        /// <summary>
        /// Unity chooses this folder per platform, from the company and product names; here it is
        /// Build.PersistentDataPath, by default a folder under the system temp directory. The
        /// directory is created on each read, and a failure to create it is silently ignored.
        /// </summary>
        public static string persistentDataPath { get { var path = Build.PersistentDataPath; try { Directory.CreateDirectory(path); } catch (Exception) { } return path; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        static Application() { Engine.Resetting += () => { targetFrameRate = -1; runInBackground = false; }; }

        // Only logged and recorded in Host.Records.OpenedURLs.
        public static void OpenURL(string url) { Records.OpenedURL(url); Debug.Log("Application.OpenURL: " + url); }

        // Saves PlayerPrefs and asks the host loop to stop (Engine.QuitRequested).
        public static void Quit() { PlayerPrefs.Save(); Engine.QuitRequested = true; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch (Exception) { }
        }
    }

    // Typed values in memory; when UNITY_PLAYERPREFS_FILE names a file, read from it at first use and written by Save.
    public static class PlayerPrefs
    {
        private static readonly object gate = new();
        private static Dictionary<string, object> values;

        static PlayerPrefs() { Engine.Resetting += () => { lock (gate) values = null; }; }

        private static string FilePath => Build.Env("UNITY_PLAYERPREFS_FILE");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                var path = FilePath;
                if (path != null && File.Exists(path))
                {
                    try
                    {
                        using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
                            foreach (var p in doc.RootElement.EnumerateObject())
                            {
                                var type = p.Value.GetProperty("type").GetString();
                                var v = p.Value.GetProperty("value");
                                values[p.Name] = type == "int" ? v.GetInt32() : type == "float" ? v.GetSingle() : (object)(v.GetString() ?? "");
                            }
                    }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message); }
                }
                return values;
            }
        }

        private static T Get<T>(string key, T defaultValue) { lock (gate) return key != null && Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }
        private static void Set(string key, object value) { if (key == null) throw new ArgumentNullException(nameof(key)); lock (gate) Values[key] = value; }

        public static int GetInt(string key) => Get(key, 0);
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key) => Get(key, "");
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static bool HasKey(string key) { lock (gate) return key != null && Values.ContainsKey(key); }

        public static void Save()
        {
            var path = FilePath;
            // When UNITY_PLAYERPREFS_FILE is not set, Save writes nothing and the values stay only
            // in memory until Engine.Reset. Unity's Save always writes modified preferences to the
            // platform's own storage.
            if (path == null) return;
            string text;
            lock (gate)
                text = JsonSerializer.Serialize(Values.OrderBy(p => p.Key, StringComparer.Ordinal).ToDictionary(p => p.Key,
                    p => (object)new { type = p.Value is int ? "int" : p.Value is float ? "float" : "string", value = p.Value }), new JsonSerializerOptions { WriteIndented = true });
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(path, text);
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot write " + path + ": " + e.Message); }
        }
    }

    // Unity's serializer rules: public fields and [SerializeField] non-public ones (not static, const,
    // readonly or [NonSerialized]) of primitive, enum (as a number), string, [Serializable] class or
    // struct (Unity's structs too), arrays and List<T> of those; no properties, dictionaries,
    // interfaces or polymorphism; null strings write "", null arrays [], null objects a default
    // instance; depth is limited to 10.
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (type.IsPrimitive || type.IsEnum || obj is string || type.IsArray || IsList(type)) return "{}";
            var sb = new StringBuilder();
            WriteObject(sb, obj, type, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = New(type);
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                return Populate(doc.RootElement, target, type, 0);
            }
        }

        private static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new();

        private static FieldInfo[] Fields(Type type) => fieldCache.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType) && !IsEngineBase(b); b = b.BaseType) chain.Insert(0, b);
            return chain.SelectMany(c => c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                .ToArray();
        });

        private static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        private static bool IsLeaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
        private static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        private static bool Serializable(Type t)
        {
            if (t == typeof(IntPtr) || t == typeof(UIntPtr)) return false;
            if (IsLeaf(t) || typeof(Object).IsAssignableFrom(t)) return true;
            var element = ElementType(t);
            if (element != null) return (!t.IsArray || t.GetArrayRank() == 1) && ElementType(element) == null && Serializable(element);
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

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            var first = true;
            sb.Append('{');
            foreach (var f in Fields(type))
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

        private static void NewLine(StringBuilder sb, bool pretty, int depth) { if (pretty) sb.Append('\n').Append(' ', depth * 4); }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string)) WriteString(sb, (string)value ?? "");
            else if (type == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            else if (type.IsEnum) sb.Append(Convert.ToInt64(value, inv).ToString(inv));
            else if (type == typeof(char)) sb.Append(((int)(char)value).ToString(inv));
            else if (type == typeof(float)) WriteReal(sb, (float)value, ((float)value).ToString("R", inv));
            else if (type == typeof(double)) WriteReal(sb, (double)value, ((double)value).ToString("R", inv));
            else if (type.IsPrimitive || type == typeof(decimal)) sb.Append(Convert.ToString(value, inv));
            else if (typeof(Object).IsAssignableFrom(type)) { var o = value as Object; sb.Append("{\"instanceID\":").Append(o ? o.GetInstanceID() : 0).Append('}'); }
            else if (ElementType(type) is Type element)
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
            }
            else WriteObject(sb, value ?? New(type), type, pretty, depth);
        }

        // NaN and infinities are written as strings.
        private static void WriteReal(StringBuilder sb, double value, string text) { if (double.IsNaN(value) || double.IsInfinity(value)) WriteString(sb, text); else sb.Append(text); }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
                sb.Append(c switch { '"' => "\\\"", '\\' => "\\\\", '\n' => "\\n", '\r' => "\\r", '\t' => "\\t", '\b' => "\\b", '\f' => "\\f", _ => c < 0x20 ? "\\u" + ((int)c).ToString("x4") : c.ToString() });
            sb.Append('"');
        }

        private static object Populate(JsonElement json, object target, Type type, int depth)
        {
            var fields = Fields(type);
            foreach (var p in json.EnumerateObject())
            {
                var f = fields.FirstOrDefault(x => x.Name == p.Name);
                if (f == null || (depth >= MaxDepth && !IsLeaf(f.FieldType))) continue;
                if (TryConvert(p.Value, f.FieldType, f.GetValue(target), depth + 1, out var value)) f.SetValue(target, value);
            }
            return target;
        }

        // A value of the wrong kind leaves the field as it was.
        private static bool TryConvert(JsonElement json, Type type, object current, int depth, out object value)
        {
            value = null;
            var kind = json.ValueKind;
            bool isBool = kind == JsonValueKind.True || kind == JsonValueKind.False, isNum = kind == JsonValueKind.Number, isStr = kind == JsonValueKind.String;
            try
            {
                if (type == typeof(string))
                {
                    value = isStr ? json.GetString() : isNum || isBool ? json.GetRawText() : kind == JsonValueKind.Null ? "" : null;
                    return value != null;
                }
                if (type == typeof(bool))
                {
                    if (isBool) value = json.GetBoolean();
                    else if (isNum) value = json.GetDouble() != 0;
                    else if (isStr && bool.TryParse(json.GetString(), out var b)) value = b;
                    return value != null;
                }
                if (type.IsEnum)
                {
                    if (isNum) { value = Enum.ToObject(type, json.GetInt64()); return true; }
                    if (!isStr) return false;
                    var s = json.GetString();
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) { value = Enum.ToObject(type, n); return true; }
                    return Enum.TryParse(type, s, true, out value);
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    var text = isNum ? json.GetRawText() : isStr ? json.GetString() : isBool ? (json.GetBoolean() ? "1" : "0") : null;
                    return text != null && TryNumber(text, type, out value);
                }
                if (typeof(Object).IsAssignableFrom(type)) return false;
                if (ElementType(type) is Type element)
                {
                    if (kind != JsonValueKind.Array && kind != JsonValueKind.Null) return false;
                    var items = kind == JsonValueKind.Null ? new List<object>() : json.EnumerateArray().Select(item => TryConvert(item, element, null, depth, out var v) ? v
                        : element.IsValueType ? Activator.CreateInstance(element) : IsLeaf(element) || typeof(Object).IsAssignableFrom(element) ? null : New(element)).ToList();
                    var list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                    for (var i = 0; i < items.Count; i++) if (type.IsArray) list[i] = items[i]; else list.Add(items[i]);
                    value = list;
                    return true;
                }
                if (kind == JsonValueKind.Null) { value = New(type); return true; }
                if (kind != JsonValueKind.Object) return false;
                value = Populate(json, current ?? New(type), type, depth);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidOperationException) { return false; }
        }

        private static bool TryNumber(string text, Type type, out object value)
        {
            value = null;
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                if (double.TryParse(text, NumberStyles.Float, inv, out var d)) value = type == typeof(float) ? (float)d : type == typeof(double) ? d : (object)(decimal)d;
            }
            else if (type == typeof(char)) { if (int.TryParse(text, NumberStyles.Integer, inv, out var c)) value = (char)c; }
            else if (decimal.TryParse(text, NumberStyles.Float, inv, out var m))
            {
                try { value = Convert.ChangeType(decimal.Truncate(m), type, inv); }
                catch (OverflowException) { }
            }
            else if (type == typeof(ulong) && ulong.TryParse(text, NumberStyles.Integer, inv, out var u)) value = u;
            return value != null;
        }
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    // Driven by Host.InputDevice. Down/Up hold for the one frame after the change.
    public static class Input
    {
        internal struct DeviceEvent
        {
            public int kind; // 0 press, 1 release, 2 pointer
            public KeyCode key;
            public float x, y;
        }

        private static readonly object gate = new();
        private static readonly List<DeviceEvent> pending = new();
        private static readonly HashSet<KeyCode> held = new(), down = new(), up = new();
        private static float mouseX, mouseY;

        static Input()
        {
            ServiceLoop.Touch();
            Engine.Resetting += () => { lock (gate) { pending.Clear(); held.Clear(); down.Clear(); up.Clear(); mouseX = mouseY = 0f; } };
        }

        internal static void Queue(DeviceEvent e) { lock (gate) pending.Add(e); }

        // Start of a frame: the last frame's Down/Up end, the device's changes are taken.
        internal static void Frame()
        {
            lock (gate)
            {
                down.Clear();
                up.Clear();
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
            }
        }

        public static bool GetKeyDown(KeyCode key) { lock (gate) return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { lock (gate) return up.Contains(key); }
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition { get { lock (gate) return new Vector3(mouseX, mouseY, 0f); } }
    }

    // Assets that the host registered with Host.Content.
    public static class Resources
    {
        public static Object Load(string path) => Content.FindResource(path);
        public static T Load<T>(string path) where T : Object => (T)Pick(Content.FindResource(path), typeof(T));

        internal static Object Pick(Object asset, Type type)
        {
            if (!asset) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            return asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }
    }

    public sealed class AssetBundle : Object
    {
        private readonly Object[] assets;

        internal AssetBundle(Object[] assets) { this.assets = assets; }

        // By name, with or without the extension, ignoring case.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (destroyed || name == null) return null;
            var wanted = Path.GetFileNameWithoutExtension(name);
            foreach (var a in assets)
            {
                if (!a || !(string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(a.name, wanted, StringComparison.OrdinalIgnoreCase))) continue;
                var picked = Resources.Pick(a, typeof(T));
                if (picked) return (T)picked;
            }
            return null;
        }
    }

    // GET through Http; done at the start of a frame after the answer came.
    public class WWW : CustomYieldInstruction
    {
        private byte[] data;

        public WWW(string url)
        {
            this.url = url;
            Http.Send(url, null, result =>
            {
                data = result.Data ?? new byte[0];
                error = result.NetworkError ?? (result.Status >= 400 ? result.Status + " " + result.Reason : null);
                isDone = true;
            });
        }

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public string text => isDone ? Http.Decode(data) : "";
        public override bool keepWaiting => !isDone;
        // Releases the downloaded bytes.
        public void Dispose() => data = null;
    }

    // HTTP GET on background tasks; the answer is handed to the main thread at the start of the next
    // frame. Only loopback hosts (localhost, 127.0.0.0/8, ::1) are contacted: any other fails at once
    // with "Cannot resolve destination host".
    internal static class Http
    {
        internal sealed class Result
        {
            public long Status;
            public string Reason, NetworkError;
            public byte[] Data;
        }

        private static readonly HttpClient client = new(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = true, ConnectTimeout = TimeSpan.FromSeconds(10) })
        { Timeout = Timeout.InfiniteTimeSpan };

        internal static string Decode(byte[] data) => data == null ? "" : Encoding.UTF8.GetString(data);

        internal static bool IsLoopback(Uri uri)
        {
            if (uri.IsLoopback) return true;
            var host = uri.Host.Trim('[', ']');
            return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip);
        }

        internal static void Send(string url, IDictionary<string, string> headers, Action<Result> done)
        {
            ServiceLoop.Touch();
            string fail = null;
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) fail = "Malformed URL";
            else if (!IsLoopback(uri)) fail = "Cannot resolve destination host";
            if (fail != null)
            {
                var failed = new Result { NetworkError = fail };
                ServiceLoop.Post(() => done(failed));
                return;
            }
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            if (headers != null) foreach (var h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Task.Run(async () =>
            {
                var result = new Result();
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60)))
                {
                    try
                    {
                        using (var response = await client.SendAsync(request, cts.Token).ConfigureAwait(false))
                        {
                            result.Status = (long)response.StatusCode;
                            result.Reason = response.ReasonPhrase ?? response.StatusCode.ToString();
                            result.Data = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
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
    }
}

// UnityEngine.Networking's web requests (UNET is in other files): GET only, real HTTP through
// Http (loopback only), completed at the start of a frame.
namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes;
        public virtual string text => Http.Decode(bytes);
        internal virtual void Received(UnityWebRequest request) { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        // The downloaded bundle (the bytes name a bundle registered with Host.Content), or null.
        public AssetBundle assetBundle { get; private set; }
        public override string text => throw new NotSupportedException("String access is not supported for asset bundles");

        internal override void Received(UnityWebRequest request)
        {
            if (request.isError || request.responseCode >= 400) return;
            assetBundle = Content.OpenBundle(bytes, request.url, out var error);
            if (error != null) request.error = error;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        private readonly Dictionary<string, string> headers = new(StringComparer.OrdinalIgnoreCase);
        private UnityWebRequestAsyncOperation operation;

        private UnityWebRequest(string url, DownloadHandler handler) { this.url = url; downloadHandler = handler; }

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public string error { get; internal set; }
        public long responseCode { get; private set; }
        // Unity 5/2017.1's name: a system (network) error, not an HTTP error status.
        public bool isError { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandlerBuffer());
        // version and crc are not checked: the downloaded bytes name the bundle.
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) => new UnityWebRequest(uri, new DownloadHandlerAssetBundle());

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            headers[name] = value;
        }

        // Unity 5/2017.1's name for SendWebRequest. Done at the start of a frame after the answer came.
        public UnityWebRequestAsyncOperation Send()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            operation = new UnityWebRequestAsyncOperation();
            Http.Send(url, new Dictionary<string, string>(headers), Received);
            return operation;
        }

        private void Received(Http.Result result)
        {
            responseCode = result.Status;
            isError = result.NetworkError != null;
            error = result.NetworkError ?? (result.Status >= 400 ? "HTTP/1.1 " + result.Status + " " + result.Reason : null);
            if (downloadHandler != null)
            {
                downloadHandler.bytes = result.Data ?? new byte[0];
                downloadHandler.Received(this);
            }
            isDone = true;
            operation.Complete();
        }

        // Releases the download handler and its bytes.
        public void Dispose() => downloadHandler = null;
    }
}

// Scenes are built in code by the host. LoadScene records the request; at the start of the next
// frame (as Unity loads it) the scene becomes active, Host.Scenes.Loading is raised (the host
// builds it) and then sceneLoaded.
namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string sceneName;
        internal int index;

        public string name => sceneName;
        public int buildIndex => sceneName == null ? -1 : index;
    }

    public static class SceneManager
    {
        internal static Scene active;
        private static readonly List<KeyValuePair<Scene, LoadSceneMode>> loads = new();

        // Cleared by Engine.Reset: its listeners are scripts.
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            ServiceLoop.Touch();
            Engine.Resetting += () => { active = default(Scene); loads.Clear(); sceneLoaded = null; Scenes.Clear(); };
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var scene = Make(sceneName);
            if (scene.index < 0 && Scenes.BuildScenes.Count > 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Scenes.Requested(scene.name);
            loads.Add(new KeyValuePair<Scene, LoadSceneMode>(scene, mode));
        }

        internal static Scene Make(string name)
        {
            var i = Scenes.BuildScenes.FindIndex(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase) ||
                                                      string.Equals(Path.GetFileNameWithoutExtension(s), name, StringComparison.OrdinalIgnoreCase));
            return new Scene { sceneName = i >= 0 ? Path.GetFileNameWithoutExtension(Scenes.BuildScenes[i]) : name, index = i };
        }

        // Start of a frame: the scenes requested before it load.
        internal static void Frame()
        {
            if (loads.Count == 0) return;
            var now = loads.ToArray();
            loads.Clear();
            foreach (var load in now)
            {
                if (load.Value == LoadSceneMode.Single) active = load.Key;
                try { Scenes.RaiseLoading(load.Key, load.Value); }
                catch (Exception e) { Engine.LogException(e); }
                var handlers = sceneLoaded;
                if (handlers == null) continue;
                foreach (UnityAction<Scene, LoadSceneMode> h in handlers.GetInvocationList())
                {
                    try { h(load.Key, load.Value); }
                    catch (Exception e) { Engine.LogException(e); }
                }
            }
        }
    }
}
