// Stand-in for the Unity engine: UnityEvent with runtime listeners and persistent calls (the listeners a view wires),
// and the EventSystems pointer plumbing (own code, written from the callers in src/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 a);
    public delegate void UnityAction<T0, T1>(T0 a, T1 b);
    public delegate void UnityAction<T0, T1, T2>(T0 a, T1 b, T2 c);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d);

    /// <summary>A listener stored in a view: a component's method with no argument, a literal, an object, or the event's own arguments.</summary>
    public class PersistentCall
    {
        public Object target;
        public string method;
        public object argument;
        public bool dynamic;
        internal void Invoke(object[] args)
        {
            if (target == null) return;
            var given = dynamic ? args : argument == null ? new object[0] : new[] { argument };
            // Here the method is looked up by name and argument count on every call, falling back
            // to any public method of that name; Unity binds a persistent call once, by its stored
            // argument types.
            var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == given.Length)
                ?? target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(x => x.Name == method);
            if (m == null) { Debug.LogError("Persistent call " + method + " not found on " + target); return; }
            var ps = m.GetParameters();
            var call = new object[ps.Length];
            for (int i = 0; i < ps.Length && i < given.Length; i++)
            {
                var v = given[i];
                if (v is GameObject go && typeof(Component).IsAssignableFrom(ps[i].ParameterType)) v = go.GetComponent(ps[i].ParameterType);
                call[i] = v == null || ps[i].ParameterType.IsInstanceOfType(v) ? v : Convert.ChangeType(v, ps[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            }
            // An exception from the method is logged and the remaining listeners still run; in
            // Unity it leaves Invoke and the later listeners are skipped.
            try { m.Invoke(target, call); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public abstract class UnityEventBase
    {
        internal List<PersistentCall> persistent = new List<PersistentCall>();
        protected readonly List<Delegate> listeners = new List<Delegate>();
        public void AddPersistentCall(PersistentCall c) { persistent.Add(c); }
        public int GetPersistentEventCount() { return persistent.Count; }
        public string GetPersistentMethodName(int i) { return persistent[i].method; }
        public Object GetPersistentTarget(int i) { return persistent[i].target; }
        public void RemoveAllListeners() { listeners.Clear(); }
        protected void Fire(params object[] args)
        {
            foreach (var p in persistent.ToArray()) p.Invoke(args);
            // DynamicInvoke wraps a runtime listener's exception in TargetInvocationException, so
            // callers see that type here rather than the listener's own exception, which is what
            // Unity passes on.
            foreach (var l in listeners.ToArray()) l.DynamicInvoke(args);
        }
        /// <summary>A copy whose persistent targets point into a copied hierarchy.</summary>
        internal UnityEventBase CloneWith(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var p in persistent)
            {
                object t, a;
                copy.persistent.Add(new PersistentCall
                {
                    target = map.TryGetValue(p.target, out t) ? (Object)t : p.target,
                    method = p.method,
                    argument = p.argument != null && map.TryGetValue(p.argument, out a) ? a : p.argument,
                    dynamic = p.dynamic
                });
            }
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction a) { listeners.Add(a); }
        public void RemoveListener(UnityAction a) { listeners.Remove(a); }
        public void Invoke() { Fire(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> a) { listeners.Add(a); }
        public void RemoveListener(UnityAction<T0> a) { listeners.Remove(a); }
        public void Invoke(T0 a) { Fire(a); }
    }
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> a) { listeners.Add(a); }
        public void RemoveListener(UnityAction<T0, T1> a) { listeners.Remove(a); }
        public void Invoke(T0 a, T1 b) { Fire(a, b); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void Start() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        internal void DimensionsChanged() { OnRectTransformDimensionsChange(); }
    }
    public class EventSystem : UIBehaviour
    {
        static EventSystem currentValue;
        /// <summary>
        /// With none set, this stub searches the scene for an EventSystem; in Unity, current is the
        /// one last enabled and stays null until one is.
        /// </summary>
        public static EventSystem current { get { return currentValue != null ? currentValue : FindObjectOfType<EventSystem>(); } set { currentValue = value; } }
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// Only stores the object; Unity also sends OnDeselect to the old selection and OnSelect to
        /// the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject go) { currentSelectedGameObject = go; }
        /// <summary>True while the start's input presses a UI object.</summary>
        public bool IsPointerOverGameObject() { return StandIn.PointerUI != null; }
        public void RaycastAll(PointerEventData e, List<RaycastResult> results)
        {
            // Gives at most one result, with distance zero, instead of Unity's sorted hits from
            // all raycasters.
            if (StandIn.PointerUI != null) results.Add(new RaycastResult { gameObject = StandIn.PointerUI, screenPosition = e.position });
        }
        /// <summary>
        /// The pointer id is ignored here, where Unity asks about that particular pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) { return IsPointerOverGameObject(); }
    }
    public class BaseEventData
    {
        /// <summary>
        /// The event system is not kept, so selectedObject is a plain property here rather than the
        /// event system's selection as in Unity.
        /// </summary>
        public BaseEventData(EventSystem es) { }
        public bool used { get; private set; }
        public void Use() { used = true; }
        public GameObject selectedObject { get; set; }
    }
    public struct RaycastResult { public GameObject gameObject; public float distance; public Vector3 worldPosition; public Vector2 screenPosition; }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem es) : base(es) { }
        public Vector2 position, delta, pressPosition, scrollDelta;
        public int pointerId, clickCount;
        public float clickTime;
        public InputButton button;
        public bool dragging, eligibleForClick, useDragThreshold = true;
        public GameObject pointerEnter, pointerPress, pointerDrag, rawPointerPress, lastPress;
        /// <summary>
        /// Always null in this stub; Unity gives the camera of the press raycast's module.
        /// </summary>
        public Camera pressEventCamera { get { return null; } }
        public RaycastResult pointerCurrentRaycast, pointerPressRaycast;
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData e); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData e); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData e); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData e); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData e); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData e); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData e); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData e); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData e); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData e); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData e); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData e); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData e); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData e); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IBeginDragHandler> beginDragHandler = (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler = (h, e) => h.OnDrag((PointerEventData)e);
        public static EventFunction<IEndDragHandler> endDragHandler = (h, e) => h.OnEndDrag((PointerEventData)e);
        public static EventFunction<IDropHandler> dropHandler = (h, e) => h.OnDrop((PointerEventData)e);
        public static EventFunction<IScrollHandler> scrollHandler = (h, e) => h.OnScroll((PointerEventData)e);

        /// <summary>Calls the handler on every enabled component of the object that has it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData data, EventFunction<T> f) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in target.GetComponents<T>())
            {
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                try { f(c, data); } catch (Exception e) { Debug.LogException(e); }
                any = true;
            }
            return any;
        }
        /// <summary>Runs the handler on the nearest object, from the target up, that has one.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData data, EventFunction<T> f) where T : IEventSystemHandler
        {
            var h = GetEventHandler<T>(root);
            if (h != null) Execute(h, data, f);
            return h;
        }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (t.gameObject.GetComponents<T>().Any(c => !(c is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }
    }
}
