// Stand-in for the Unity engine: object model, lifecycle, coroutines, invokes and the frame loop
// (own code, written from the callers in src/). StandIn.Step is the one entry Unity lacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Only three of Unity's HideFlags members are declared here, with Unity's values. Setting
    /// hideFlags changes nothing in the engine code below, so hiding an object or keeping it from
    /// being saved has no effect.
    /// </summary>
    public enum HideFlags { None = 0, HideAndDontSave = 61, DontSave = 52 }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    /// <summary>
    /// The constructor drops the type, so AddComponent here does not add the required component.
    /// Unity adds it along with the script.
    /// </summary>
    public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    public class AddComponentMenu : Attribute { public AddComponentMenu(string m) { } }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float a, float b) { } }
    public class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int l) { } }
    public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int a, int b) { } }
    public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float h) { } }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        public virtual string name { get; set; }
        public HideFlags hideFlags;
        public int GetInstanceID() { return id; }
        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object ob ? this == ob : o == null && destroyed; }
        public override int GetHashCode() { return id; }

        public static void Destroy(Object o) { Engine.Destroy(o, 0); }
        public static void Destroy(Object o, float t) { Engine.Destroy(o, t); }
        public static void DestroyImmediate(Object o) { Engine.DestroyNow(o); }
        public static void DestroyImmediate(Object o, bool allowAssets) { Engine.DestroyNow(o); }
        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.scene = Scene.DontDestroy;
        }
        public static Object Instantiate(Object original) { return Engine.Clone(original, null, false); }
        public static Object Instantiate(Object original, Transform parent) { return Engine.Clone(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) { return Engine.Clone(original, parent, worldPositionStays); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var o = Engine.Clone(original, null, false, true);
            var t = (o as GameObject)?.transform ?? (o as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            Engine.Activate(o);
            return o;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var o = Engine.Clone(original, parent, false, true);
            var t = (o as GameObject)?.transform ?? (o as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            Engine.Activate(o);
            return o;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool stays) where T : Object { return (T)Instantiate((Object)original, parent, stays); }
        public static T Instantiate<T>(T original, Vector3 p, Quaternion r) where T : Object { return (T)Instantiate((Object)original, p, r); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type t) { return FindObjectsOfType(t).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type t)
        {
            var found = new List<Object>();
            foreach (var go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (t.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (var c in go.components)
                    if (t.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    /// <summary>Which scene a root object belongs to.</summary>
    public struct Scene
    {
        internal int handle;
        internal static Scene DontDestroy = new Scene { handle = -1 };
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        internal static readonly Dictionary<int, bool> loaded = new Dictionary<int, bool>();
        public string name { get { string n; return names.TryGetValue(handle, out n) ? n : ""; } }
        public bool isLoaded { get { bool l; return loaded.TryGetValue(handle, out l) && l; } }
        public bool IsValid() { return names.ContainsKey(handle); }
        public int buildIndex { get { return handle; } }
        public GameObject[] GetRootGameObjects() { var h = handle; return Engine.roots.Where(g => g.scene.handle == h && !g.destroyed).ToArray(); }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool template;
        internal Scene scene;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] types) : this(name, true)
        {
            foreach (var t in types) AddComponent(t);
        }
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            var t = new Transform();
            t.Attach(this);
            components.Add(t);
            if (inScene) { scene = SceneManagement.SceneManager.GetActiveScene(); Engine.roots.Add(this); }
            else template = true;
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue) return false;
                var p = transform.parent;
                return p == null ? !template : p.gameObject.activeInHierarchy;
            }
        }
        public bool isStatic { get; set; }
        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }
        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t == typeof(RectTransform) && !(transform is RectTransform)) Engine.ReplaceTransform(this, new RectTransform());
                return transform;
            }
            var c = (Component)Activator.CreateInstance(t);
            c.Attach(this);
            components.Add(c);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type t) { return components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed); }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type t) { return components.Where(c => t.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInChildren(Type t) { return (Component)GetComponentsInChildren(t, false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive)
        {
            var list = new List<Component>();
            Collect(this, t, includeInactive, list);
            return list.ToArray();
        }
        static void Collect(GameObject go, Type t, bool inactive, List<Component> list)
        {
            if (go.destroyed || (!inactive && !go.activeInHierarchy)) return;
            list.AddRange(go.components.Where(c => t.IsInstanceOfType(c) && !c.destroyed));
            foreach (var ch in go.transform.children.ToArray()) Collect(ch.gameObject, t, inactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (var p = transform; p != null; p = p.parent)
            {
                var c = p.gameObject.GetComponent<T>();
                if (c != null && p.gameObject.activeInHierarchy) return c;
            }
            return default(T);
        }
        /// <summary>
        /// includeInactive is ignored here, so components of inactive parents are always included.
        /// Unity leaves them out unless includeInactive is true.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var p = transform; p != null; p = p.parent) list.AddRange(p.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, SendMessageOptions o) { SendMessage(method, null, o); }
        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour && Engine.CallByName(c, method, value)) any = true;
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }
        /// <summary>
        /// The options argument is passed on but never checked, so no error is logged when nothing
        /// receives the message. Unity's default RequireReceiver logs one.
        /// </summary>
        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in GetComponentsInChildren<MonoBehaviour>(true)) Engine.CallByName(c, method, value);
        }

        /// <summary>Finds an active object by name, or by a path "a/b" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var r in Engine.roots.ToArray())
                    if (r.name == parts[0] && r.activeInHierarchy)
                    {
                        var t = r.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return Engine.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.LiveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // Capsule and Cylinder get a BoxCollider in this stub, while Unity gives both a
            // CapsuleCollider.
            go.AddComponent(type == PrimitiveType.Sphere ? typeof(SphereCollider) : type == PrimitiveType.Plane || type == PrimitiveType.Quad ? typeof(MeshCollider) : typeof(BoxCollider));
            return go;
        }
    }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        GameObject owner;
        internal void Attach(GameObject go) { owner = go; }
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner == null ? null : owner.transform; } }
        public override string name { get { return owner == null ? null : owner.name; } set { if (owner != null) owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public bool CompareTag(string t) { return owner.tag == t; }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type t) { return owner.GetComponent(t); }
        public Component GetComponent(string t) { return owner.GetComponent(t); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool inactive) { return owner.GetComponentInChildren<T>(inactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool inactive) { return owner.GetComponentsInChildren<T>(inactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool inactive = false) { return owner.GetComponentsInParent<T>(inactive); }
        public void SendMessage(string m) { owner.SendMessage(m); }
        public void SendMessage(string m, object v) { owner.SendMessage(m, v); }
        public void SendMessage(string m, object v, SendMessageOptions o) { owner.SendMessage(m, v, o); }
        public void BroadcastMessage(string m, object v = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) { owner.BroadcastMessage(m, v, o); }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken, enableCalled, started;
        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue) return;
                enabledValue = value;
                if (gameObject == null || !gameObject.activeInHierarchy || !awoken) return;
                if (value) Engine.CallEnable(this); else Engine.CallDisable(this);
            }
        }
        public bool isActiveAndEnabled { get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal object waitingOn;
        internal float resumeAt;
        internal int waitingFrame;
        internal bool done;
        internal string methodName;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// No physics step runs in this frame loop, so Ready falls through to its last case and resumes
    /// the coroutine one frame later. Unity resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitUntil(Func<bool> p) { this.p = p; }
        public override bool keepWaiting { get { return !p(); } }
    }
    public class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitWhile(Func<bool> p) { this.p = p; }
        public override bool keepWaiting { get { return p(); } }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until; public WaitForSecondsRealtime(float s) { until = Time.realtimeSinceStartup + s; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> doneWhen = () => true;
        internal Action onDone;
        public bool allowSceneActivation = true;
        public int priority;
        public bool isDone { get { return doneWhen(); } }
        /// <summary>
        /// progress here jumps from 0 straight to 1 once doneWhen turns true. Unity reports values
        /// in between, and a scene load held back by allowSceneActivation = false stops at 0.9.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout = true;
        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartRoutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return Engine.StartRoutine(this, e, methodName);
        }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
        public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.routines) if (c.owner == this && c.stack.Contains(routine)) c.done = true; }
        public void StopCoroutine(string methodName) { foreach (var c in Engine.routines) if (c.owner == this && c.methodName == methodName) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.routines) if (c.owner == this) c.done = true; }

        public void Invoke(string methodName, float time) { Engine.invokes.Add(new Engine.Invocation { target = this, method = methodName, at = Time.time + time, repeat = -1 }); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.invokes.Add(new Engine.Invocation { target = this, method = methodName, at = Time.time + time, repeat = repeatRate }); }
        public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.target == this); }
        public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName); }
        public bool IsInvoking() { return Engine.invokes.Any(i => i.target == this); }
        public bool IsInvoking(string methodName) { return Engine.invokes.Any(i => i.target == this && i.method == methodName); }
    }

    public static class Time
    {
        internal static readonly DateTime startedAt = DateTime.UtcNow;
        /// <summary>
        /// Frame adds the unscaled FrameTime to time, so Time.time here ignores timeScale and
        /// equals unscaledTime and realtimeSinceStartup; only deltaTime follows timeScale. Unity's
        /// Time.time is scaled.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get { return StandIn.FrameTime * timeScale; } }
        public static float unscaledDeltaTime { get { return StandIn.FrameTime; } }
        public static float unscaledTime { get { return time; } }
        /// <summary>
        /// This value is stored but not used: Frame never calls FixedUpdate, which Unity calls once
        /// every fixedDeltaTime of game time.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad { get { return time - Engine.levelLoadedAt; } }
        /// <summary>Frame time, not the wall clock, so runs repeat exactly.</summary>
        public static float realtimeSinceStartup { get { return time; } }
    }

    /// <summary>The one entry the engine stand-in adds: it steps the frame loop for the start and the tests.</summary>
    public static class StandIn
    {
        /// <summary>Seconds of one frame.</summary>
        public const float FrameTime = 1f / 30f;
        /// <summary>Runs frames; returns how many ran.</summary>
        public static int Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Frame();
            return frames;
        }
        /// <summary>Runs frames until nothing is pending (requests, tweens, one-shot invokes, scene loads) or the bound is reached.</summary>
        public static int Settle(int maxFrames = 3000)
        {
            // a few quiet frames too, for work that yields a frame at a time
            int n = 0, quiet = 0;
            while (n < maxFrames && quiet < 10) { Engine.Frame(); n++; quiet = Busy ? 0 : quiet + 1; }
            return n;
        }
        /// <summary>True while requests, tweens, one-shot invokes or scene loads are pending.</summary>
        public static bool Busy { get { return Engine.Busy(); } }
        /// <summary>Plug-in stand-ins (tweens) add their own pending work here.</summary>
        public static readonly List<Func<bool>> PendingWork = new List<Func<bool>>();
        /// <summary>The 3D objects under the pointer, the front one first (what Physics.Raycast hits), set by the start's input.</summary>
        public static readonly List<GameObject> Pointed = new List<GameObject>();
        /// <summary>The start's press: the pointer goes onto the front object under it, the mouse button goes down at the next
        /// frame, the pointer moves by delta over the frames after it (a drag; zero for a click, held down held frames), then the button comes up;
        /// taps presses one after another. Returns the frames from now until the last button comes up.</summary>
        public static int Press(Vector2 delta, int taps = 1, int held = 1)
        {
            const int moves = 5;
            var camera = Camera.main;
            if (Pointed.Count > 0 && Pointed[0] != null && camera != null)
            {
                var s = camera.WorldToScreenPoint(Pointed[0].transform.position);
                if (s.z > 0) Input.mouse = new Vector3(s.x, s.y, 0);
            }
            int down = Time.frameCount + 1;
            for (int i = 0; i < taps; i++)
            {
                int up = down + (delta == Vector2.zero ? Math.Max(1, held) : moves + 1);
                Input.presses.Add(new KeyValuePair<int, int>(down, up));
                down = up + 1;
            }
            Input.moveBy = delta / moves;
            return down - 1 - Time.frameCount;
        }
        /// <summary>The UI object the start's input presses, while it does (EventSystem.IsPointerOverGameObject, RaycastAll).</summary>
        public static GameObject PointerUI;
        /// <summary>Gets every exception that a handler, a frame method or a coroutine throws (Debug.LogException), logger on or off.</summary>
        public static Action<Exception> Failed;
        /// <summary>Set once Application.Quit was called: the start ends its loop.</summary>
        public static bool Quitting;
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Behaviour> starting = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Action> nextFrame = new List<Action>();
        internal static float levelLoadedAt;

        internal class Invocation { public MonoBehaviour target; public string method; public float at; public float repeat; }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            var stack = new Stack<Transform>();
            foreach (var r in roots.ToArray()) if (!r.destroyed) stack.Push(r.transform);
            var list = new List<GameObject>();
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                list.Add(t.gameObject);
                for (int i = t.children.Count - 1; i >= 0; i--) if (!t.children[i].gameObject.destroyed) stack.Push(t.children[i]);
            }
            // roots in order, depth first
            return list;
        }

        internal static bool Busy()
        {
            NetRequest[] open;
            lock (NetRequest.live) open = NetRequest.live.ToArray();
            // a request is done one frame after it was made (IsDone waits for it then)
            // timed waits and repeating invokes (timers, heartbeats) are not pending work: 'wait' runs them
            if (open.Any(r => !r.IsDone) || invokes.Any(i => i.repeat < 0) || nextFrame.Count > 0 || Time.frameCount <= Input.lastUp) return true;
            if (routines.Any(c => !c.done && (c.waitingOn is AsyncOperation || c.waitingOn is CustomYieldInstruction))) return true;
            return StandIn.PendingWork.Any(f => f());
        }

        #region 生命周期
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static MethodInfo FindMethod(Type t, string name, int args = -1)
        {
            for (var x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType)
                foreach (var m in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && (args < 0 || m.GetParameters().Length == args)) return m;
            return null;
        }
        static MethodInfo Message(Component c, string name)
        {
            Dictionary<string, MethodInfo> d;
            if (!methodCache.TryGetValue(c.GetType(), out d)) methodCache[c.GetType()] = d = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            if (!d.TryGetValue(name, out m)) d[name] = m = c is MonoBehaviour || c is IMessageReceiver ? FindMethod(c.GetType(), name, 0) : null;
            return m;
        }
        internal static void Call(Component c, string name)
        {
            var m = Message(c, name);
            if (m == null) return;
            object r;
            try { r = m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
            if (r is IEnumerator e2 && c is MonoBehaviour mb) StartRoutine(mb, e2, null);
        }
        internal static bool CallByName(Component c, string name, object value)
        {
            var m = FindMethod(c.GetType(), name, value == null ? 0 : 1) ?? FindMethod(c.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            try
            {
                var r = m.Invoke(c, ps.Length == 0 ? null : new[] { value });
                if (r is IEnumerator e && c is MonoBehaviour mb) StartRoutine(mb, e, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static void Wake(Component c)
        {
            var b = c as Behaviour;
            if (b == null) { if (c is IMessageReceiver) Call(c, "Awake"); return; }
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) CallEnable(b);
        }
        internal static void CallEnable(Behaviour b)
        {
            if (b.enableCalled) return;
            b.enableCalled = true;
            Call(b, "OnEnable");
            if (!b.started && !starting.Contains(b)) starting.Add(b);
        }
        internal static void CallDisable(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Call(b, "OnDisable");
        }
        /// <summary>Awake and OnEnable for every component of an object that has just become active.</summary>
        internal static void Activate(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) if (!c.destroyed && go.activeInHierarchy) Wake(c);
            foreach (var ch in go.transform.children.ToArray())
                if (ch.gameObject.activeSelfValue) Activate(ch.gameObject);
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b) { CallDisable(b); if (b is MonoBehaviour mb) StopRoutines(mb); }
            foreach (var ch in go.transform.children.ToArray())
                if (ch.gameObject.activeSelfValue) Deactivate(ch.gameObject);
        }
        static void StopRoutines(MonoBehaviour mb) { foreach (var c in routines) if (c.owner == mb) c.done = true; }
        internal static void ReplaceTransform(GameObject go, Transform t)
        {
            var old = go.transform;
            t.Attach(go);
            t.CopyFrom(old);
            go.components[0] = t;
            t.parentValue = old.parentValue;
            t.children.AddRange(old.children);
            if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = t;
            foreach (var ch in t.children) ch.parentValue = t;
            old.destroyed = true;
        }
        #endregion

        #region 销毁
        internal static void Destroy(Object o, float t)
        {
            if (ReferenceEquals(o, null)) return;
            doomed.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }
        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                Kill(go);
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (o is Component c)
            {
                // A Transform is left alone with no message. Unity logs an error saying a
                // Transform component can't be destroyed.
                if (c is Transform) return;
                if (c is Behaviour b && c.gameObject.activeInHierarchy) CallDisable(b);
                if (!(c is Behaviour bb) || bb.awoken) Call(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                if (c is MonoBehaviour mb) { StopRoutines(mb); invokes.RemoveAll(i => i.target == mb); }
            }
            else o.destroyed = true;
        }
        // every OnDestroy of the hierarchy runs while all of it is still there; then it is gone
        static void Kill(GameObject go)
        {
            var tree = new List<GameObject>();
            Collect(go, tree);
            foreach (var g in tree)
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.awoken) Call(c, "OnDestroy");
            foreach (var g in tree)
            {
                foreach (var c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb) { StopRoutines(mb); invokes.RemoveAll(i => i.target == mb); }
                    c.destroyed = true;
                }
                g.destroyed = true;
            }
        }
        static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (var ch in go.transform.children.ToArray()) Collect(ch.gameObject, tree);
        }
        #endregion

        #region 复制
        /// <summary>A deep copy of an object or of the object that holds a component; references into the original point into the copy.</summary>
        internal static Object Clone(Object original, Transform parent, bool worldStays, bool deferActivation = false)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                // MemberwiseClone also copies the readonly id, so this copy shares GetInstanceID
                // and GetHashCode with the original, and its reference fields point to the same
                // instances. Unity gives a clone its own instance ID and its own copy of the
                // serialized data.
                var copy = (Object)CopyPlain(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var go = CopyTree(src, map);
            go.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
            go.scene = SceneManagement.SceneManager.GetActiveScene();
            roots.Add(go);
            if (parent != null) go.transform.SetParentNoActivate(parent, worldStays);
            if (!deferActivation) Activate(go);
            return original is GameObject ? (Object)go : (Object)map[original];
        }
        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false) { template = false, tag = src.tag, layer = src.layer, activeSelfValue = src.activeSelfValue };
            map[src] = go;
            if (src.transform is RectTransform) ReplaceTransform(go, new RectTransform());
            go.transform.CopyFrom(src.transform);
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(go);
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var ch in src.transform.children)
            {
                var cc = CopyTree(ch.gameObject, map);
                cc.transform.parentValue = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }
        static object CopyPlain(object o)
        {
            var m = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return m.Invoke(o, null);
        }
        internal static IEnumerable<FieldInfo> Serialized(Type t)
        {
            for (var x = t; x != null && x != typeof(Component) && x != typeof(Object); x = x.BaseType)
                foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.Name.Contains("k__BackingField") && x.Assembly != typeof(Object).Assembly) continue;
                    bool own = x.Assembly == typeof(Object).Assembly;
                    if (!own && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!own && (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(IDictionary).IsAssignableFrom(f.FieldType))) continue; // 字典不序列化，副本留自己的
                    yield return f;
                }
        }
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            foreach (var f in Serialized(from.GetType()))
            {
                if (f.DeclaringType == typeof(Behaviour) && f.Name != "enabledValue") continue;
                f.SetValue(to, Remap(f.GetValue(from), map));
            }
        }
        internal static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            object m;
            if (map.TryGetValue(v, out m)) return m;
            if (v is Object) return v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) copy.Add(Remap(x, map));
                return copy;
            }
            if (v is Events.UnityEventBase ev) return ev.CloneWith(map);
            // Any other class value, such as an instance of a [Serializable] class, is returned as
            // is, so the copy keeps pointing to the original's instance. Unity deep-copies
            // serializable class fields, so each clone owns its own.
            return v;
        }
        #endregion

        #region 协程
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e, string name)
        {
            if (e == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, e) { methodName = name };
            routines.Add(c);
            Advance(c);
            return c;
        }
        /// <summary>Runs a coroutine up to its next wait.</summary>
        static void Advance(Coroutine c)
        {
            c.waitingOn = null;
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; break; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; break; }
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.waitingOn = y ?? Null;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds - 0.0001f;
                c.waitingFrame = Time.frameCount;
                break;
            }
        }
        static readonly object Null = new object();
        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var w = c.waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (c.waitingFrame == Time.frameCount && !(w is WaitForSeconds)) return false;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt;
            if (w is Coroutine other) return other.done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            return true;
        }
        static void RunRoutines(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done || c.owner.destroyed || c.owner.gameObject == null) { c.done = true; continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
            routines.RemoveAll(c => c.done);
        }
        #endregion

        #region 帧
        internal static void Frame()
        {
            Time.frameCount++;
            Time.time += StandIn.FrameTime;
            Input.Frame();
            foreach (var a in nextFrame.ToArray()) { nextFrame.Remove(a); a(); }
            // Start before the first Update
            while (starting.Count > 0)
            {
                var b = starting[0];
                starting.RemoveAt(0);
                if (b.destroyed || b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in Updating()) if (b.isActiveAndEnabled && b.started) Call(b, "Update");
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time + 0.0001f < i.at) continue;
                if (i.target.destroyed) { invokes.Remove(i); continue; }
                if (i.repeat < 0) invokes.Remove(i); else i.at += Math.Max(i.repeat, StandIn.FrameTime);
                if (i.target.isActiveAndEnabled || i.repeat < 0) CallByName(i.target, i.method, null);
            }
            RunRoutines(false);
            foreach (var b in Updating()) if (b.isActiveAndEnabled && b.started) Call(b, "LateUpdate");
            RunRoutines(true);
            foreach (var d in doomed.ToArray())
                if (d.Value <= Time.time + 0.0001f) { doomed.Remove(d); DestroyNow(d.Key); }
            roots.RemoveAll(g => g.destroyed);
        }
        static List<Behaviour> Updating()
        {
            var list = new List<Behaviour>();
            foreach (var go in LiveObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.components) if (c is MonoBehaviour b && !b.destroyed) list.Add(b);
            return list;
        }
        #endregion
    }

    /// <summary>Built-in components that answer engine messages (Awake, OnEnable) like scripts do.</summary>
    internal interface IMessageReceiver { }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        public static ILogger logger = new Logger();
        public static ILogger unityLogger { get { return logger; } }
        static void Write(string kind, object m) { if (logger.logEnabled) Console.Error.WriteLine(kind + (m == null ? "Null" : m.ToString())); }
        public static void Log(object m) { Write("", m); }
        public static void Log(object m, Object context) { Write("", m); }
        public static void LogWarning(object m) { Write("Warning: ", m); }
        public static void LogWarning(object m, Object context) { Write("Warning: ", m); }
        public static void LogError(object m) { Write("Error: ", m); }
        public static void LogError(object m, Object context) { Write("Error: ", m); }
        public static void LogException(Exception e) { if (StandIn.Failed != null) StandIn.Failed(e); Write("Exception: ", e); }
        public static void LogFormat(string f, params object[] a) { Write("", string.Format(f, a)); }
        public static void LogErrorFormat(string f, params object[] a) { Write("Error: ", string.Format(f, a)); }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawRay(Vector3 a, Vector3 b) { }
        /// <summary>
        /// Assert does nothing here. In the editor and in development builds, Unity logs an
        /// assertion failure when the condition is false.
        /// </summary>
        public static void Assert(bool c) { }
    }
    public interface ILogger { bool logEnabled { get; set; } }
    public class Logger : ILogger { public bool logEnabled { get; set; } = true; }
}
