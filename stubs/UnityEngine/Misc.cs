// Stand-in for the Unity engine: application, screen, settings, input, physics and rendering holders
// (own code, written from the callers in src/). Rendering, physics and audio are not rebuilt: cameras render blank
// images, Physics.Raycast hits only the object that the start's input puts under the pointer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's application, screen, device, preferences, input, layer, physics and
    /// rendering classes: values come from environment variables, fixed numbers or memory, while
    /// Input and Physics.Raycast follow the presses and pointed objects the start sets up.
    /// Rendering classes only store their properties.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>From UNITY_DATA, else ./data.</summary>
        public static string persistentDataPath
        {
            get
            {
                var data = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_DATA") ?? "data");
                Directory.CreateDirectory(data);
                return data;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "Cache"); } }
        /// <summary>
        /// Always Android here, unlike Unity, which reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>The device's network: NETWORK ("wifi", "mobile" or "none"), read at each use, else wifi.</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                switch (Environment.GetEnvironmentVariable("NETWORK"))
                {
                    case "mobile": return NetworkReachability.ReachableViaCarrierDataNetwork;
                    case "none": return NetworkReachability.NotReachable;
                    default: return NetworkReachability.ReachableViaLocalAreaNetwork;
                }
            }
        }
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        /// <summary>
        /// A fixed value here, unlike Unity, which returns the version set in the player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        public static void Quit() { StandIn.Quitting = true; Console.WriteLine("[Application.Quit]"); }
        /// <summary>No browser here: the address is printed.</summary>
        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
    }

    public static class Screen
    {
        // the device's screen: SCREEN ("1920x1080"), read at each use, else 1024x768; SetResolution overrides it
        static int[] set;
        static int[] Size()
        {
            if (set != null) return set;
            var s = (Environment.GetEnvironmentVariable("SCREEN") ?? "").Split('x');
            int w, h;
            return s.Length == 2 && int.TryParse(s[0], out w) && int.TryParse(s[1], out h) && w > 0 && h > 0 ? new[] { w, h } : new[] { 1024, 768 };
        }
        public static int width { get { return Size()[0]; } }
        public static int height { get { return Size()[1]; } }
        /// <summary>
        /// A fixed 160 here, unlike Unity, which reports the device's own density.
        /// </summary>
        public static float dpi { get { return 160; } }
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; }
        /// <summary>
        /// The full argument is ignored and fullScreen is left unchanged, unlike Unity, which also
        /// switches full-screen mode.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { set = new[] { w, h }; }
    }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    /// <summary>The system clipboard (kept in memory).</summary>
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Environment.GetEnvironmentVariable("DEVICE_ID") ?? Environment.MachineName.ToLowerInvariant(); } }
        public static string deviceModel { get { return "StandIn"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    /// <summary>Kept in a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string valuesFile;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null && valuesFile == FilePath) return values;
                valuesFile = FilePath;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return values;
            }
        }
        /// <summary>
        /// The file is rewritten on every set and delete in this stub, while Unity writes
        /// preferences only on Save or when the application quits.
        /// </summary>
        public static void Save() { File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))); }
        static void Set(string k, string v) { Values[k] = v; Save(); }
        public static void SetString(string k, string v) { Set(k, v ?? ""); }
        public static void SetInt(string k, int v) { Set(k, v.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string k, float v) { Set(k, v.ToString(CultureInfo.InvariantCulture)); }
        public static string GetString(string k, string d = "") { string v; return Values.TryGetValue(k, out v) ? v : d; }
        /// <summary>
        /// A value stored by SetString that reads as a number is returned here, unlike Unity, where
        /// GetInt on a key set as a string gives the default.
        /// </summary>
        public static int GetInt(string k, int d = 0) { string v; int r; return Values.TryGetValue(k, out v) && int.TryParse(v, out r) ? r : d; }
        public static float GetFloat(string k, float d = 0) { string v; float r; return Values.TryGetValue(k, out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : d; }
        public static bool HasKey(string k) { return Values.ContainsKey(k); }
        public static void DeleteKey(string k) { Values.Remove(k); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch { public int fingerId; public Vector2 position, deltaPosition; public TouchPhase phase; public int tapCount; }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Mouse0 = 323, Mouse1 = 324 }

    /// <summary>Mouse state driven by the start's input (StandIn.Press: down one frame, moved over the next ones, then up).</summary>
    public static class Input
    {
        internal static Vector3 mouse, moveBy;
        // the presses the start asked for: the frame the button goes down and the frame it comes up
        internal static readonly List<KeyValuePair<int, int>> presses = new List<KeyValuePair<int, int>>();
        internal static int lastUp { get { return presses.Count == 0 ? -1 : presses.Max(p => p.Value); } }
        static bool Pressed(Func<int, int, bool> f) { return presses.Any(p => f(p.Key, p.Value)); }
        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetMouseButtonDown(int b) { return b == 0 && Pressed((down, up) => down == Time.frameCount); }
        public static bool GetMouseButtonUp(int b) { return b == 0 && Pressed((down, up) => up == Time.frameCount); }
        public static bool GetMouseButton(int b) { return b == 0 && Pressed((down, up) => down <= Time.frameCount && Time.frameCount < up); }
        // the pointer moves a step each frame while the button is held
        internal static void Frame()
        {
            if (Pressed((down, up) => down < Time.frameCount && Time.frameCount < up)) mouse += moveBy;
            presses.RemoveAll(p => p.Value < Time.frameCount - 1);
        }
        // the platform is a phone: a press is one finger on the screen, from the frame it goes down to the one it comes up
        public static int touchCount { get { return Pressed((down, up) => down <= Time.frameCount && Time.frameCount <= up) ? 1 : 0; } }
        public static Touch GetTouch(int i)
        {
            if (i >= touchCount) throw new ArgumentException("Index out of bounds.");
            var phase = GetMouseButtonDown(0) ? TouchPhase.Began : GetMouseButtonUp(0) ? TouchPhase.Ended : TouchPhase.Moved;
            return new Touch { position = mouse, deltaPosition = phase == TouchPhase.Moved ? (Vector2)moveBy : Vector2.zero, phase = phase, tapCount = 1 };
        }
        /// <summary>
        /// Always false here, even though touchCount can be 1, unlike Unity on a touch device.
        /// </summary>
        public static bool touchSupported { get { return false; } }
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// The keyboard is not imitated: every key query in this stub gives false, unlike Unity,
        /// which reports real key state.
        /// </summary>
        public static bool GetKeyDown(KeyCode k) { return false; }
        public static bool GetKey(KeyCode k) { return false; }
        public static bool GetKeyUp(KeyCode k) { return false; }
        /// <summary>
        /// Always 0 in this stub, for any name.
        /// </summary>
        public static float GetAxis(string name) { return 0; }
        public static Vector3 acceleration { get { return Vector3.zero; } }
    }

    public struct LayerMask
    {
        public int value;
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string name)
        {
            int i = names.IndexOf(name);
            // An unknown name is added as a new layer here, unlike Unity, which returns -1 for a
            // layer that is not defined.
            if (i < 0 && !string.IsNullOrEmpty(name)) { names.Add(name); i = names.Count - 1; }
            return i;
        }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Count ? names[layer] : ""; }
        public static int GetMask(params string[] layers) { return layers.Aggregate(0, (m, n) => m | 1 << NameToLayer(n)); }
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
    }

    #region 物理
    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        /// <summary>
        /// Uses the transform's position and scale, ignoring the collider's own center, size and
        /// radius, unlike Unity.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }
    public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
    public class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }
    public class MeshCollider : Collider { public Mesh sharedMesh; public bool convex; }
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 textureCoord { get; internal set; }
    }
    public static class Physics
    {
        /// <summary>Hits the front object under the pointer (the start's input) that has a collider and is in the mask, where the
        /// ray meets its surface (the object's own XZ plane, like a Plane mesh); edge on, or behind the ray, at the object's position.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            hit = default(RaycastHit);
            foreach (var go in StandIn.Pointed)
            {
                if (go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                var c = go.GetComponent<Collider>();
                if (c == null || !c.enabled) continue;
                Vector3 p = go.transform.position, n = go.transform.up;
                float d = Vector3.Dot(n, ray.direction);
                if (d > 0) { n = -n; d = -d; }
                if (d < -1e-6f)
                {
                    float t = Vector3.Dot(p - ray.origin, n) / d;
                    if (t > 0) p = ray.GetPoint(t);
                }
                hit = new RaycastHit { collider = c, point = p, normal = n, distance = Vector3.Distance(ray.origin, p) };
                return hit.distance <= maxDistance;
            }
            return false;
        }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray, out hit, maxDistance, -1); }
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity) { RaycastHit h; return Raycast(ray, out h, maxDistance); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            RaycastHit h;
            // Gives at most one hit here, unlike Unity, which returns every collider along the
            // ray.
            return Raycast(ray, out h, maxDistance, layerMask) ? new[] { h } : new RaycastHit[0];
        }
    }
    #endregion

    #region 渲染(不重建: 只保存属性)
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public static Camera current { get { return main; } }
        public float fieldOfView = 60, orthographicSize = 5, nearClipPlane = 0.3f, farClipPlane = 1000, depth, aspect = 4f / 3f;
        public bool orthographic;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = Color.black;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        /// <summary>Nothing is drawn: the target stays blank.</summary>
        public void Render() { }
        public Ray ScreenPointToRay(Vector3 p)
        {
            // Ignores fieldOfView and orthographic, unlike Unity: a pixel at the screen edge lies
            // half the aspect (sideways) or half a unit (up and down) off the axis at depth 1.
            var dir = transform.rotation * new Vector3((p.x / pixelWidth - 0.5f) * aspect, p.y / pixelHeight - 0.5f, 1);
            return new Ray(transform.position, dir);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return transform.TransformPoint(new Vector3((p.x / pixelWidth - 0.5f) * aspect * p.z, (p.y / pixelHeight - 0.5f) * p.z, p.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            if (l.z == 0) return new Vector3(pixelWidth / 2f, pixelHeight / 2f, 0);
            return new Vector3((l.x / l.z / aspect + 0.5f) * pixelWidth, (l.y / l.z + 0.5f) * pixelHeight, l.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 w) { var s = WorldToScreenPoint(w); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a shader in this stub, unlike Unity, which returns null for a name it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }
    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader s) { shader = s; name = s == null ? "" : s.name; }
        public Material(Material m) { shader = m.shader; name = m.name; foreach (var p in m.props) props[p.Key] = p.Value; }
        T Get<T>(string k, T d) { object v; return props.TryGetValue(k, out v) && v is T t ? t : d; }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetTexture(string n, Texture t) { props[n] = t; }
        public Texture GetTexture(string n) { return Get<Texture>(n, null); }
        public void SetTextureScale(string n, Vector2 v) { props[n + "_ST.scale"] = v; }
        public Vector2 GetTextureScale(string n) { return Get(n + "_ST.scale", Vector2.one); }
        public void SetTextureOffset(string n, Vector2 v) { props[n + "_ST.offset"] = v; }
        public Vector2 GetTextureOffset(string n) { return Get(n + "_ST.offset", Vector2.zero); }
        public void SetFloat(string n, float v) { props[n] = v; }
        public float GetFloat(string n) { return Get(n, 0f); }
        public void SetInt(string n, int v) { props[n] = (float)v; }
        public int GetInt(string n) { return (int)Get(n, 0f); }
        public void SetColor(string n, Color c) { props[n] = c; }
        public Color GetColor(string n) { return Get(n, Color.white); }
        public void SetVector(string n, Vector4 v) { props[n] = v; }
        public Vector4 GetVector(string n) { return Get(n, Vector4.zero); }
        /// <summary>
        /// True here only for properties that were set, unlike Unity, which checks the shader's
        /// properties.
        /// </summary>
        public bool HasProperty(string n) { return props.ContainsKey(n); }
        public int renderQueue { get; set; }
    }
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(v);
                return b;
            }
        }
        /// <summary>
        /// Both do nothing in this stub, unlike Unity, which recomputes normals and bounds. Bounds
        /// here are computed afresh on every read instead.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
    }
    public class MeshFilter : Component { public Mesh mesh = new Mesh(); public Mesh sharedMesh { get { return mesh; } set { mesh = value; } } }
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materialsValue = new Material[0];
        // material and materials are this renderer's own copies (a copy of an object gets its own on first use)
        [NonSerialized] bool instanced;
        Material[] Own()
        {
            if (!instanced) { materialsValue = materialsValue.Select(m => m == null ? null : new Material(m)).ToArray(); instanced = true; }
            return materialsValue;
        }
        public Material material
        {
            get { if (materialsValue.Length == 0) materialsValue = new[] { new Material(Shader.Find("Standard")) }; return Own()[0]; }
            set { if (materialsValue.Length == 0) materialsValue = new[] { value }; else materialsValue[0] = value; }
        }
        public Material sharedMaterial { get { return materialsValue.Length == 0 ? material : materialsValue[0]; } set { material = value; } }
        public Material[] materials { get { return Own(); } set { materialsValue = value; instanced = true; } }
        public Material[] sharedMaterials { get { return materialsValue; } set { materialsValue = value; } }
        public Bounds bounds
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                var b = f == null ? new Bounds(Vector3.zero, Vector3.one) : f.mesh.bounds;
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
            }
        }
        public bool receiveShadows = true;
    }
    public class MeshRenderer : Renderer { }
    public class Skybox : Behaviour { public Material material; }
    public static class RenderSettings { public static Material skybox = new Material(Shader.Find("Skybox/Procedural")); public static Color ambientLight = Color.gray; }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public class Light : Behaviour { public LightType type; public Color color = Color.white; public float intensity = 1, shadowStrength = 1; public LightShadows shadows; }
    #endregion
}
