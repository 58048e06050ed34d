// Stand-in for the Unity engine: uGUI widgets as live state with their events (own code, written from the callers in src/).
// Nothing is drawn: a widget keeps what the code and the start's input set, and raises its events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public bool overrideSorting;
        public float planeDistance = 100;
    }
    public class CanvasGroup : Behaviour { public float alpha = 1; public bool interactable = true, blocksRaycasts = true; }
    public class Font : Object { public Font() { } public Font(string name) { this.name = name; } }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        /// <summary>
        /// Both dirty calls do nothing in this stub, where Unity marks the graphic for a layout or
        /// mesh rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetNativeSize() { }
        /// <summary>
        /// Sets the alpha at once and ignores duration and ignoreTimeScale; Unity instead tweens
        /// the CanvasRenderer's alpha over time and leaves color untouched.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { color.a = alpha; }
        /// <summary>
        /// Replaces color at once and ignores useAlpha and duration, where Unity tweens the
        /// CanvasRenderer's color.
        /// </summary>
        public void CrossFadeColor(Color c, float duration, bool ignoreTimeScale, bool useAlpha) { color = c; }
    }
    public class MaskableGraphic : Graphic { public bool maskable = true; }

    public class Text : MaskableGraphic
    {
        internal string textValue = "";
        public virtual string text { get { return textValue; } set { textValue = value ?? ""; } }
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public float lineSpacing = 1;
        public bool supportRichText = true, resizeTextForBestFit;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        /// <summary>Width of the text on one line: full-width glyphs one em, others about half.</summary>
        public float preferredWidth { get { return text.Split('\n').Select(LineWidth).DefaultIfEmpty(0).Max(); } }
        float LineWidth(string line) { return line.Sum(c => c > 0x2E80 ? fontSize : fontSize * 0.55f); }
        /// <summary>Height of the text wrapped to the widget's width.</summary>
        public float preferredHeight
        {
            get
            {
                float w = rectTransform != null ? rectTransform.rect.width : 0;
                // A line wider than the rect takes ceil(width / w) rows; at fontSize 14 and
                // lineSpacing 1, two rows give 2 × 14 × 1.15 = 32.2.
                int lines = text.Split('\n').Sum(l => w <= 0 || horizontalOverflow == HorizontalWrapMode.Overflow ? 1 : Mathf.Max(1, Mathf.CeilToInt(LineWidth(l) / w)));
                return lines * fontSize * 1.15f * lineSpacing;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite;
        /// <summary>
        /// Here overrideSprite simply aliases sprite, unlike Unity, where setting it leaves sprite
        /// unchanged and the getter falls back to sprite only while no override is set.
        /// </summary>
        public Sprite overrideSprite { get { return sprite; } set { sprite = value; } }
        public Type type;
        public FillMethod fillMethod;
        public float fillAmount = 1;
        public bool preserveAspect, fillCenter = true;
        public Texture mainTexture { get { return sprite == null ? null : sprite.texture; } }
        public override void SetNativeSize()
        {
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        public override void SetNativeSize()
        {
            if (texture != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public class Mask : UIBehaviour { public bool showMaskGraphic = true; }
    public class RectMask2D : UIBehaviour { }
    public class Shadow : UIBehaviour { public Color effectColor = new Color(0, 0, 0, 0.5f); public Vector2 effectDistance = new Vector2(1, -1); }
    public class Outline : Shadow { }

    public class Selectable : UIBehaviour
    {
        internal bool interactableValue = true;
        public bool interactable { get { return interactableValue; } set { interactableValue = value; } }
        public Graphic targetGraphic;
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual bool IsInteractable() { return interactable && GetComponentsInParent<CanvasGroup>().All(g => g.interactable); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData e)
        {
            // The event's button is ignored, where Unity's Button clicks only on the left button.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        internal bool isOnValue;
        [SerializeField] internal ToggleGroup groupValue;
        public ToggleGroup group
        {
            get { return groupValue; }
            set
            {
                if (groupValue != null) groupValue.UnregisterToggle(this);
                groupValue = value;
                if (value != null) { value.RegisterToggle(this); if (isOnValue) value.NotifyToggleOn(this); }
            }
        }
        public bool isOn { get { return isOnValue; } set { Set(value, true); } }
        protected override void OnEnable() { if (groupValue != null) groupValue.RegisterToggle(this); }
        protected override void OnDisable() { if (groupValue != null) groupValue.UnregisterToggle(this); }
        internal void Set(bool value, bool notify)
        {
            if (value == isOnValue) return;
            isOnValue = value;
            if (value && groupValue != null) groupValue.NotifyToggleOn(this);
            // Switches the check graphic on and off, where Unity fades its alpha with
            // CrossFadeAlpha and keeps it enabled.
            if (graphic != null) graphic.enabled = value;
            if (notify) onValueChanged.Invoke(value);
        }
        public virtual void OnPointerClick(PointerEventData e)
        {
            // Any button toggles here, while Unity's Toggle reacts only to the left button.
            if (!IsActive() || !IsInteractable()) return;
            // 组里最后一个打开的开关不能自己关掉
            if (isOnValue && groupValue != null && !groupValue.allowSwitchOff) { onValueChanged.Invoke(true); return; }
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        readonly List<Toggle> toggles = new List<Toggle>();
        internal void RegisterToggle(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        internal void UnregisterToggle(Toggle t) { toggles.Remove(t); }
        protected override void Awake()
        {
            foreach (var t in FindObjectsOfType<Toggle>()) if (t.groupValue == this) RegisterToggle(t);
        }
        public void NotifyToggleOn(Toggle on)
        {
            // A toggle that never registered with this group is accepted, where Unity throws
            // ArgumentException for it.
            foreach (var t in toggles.ToArray()) if (t != on) t.Set(false, true);
        }
        public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn); }
        public void SetAllTogglesOff() { foreach (var t in toggles.ToArray()) t.Set(false, true); }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public Text textComponent;
        public Graphic placeholder;
        public ContentType contentType;
        public InputType inputType;
        public LineType lineType;
        public int characterLimit;
        public bool readOnly;
        internal string textValue = "";
        public bool isFocused { get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; } }
        public string text
        {
            get { return textValue; }
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == textValue) return;
                textValue = v;
                if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', v.Length) : v;
                onValueChanged.Invoke(v);
            }
        }
        public void ActivateInputField() { Select(); }
        public void DeactivateInputField() { onEndEdit.Invoke(textValue); }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1;
        public bool wholeNumbers;
        public Direction direction;
        public RectTransform fillRect, handleRect;
        internal float valueField;
        public float value
        {
            get { return valueField; }
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == valueField) return;
                valueField = v;
                onValueChanged.Invoke(v);
            }
        }
        public float normalizedValue { get { return maxValue == minValue ? 0 : (value - minValue) / (maxValue - minValue); } set { this.value = Mathf.Lerp(minValue, maxValue, value); } }
    }

    public class Scrollbar : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        public Direction direction;
        public float size = 0.2f;
        public int numberOfSteps;
        internal float valueField;
        public float value
        {
            get { return valueField; }
            set
            {
                var v = Mathf.Clamp01(value);
                if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
                if (v == valueField) return;
                valueField = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>Dragging moves the value by the drag's share of the bar's length.</summary>
        public void OnDrag(PointerEventData e)
        {
            // Moves for any button even when the bar is inactive or not interactable; Unity's
            // scrollbar drags only with the left button on an active, interactable bar.
            var r = ((RectTransform)transform).rect;
            bool vertical = direction == Direction.BottomToTop || direction == Direction.TopToBottom;
            float len = (vertical ? r.height : r.width) * (1 - size);
            float d = vertical ? e.delta.y : e.delta.x;
            if (direction == Direction.RightToLeft || direction == Direction.TopToBottom) d = -d;
            if (len > 0) value += d / len;
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text; public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public Text captionText;
        public Image captionImage;
        public List<OptionData> options = new List<OptionData>();
        internal int valueField;
        public int value
        {
            get { return valueField; }
            set
            {
                var v = Mathf.Clamp(value, 0, Mathf.Max(0, options.Count - 1));
                if (v == valueField) return;
                valueField = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>
        /// Unlike Unity, neither AddOptions nor ClearOptions calls RefreshShownValue, so the
        /// caption keeps its old text until value changes or RefreshShownValue is called.
        /// </summary>
        public void AddOptions(List<string> o) { options.AddRange(o.Select(s => new OptionData(s))); }
        public void AddOptions(List<OptionData> o) { options.AddRange(o); }
        public void ClearOptions() { options.Clear(); valueField = 0; }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options.Count > valueField ? options[valueField].text : "";
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f, decelerationRate = 0.135f, scrollSensitivity = 1;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        public Vector2 velocity { get; set; }
        public void StopMovement() { velocity = Vector2.zero; }
        RectTransform View { get { return viewport != null ? viewport : (RectTransform)transform; } }
        /// <summary>Content bounds in the view's space, and the view's own rectangle.</summary>
        void Bounds(out Rect view, out Rect c)
        {
            view = View.rect;
            var r = content.rect;
            var min = View.InverseTransformPoint(content.TransformPoint(new Vector3(r.xMin, r.yMin)));
            c = new Rect(min.x, min.y, r.width, r.height);
        }
        float Normalized(int axis)
        {
            if (content == null) return 0;
            Rect view, c; Bounds(out view, out c);
            float hidden = axis == 0 ? c.width - view.width : c.height - view.height;
            if (hidden <= 0) return 0;
            return axis == 0 ? (view.xMin - c.xMin) / hidden : (view.yMin - c.yMin) / hidden;
        }
        void SetNormalized(float v, int axis)
        {
            if (content == null) return;
            Rect view, c; Bounds(out view, out c);
            float hidden = axis == 0 ? c.width - view.width : c.height - view.height;
            float now = axis == 0 ? view.xMin - c.xMin : view.yMin - c.yMin;
            float shift = now - v * hidden;
            var p = content.localPosition;
            if (axis == 0) p.x += shift; else p.y += shift;
            content.localPosition = p;
            onValueChanged.Invoke(normalizedPosition);
        }
        public float horizontalNormalizedPosition { get { return Normalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return Normalized(1); } set { SetNormalized(value, 1); } }
        public Vector2 normalizedPosition { get { return new Vector2(Normalized(0), Normalized(1)); } set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); } }
        public virtual void OnBeginDrag(PointerEventData e) { velocity = Vector2.zero; }
        public virtual void OnEndDrag(PointerEventData e) { }
        public virtual void OnDrag(PointerEventData e) { Move(e.delta); }
        /// <summary>
        /// The wheel's y is added as given, where Unity flips its sign before moving the content.
        /// </summary>
        public virtual void OnScroll(PointerEventData e) { Move(e.scrollDelta * scrollSensitivity); }
        void Move(Vector2 d)
        {
            if (content == null) return;
            var p = content.anchoredPosition;
            if (horizontal) p.x += d.x;
            if (vertical) p.y += d.y;
            content.anchoredPosition = p;
            // Elastic clamps at once just like Clamped, while Unity lets elastic content overshoot
            // its bounds and spring back; velocity and inertia never move the content here.
            if (movementType == MovementType.Clamped || movementType == MovementType.Elastic)
            {
                if (horizontal) horizontalNormalizedPosition = Mathf.Clamp01(horizontalNormalizedPosition);
                if (vertical) verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition);
            }
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth, childControlHeight;
    }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100), spacing;
        public Corner startCorner;
        public Axis startAxis;
        public Constraint constraint;
        public int constraintCount = 2;
    }
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
    }
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight, scaleFactor = 1;
    }
    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>Finds the UI object the start's input presses, when it is on this canvas.</summary>
        public void Raycast(PointerEventData e, List<RaycastResult> results)
        {
            // The hit comes from StandIn.PointerUI rather than from testing each graphic's rect
            // against e.position as Unity's raycaster does, so results gains at most one entry.
            var go = StandIn.PointerUI;
            if (go != null && go.transform.IsChildOf(transform)) results.Add(new RaycastResult { gameObject = go, screenPosition = e.position });
        }
    }
}
