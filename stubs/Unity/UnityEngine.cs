// Stand-in for the Unity engine's services and plain components (UnityEngine: Debug, Application,
// PlayerPrefs, Resources, Screen, Input, Cursor, Camera, Canvas, CanvasGroup, renderers, colliders,
// Physics, Material, Mesh, Sprite, Texture2D, TextAsset, Animator, RectTransformUtility). Headless:
// Debug writes to the console, PlayerPrefs live in a file under Application.persistentDataPath (setting
// UNITY_PERSISTENT_DATA_PATH), Resources.Load finds nothing, the only input is a key press a host makes
// (Input.StandInPressKey), and there is no physics.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void Log(object message, Object context)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.Out.WriteLine(string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        /// <summary>Pauses the editor in Unity; nothing to pause here.</summary>
        public static void Break()
        {
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    public static class Application
    {
        /// <summary>Setting: environment variable UNITY_PERSISTENT_DATA_PATH; default a folder under the system temp dir.</summary>
        public static string persistentDataPath
        {
            get { return Folder("UNITY_PERSISTENT_DATA_PATH", "persistent"); }
        }

        /// <summary>Setting: environment variable UNITY_TEMPORARY_CACHE_PATH; default a folder under the system temp dir.</summary>
        public static string temporaryCachePath
        {
            get { return Folder("UNITY_TEMPORARY_CACHE_PATH", "cache"); }
        }

        private static string Folder(string variable, string leaf)
        {
            string path = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetTempPath(), "UnityStandIn", leaf);
            }
            Directory.CreateDirectory(path);
            return path;
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return RuntimePlatform.OSXPlayer;
                }
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        /// <summary>The integrity check is offered, so the splash's check stays in force.</summary>
        public static bool genuineCheckAvailable
        {
            get { return true; }
        }

        /// <summary>The stand-in cannot confirm that the build is genuine, so it never says it is.</summary>
        public static bool genuine
        {
            get { return false; }
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL (not opened headless): " + url);
        }

        public static void Quit()
        {
            // The process keeps running here, whereas a Unity player shuts down when Quit is
            // called.
            Debug.Log("Application.Quit requested");
        }
    }

    /// <summary>
    /// Preferences kept in memory and written by Save() to "PlayerPrefs.txt" under
    /// Application.persistentDataPath; read back on first use.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = PlayerPrefsStandIn.Read();
                }
                return _values;
            }
        }

        internal static void Discard()
        {
            _values = null;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? "";
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        /// <summary>
        /// Values reach the file only through this call; Unity also writes preferences to disk when
        /// the application quits, but Application.Quit here saves nothing.
        /// </summary>
        public static void Save()
        {
            PlayerPrefsStandIn.Write(Values);
        }
    }

    /// <summary>
    /// Stand-in machinery (not a Unity API): where PlayerPrefs are stored, and a reload that forgets
    /// unsaved values and reads the file again.
    /// </summary>
    public static class PlayerPrefsStandIn
    {
        public static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        public static void Reload()
        {
            PlayerPrefs.Discard();
        }

        // One line per key: type, tab, base64 key, tab, value (base64 for strings, invariant numbers otherwise).
        internal static Dictionary<string, object> Read()
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(FilePath))
            {
                return values;
            }
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
                switch (parts[0])
                {
                    case "i":
                        values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                        break;
                    case "f":
                        values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                        break;
                    case "s":
                        values[key] = Encoding.UTF8.GetString(Convert.FromBase64String(parts[2]));
                        break;
                }
            }
            return values;
        }

        internal static void Write(Dictionary<string, object> values)
        {
            var lines = new List<string>();
            foreach (var pair in values)
            {
                string key = Convert.ToBase64String(Encoding.UTF8.GetBytes(pair.Key));
                switch (pair.Value)
                {
                    case int i:
                        lines.Add("i\t" + key + "\t" + i.ToString(CultureInfo.InvariantCulture));
                        break;
                    case float f:
                        lines.Add("f\t" + key + "\t" + f.ToString("R", CultureInfo.InvariantCulture));
                        break;
                    case string s:
                        lines.Add("s\t" + key + "\t" + Convert.ToBase64String(Encoding.UTF8.GetBytes(s)));
                        break;
                }
            }
            File.WriteAllLines(FilePath, lines);
        }
    }

    /// <summary>No assets are bundled with the headless build: every load finds nothing.</summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }
    }

    public static class Screen
    {
        private static int _width = 1920;
        private static int _height = 1080;

        public static int width
        {
            get { return _width; }
        }

        public static int height
        {
            get { return _height; }
        }

        public static bool fullScreen { get; set; }

        public static Resolution[] resolutions
        {
            get { return new[] { new Resolution { width = _width, height = _height } }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size takes effect at once here; Unity applies a resolution change only after
            // the current frame has finished.
            _width = width;
            _height = height;
            fullScreen = fullscreen;
        }
    }

    /// <summary>Headless: no mouse or touch; a key press comes only from StandInPressKey.</summary>
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static bool touchSupported
        {
            get { return false; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        private static KeyCode _standInKey;
        private static int _standInKeyFrame = -1;

        /// <summary>
        /// Stand-in machinery (not a Unity API): the key counts as pressed down during the next
        /// StandInPlayerLoop.Tick only, as one press of a real key would.
        /// </summary>
        public static void StandInPressKey(KeyCode key)
        {
            _standInKey = key;
            _standInKeyFrame = Time.frameCount + 1;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return key == _standInKey && Time.frameCount == _standInKeyFrame;
        }
    }

    public enum KeyCode
    {
        Escape = 27,
        Menu = 319
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera
    }

    /// <summary>A perspective camera: projects with its transform, fieldOfView and the screen size.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; }

        /// <summary>The first enabled camera in an active GameObject (the stand-in does not read tags).</summary>
        public static Camera main
        {
            get { return allCameras.FirstOrDefault(); }
        }

        public static Camera[] allCameras
        {
            get { return FindObjectsOfType<Camera>(); }
        }

        private float Aspect
        {
            get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
        }

        private float TanHalfFov
        {
            get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f); }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (Math.Abs(p.z) < 1e-6f)
            {
                return new Vector3(Screen.width / 2f, Screen.height / 2f, p.z);
            }
            float nx = p.x / (p.z * TanHalfFov * Aspect);
            float ny = p.y / (p.z * TanHalfFov);
            return new Vector3((nx + 1f) / 2f * Screen.width, (ny + 1f) / 2f * Screen.height, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float nx = position.x / Screen.width * 2f - 1f;
            float ny = position.y / Screen.height * 2f - 1f;
            float z = position.z;
            var p = new Vector3(nx * z * TanHalfFov * Aspect, ny * z * TanHalfFov, z);
            return transform.position + transform.rotation * p;
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
            // The ray here starts at the camera's position; Unity's ray starts on the camera's
            // near clip plane and passes through the same screen point.
            return new Ray(transform.position, far - transform.position);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        internal override bool NeedsRectTransform
        {
            get { return true; }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Animator : Behaviour
    {
    }

    public class Material : Object
    {
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Color GetColor(string propertyName)
        {
            return _colors.TryGetValue(propertyName, out var c) ? c : Color.white;
        }

        public void SetColor(string propertyName, Color value)
        {
            _colors[propertyName] = value;
        }

        public bool HasProperty(string propertyName)
        {
            // Here "_Color" always counts as present and any other name counts only after SetColor
            // has been called for it; in Unity, the answer depends on the properties that the
            // material's shader declares.
            return propertyName == "_Color" || _colors.ContainsKey(propertyName);
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            _colors = new Dictionary<string, Color>(_colors);
        }
    }

    public class Renderer : Component
    {
        private Material[] _materials;

        public bool enabled { get; set; } = true;

        public Material material
        {
            get
            {
                if (_materials == null || _materials.Length == 0)
                {
                    _materials = new[] { new Material() };
                }
                return _materials[0];
            }
            set
            {
                if (_materials == null || _materials.Length == 0)
                {
                    _materials = new[] { value };
                }
                else
                {
                    _materials[0] = value;
                }
            }
        }

        public Material[] materials
        {
            get
            {
                if (_materials == null)
                {
                    _materials = new[] { new Material() };
                }
                return _materials.ToArray();
            }
            set { _materials = value?.ToArray(); }
        }

        public void UpdateGIMaterials()
        {
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
    }

    public struct ContactFilter2D
    {
    }

    public class Collider2D : Behaviour
    {
        /// <summary>No physics world headless: nothing overlaps.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results?.Clear();
            return 0;
        }
    }

    public class BoxCollider2D : Collider2D
    {
    }

    /// <summary>No physics world headless: rays hit nothing.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static void SyncTransforms()
        {
        }
    }

    public static class Physics2D
    {
        public static void SyncTransforms()
        {
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private byte[] _encoded;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from PNG data and keeps the bytes; other data is refused.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also decodes JPG data; here, any data that does not begin with the
            // PNG signature returns false and leaves width and height unchanged.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            _encoded = data.ToArray();
            return true;
        }

        /// <summary>The PNG data loaded into the texture (no pixels are kept, so nothing else can be encoded).</summary>
        public byte[] EncodeToPNG()
        {
            // A texture that was only built by the constructor returns an empty array here; Unity
            // would encode its pixels.
            return _encoded?.ToArray() ?? new byte[0];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }

    public class TextAsset : Object
    {
        private readonly string _text;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            _text = text ?? "";
        }

        public string text
        {
            get { return _text; }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Casts the screen point from the camera onto the rectangle's plane.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Vector3 planePoint = rect.position;
            Vector3 normal = rect.rotation * Vector3.back;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            float denom = Vector3.Dot(normal, ray.direction);
            if (Math.Abs(denom) < 1e-6f)
            {
                worldPoint = Vector3.zero;
                return false;
            }
            float distance = Vector3.Dot(planePoint - ray.origin, normal) / denom;
            worldPoint = ray.GetPoint(distance);
            return true;
        }
    }
}
