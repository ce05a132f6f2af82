// Stand-in for the Unity engine: time, screen, camera, input, prefs, resources, JSON, application, debug, device info.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;

        public static float time => (float)s_time;
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt * timeScale;
            s_time += deltaTime;
        }

        internal static void Reset()
        {
            s_time = 0;
            deltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 here; Unity reports the real screen size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 9.6f;

        /// <summary>
        /// The first enabled camera is taken, with no check of the MainCamera tag that Unity uses.
        /// </summary>
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.m_enabled);

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float k = 2f * orthographicSize / Screen.height;
            return new Vector3(c.x + (p.x - Screen.width * 0.5f) * k, c.y + (p.y - Screen.height * 0.5f) * k, p.z);
        }
    }

    public enum KeyCode
    {
        Escape = 27,
        Mouse0 = 323,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_pending = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        public static bool GetMouseButtonDown(int button) => button == 0 && s_down.Contains(KeyCode.Mouse0);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

        // Stand-in extras: a tap or key press seen during the next frame.
        public static void SimulateTap() => s_pending.Add(KeyCode.Mouse0);
        public static void SimulateKeyDown(KeyCode key) => s_pending.Add(key);

        internal static void BeginFrame()
        {
            s_down.UnionWith(s_pending);
            s_pending.Clear();
        }

        internal static void EndFrame() => s_down.Clear();

        internal static void Reset()
        {
            s_pending.Clear();
            s_down.Clear();
        }
    }

    public static class PlayerPrefs
    {
        internal sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
        }

        private static Store s_store;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Store Data
        {
            get
            {
                if (s_store == null)
                    s_store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), JsonUtility.s_options) : new Store();
                return s_store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        /// <summary>
        /// Each SetInt writes the file at once, whereas Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetInt(string key, int value) { Data.ints[key] = value; Save(); }
        public static bool HasKey(string key) => Data.ints.ContainsKey(key);
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, JsonUtility.s_options));
        internal static void Reset() => s_store = null;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        // Stand-in extra: Load(path) returns this asset before looking at files.
        public static void Register(string path, Object asset) => s_registered[path] = asset;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (s_registered.TryGetValue(path, out Object reg) && reg != null)
            {
                if (type.IsInstanceOfType(reg)) return reg;
                if (reg is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            }
            string key = type.Name + ":" + path;
            if (s_loaded.TryGetValue(key, out Object cached) && cached != null) return cached;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (string ext in new[] { ".json", ".txt", ".png" })
            {
                string file = Path.Combine(dir, path + ext);
                if (!File.Exists(file)) continue;
                Object asset;
                if (ext != ".png") asset = new TextAsset(File.ReadAllText(file));
                else
                {
                    var tex = new Texture2D(0, 0);
                    if (!tex.LoadImage(File.ReadAllBytes(file))) continue;
                    asset = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
                    tex.name = Path.GetFileNameWithoutExtension(file);
                }
                asset.name = Path.GetFileNameWithoutExtension(file);
                if (!type.IsInstanceOfType(asset)) continue;
                s_loaded[key] = asset;
                return asset;
            }
            return null;
        }

        internal static void Reset()
        {
            s_registered.Clear();
            s_loaded.Clear();
        }
    }

    public static class JsonUtility
    {
        internal static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            IncludeFields = true,
            IgnoreReadOnlyProperties = true,
            AllowTrailingCommas = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, s_options);
    }

    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        /// <summary>
        /// Always Android here, whatever the host.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;
        // Stand-in extra: settable by hosts and tests.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("LOOPER_DATA_PATH");
                // Unlike Unity, the folder comes from an environment variable or the user's home,
                // and it is created on each read.
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".looper");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        internal static void Reset()
        {
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            targetFrameRate = -1;
        }
    }

    public sealed class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        public static void Log(object message) { if (unityLogger.logEnabled) Console.WriteLine(message); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed at 4096 here; Unity reports the device's memory.
        /// </summary>
        public static int systemMemorySize => 4096;
    }

    public class WWW
    {
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}

namespace UnityEngine.SceneManagement
{
}
