// Stand-in for the Unity engine: Transform hierarchy and RectTransform (own code, written from the callers in src/).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// Nothing in this stub ever sets this, whereas Unity sets it to true whenever the
        /// transform changes.
        /// </summary>
        public bool hasChanged { get; set; }

        internal virtual void CopyFrom(Transform t)
        {
            localPositionValue = t.localPositionValue;
            localRotation = t.localRotation;
            localScale = t.localScale;
        }

        public virtual Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        /// <summary>
        /// Unity's setter is rotation = FromToRotation(Vector3.up, value), which drops any twist
        /// about the up axis; this stub turns the current rotation by the shortest arc instead, so
        /// the twist stays and results differ.
        /// </summary>
        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            // the shortest turn that takes the current up onto the new one
            set { rotation = Quaternion.AngleAxis(Vector3.Angle(up, value), Vector3.Cross(up, value).sqrMagnitude > 1e-12f ? Vector3.Cross(up, value) : right) * rotation; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (q - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }
        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public void Translate(Vector3 v) { Translate(v, Space.Self); }
        public void Translate(Vector3 v, Space s) { position += s == Space.Self ? TransformDirection(v) : v; }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
        public void Rotate(Vector3 euler, Space s)
        {
            var q = Quaternion.Euler(euler);
            if (s == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space s)
        {
            var q = Quaternion.AngleAxis(angle, s == Space.Self ? TransformDirection(axis) : axis);
            rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 point) { var d = point - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d); }

        #region 层级
        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentValue) if (t == p) return true; return false; }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            SetParentNoActivate(p, worldPositionStays);
            bool now = gameObject.activeInHierarchy;
            if (!was && now) Engine.Activate(gameObject);
            else if (was && !now) Engine.Deactivate(gameObject);
        }
        internal void SetParentNoActivate(Transform p, bool worldStays)
        {
            if (p == parentValue && p != null) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            if (parentValue != null) parentValue.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            parentValue = p;
            if (p != null) p.children.Add(this);
            else
            {
                Engine.roots.Add(gameObject);
                gameObject.scene = SceneManagement.SceneManager.GetActiveScene();
            }
            if (worldStays)
            {
                position = pos; rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }
        List<Transform> Siblings { get { return parentValue != null ? parentValue.children : Engine.roots.Select(g => g.transform).ToList(); } }
        public int GetSiblingIndex() { return Siblings.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parentValue == null)
            {
                Engine.roots.Remove(gameObject);
                Engine.roots.Insert(System.Math.Max(0, System.Math.Min(index, Engine.roots.Count)), gameObject);
                return;
            }
            var list = parentValue.children;
            list.Remove(this);
            list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        /// <summary>A child by name, or by a path "a/b" below this one (inactive ones too).</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.children.FirstOrDefault(c => c.name == part && !c.gameObject.destroyed);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }
        #endregion
    }

    public enum Space { World, Self }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        Vector2 size = new Vector2(100, 100);
        public Vector2 sizeDelta
        {
            get { return size; }
            set
            {
                if (value == size) return;
                size = value;
                if (gameObject != null && gameObject.activeInHierarchy)
                    foreach (var b in gameObject.GetComponents<EventSystems.UIBehaviour>()) b.DimensionsChanged();
            }
        }

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            var r = t as RectTransform;
            if (r == null) return;
            anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; size = r.size;
        }
        /// <summary>The anchored position is the local position relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition
        {
            get { var a = AnchorPoint(); return new Vector2(localPositionValue.x - a.x, localPositionValue.y - a.y); }
            set { var a = AnchorPoint(); localPositionValue = new Vector3(value.x + a.x, value.y + a.y, localPositionValue.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPositionValue.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); localPositionValue.z = value.z; }
        }
        Vector2 ParentSize()
        {
            var p = parentValue as RectTransform;
            return p != null ? p.rect.size : new Vector2(Screen.width, Screen.height);
        }
        /// <summary>Where the anchors' reference point (blended by pivot) sits in the parent's local space.</summary>
        Vector2 AnchorPoint()
        {
            var p = parentValue as RectTransform;
            if (p == null) return Vector2.zero;
            var pr = p.rect;
            float ax = Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), ay = Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y);
            return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
        }
        public Rect rect
        {
            get
            {
                var ps = ParentSize();
                float w = ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize();
            int i = (int)axis;
            var s = sizeDelta;
            s[i] = size - ps[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = s;
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>A screen point on the rectangle's plane; with no camera (an overlay canvas) screen and world coincide.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // The camera argument is ignored and the result is always true, whereas Unity casts a
            // ray through the given camera and returns false when that ray misses the rectangle's
            // plane.
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
        /// <summary>A screen point in the rectangle's own coordinates (an overlay canvas: world = screen).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Like the world-point version, this ignores cam and never returns false, unlike
            // Unity, which projects through the camera when one is given.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }
}
