// Stand-in for the Unity engine (UnityEngine): time, input, screen, camera, animator, renderers,
// assets, logging, application, PlayerPrefs and the Android bridge.
// Not Unity's code. No device, window or renderer: what a player would see or feel is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>Advances with the simulated frames.</summary>
        public static float realtimeSinceStartup => time;

        internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
        internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; }
    }

    public enum KeyCode { Escape }

    /// <summary>The host sets the mouse (a finger) and key presses before each frame.</summary>
    public static class Input
    {
        static bool _held, _wasHeld;
        static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; private set; }

        public static void SetMouse(bool held, Vector3 position) { _held = held; mousePosition = position; }
        public static void PressKey(KeyCode key) => KeysDown.Add(key);

        /// <summary>
        /// The button number is ignored in this stub, so every button reports the one simulated
        /// press, unlike Unity, which tracks each mouse button separately.
        /// </summary>
        public static bool GetMouseButton(int button) => _held;
        public static bool GetMouseButtonDown(int button) => _held && !_wasHeld;
        public static bool GetMouseButtonUp(int button) => !_held && _wasHeld;
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);

        internal static void EndFrame() { _wasHeld = _held; KeysDown.Clear(); }
        internal static void Reset() { _held = _wasHeld = false; KeysDown.Clear(); }
    }

    public static class Screen
    {
        /// <summary>
        /// The host can set width and height in this stub, unlike Unity, where they are read-only
        /// and report the actual display.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelHeight => Screen.height;

        /// <summary>
        /// This stub maps the point for an unrotated orthographic camera only. Unity's version also
        /// applies the camera's rotation and a perspective projection.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            var at = transform.position;
            return new Vector3(at.x + (p.x - 0.5f) * 2 * orthographicSize * aspect,
                at.y + (p.y - 0.5f) * 2 * orthographicSize, at.z + p.z);
        }
    }

    /// <summary>Keeps its parameters; a trigger is printed, as the animation it starts would be seen.</summary>
    public class Animator : Behaviour
    {
        Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public void SetTrigger(string name) => Console.WriteLine($"[anim] {gameObject.name}: {name}");
        public void SetInteger(string name, int value) => _parameters[name] = value;
        public int GetInteger(string name) => _parameters.TryGetValue(name, out var v) ? (int)v : 0;
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out var v) && (bool)v;

        internal override Component CloneTo(GameObject owner)
        {
            var copy = (Animator)base.CloneTo(owner);
            copy._parameters = new Dictionary<string, object>(_parameters);
            return copy;
        }
    }

    public class Renderer : Component
    {
        public int sortingLayerID;
        public int sortingOrder;
        public Material material;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>An asset. Art is not drawn here: a sprite is a blank of the given size.</summary>
    public class Sprite : Object
    {
        public Bounds bounds;
        public Sprite(string name, float width = 1, float height = 1)
        {
            this.name = name;
            bounds = new Bounds(Vector3.zero, new Vector3(width, height));
        }
    }

    public class Material : Object { public Material(string name) { this.name = name; } }
    public class Texture2D : Object { public Texture2D(string name) { this.name = name; } }
    public class AudioClip : Object { public AudioClip(string name) { this.name = name; } }

    public class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Console.WriteLine($"[sound] {clip.name}");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine($"[log] {message}");
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>The host can switch it to play offline.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void OpenURL(string url) => Console.WriteLine($"[url] {url}");
    }

    public static class Handheld
    {
        public static void Vibrate() => Console.WriteLine("[vibrate]");
    }

    /// <summary>Kept in a file in the current folder, so progress survives a restart.</summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, string> _values;

        static Dictionary<string, string> Values => _values ??= File.Exists(FileName)
            ? File.ReadAllLines(FileName).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Each set rewrites the whole file at once in this stub, unlike Unity, which keeps
            // changes in memory until PlayerPrefs.Save or the application quits.
            File.WriteAllLines(FileName, Values.Select(p => p.Key + "\t" + p.Value));
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteAll()
        {
            _values = new Dictionary<string, string>();
            File.Delete(FileName);
        }
    }

    /// <summary>No Android device: calls that act are printed; a query answers false.</summary>
    public class AndroidJavaObject
    {
        readonly string _name;
        public AndroidJavaObject(string name) { _name = name; }

        public void Call(string method, params object[] args) => Console.WriteLine($"[android] {_name}.{method}");

        /// <summary>A query: not printed.</summary>
        public T Call<T>(string method, params object[] args) => default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AsyncOperation
    {
        internal readonly string sceneName;
        internal AsyncOperation(string sceneName) { this.sceneName = sceneName; }
        /// <summary>Loading takes no time here; activation waits, at 0.9, for allowSceneActivation.</summary>
        public float progress => isDone ? 1f : 0.9f;
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation(sceneName);
            EngineLoop.Loads.Add(op);
            return op;
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>No splash screen is shown here.</summary>
    public static class SplashScreen
    {
        public static bool isFinished => true;
    }
}
