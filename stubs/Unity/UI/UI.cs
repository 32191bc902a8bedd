// Stand-in for Unity's UI packages: UnityEngine.Events (UnityEvent, UnityAction), UnityEngine.EventSystems (UIBehaviour,
// pointer and drag handlers, PointerEventData), UnityEngine.UI (Image, Text, Button, Toggle, Slider, Dropdown,
// AspectRatioFitter, GraphicRaycaster) and TMPro (TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown).
// Controls hold their values and raise their events as Unity's do; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    /// <summary>
    /// Each control stores its value in a field, and its setter raises the matching UnityEvent only
    /// when the new value (after any clamping or trimming) differs from the stored one. The
    /// WithoutNotify methods write the field directly, so no listener runs. Invoke works on a copy
    /// of the listener list, so a change to the list made during a call does not affect that call.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        public int ListenerCount { get; protected set; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> _listeners = new List<UnityAction>();
        /// <summary>
        /// A listener that is already registered is ignored here, in this event and in the generic
        /// ones below, so it runs once per Invoke; Unity accepts the duplicate and calls it once
        /// per registration.
        /// </summary>
        public void AddListener(UnityAction call) { if (!_listeners.Contains(call)) _listeners.Add(call); ListenerCount = _listeners.Count; }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); ListenerCount = _listeners.Count; }
        public void RemoveAllListeners() { _listeners.Clear(); ListenerCount = 0; }
        public void Invoke() { foreach (UnityAction call in _listeners.ToList()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (!_listeners.Contains(call)) _listeners.Add(call); ListenerCount = _listeners.Count; }
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); ListenerCount = _listeners.Count; }
        public void RemoveAllListeners() { _listeners.Clear(); ListenerCount = 0; }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in _listeners.ToList()) call(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        List<UnityAction<T0, T1>> _listeners = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) { if (!_listeners.Contains(call)) _listeners.Add(call); ListenerCount = _listeners.Count; }
        public void RemoveListener(UnityAction<T0, T1> call) { _listeners.Remove(call); ListenerCount = _listeners.Count; }
        public void RemoveAllListeners() { _listeners.Clear(); ListenerCount = 0; }
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> call in _listeners.ToList()) call(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        List<UnityAction<T0, T1, T2>> _listeners = new List<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) { if (!_listeners.Contains(call)) _listeners.Add(call); ListenerCount = _listeners.Count; }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { _listeners.Remove(call); ListenerCount = _listeners.Count; }
        public void RemoveAllListeners() { _listeners.Clear(); ListenerCount = 0; }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> call in _listeners.ToList()) call(arg0, arg1, arg2); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public int clickCount { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        /// <summary>
        /// This stub always returns false; Unity reports whether the pointer is over an object hit
        /// by the event system's raycasters.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public Sprite sprite;
        /// <summary>
        /// Setting overrideSprite here replaces sprite itself. In Unity it is a separate field that
        /// is shown in place of sprite while it is set, and sprite stays unchanged.
        /// </summary>
        public Sprite overrideSprite { get => sprite; set => sprite = value; }
        public Type type;
        public float fillAmount = 1f;
        public bool preserveAspect;
        public override Texture mainTexture => sprite?.texture;
        /// <summary>
        /// This stub does nothing here; Unity resizes the RectTransform to the sprite's pixel size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public bool IsInteractable() => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>A click: the listeners run when the button can be pressed.</summary>
        public void Press() { if (IsInteractable()) onClick.Invoke(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        public Graphic graphic;
        [SerializeField] bool m_IsOn;
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                // The group is ignored here, so turning this toggle on leaves the other toggles in
                // its ToggleGroup on; Unity turns them off.
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        [SerializeField] float m_Value;
        public float value
        {
            get => m_Value;
            set
            {
                float v = Clamp(value);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
        public float normalizedValue => maxValue == minValue ? 0f : (m_Value - minValue) / (maxValue - minValue);
        public void SetValueWithoutNotify(float input) => m_Value = Clamp(input);
        float Clamp(float v)
        {
            v = Mathf.Clamp(v, minValue, maxValue);
            return wholeNumbers ? Mathf.Round(v) : v;
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] int m_Value;
        public int value
        {
            get => m_Value;
            set
            {
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
        public void SetValueWithoutNotify(int input) => m_Value = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
        public void ClearOptions() { options.Clear(); m_Value = 0; }
        public void AddOptions(List<string> texts) => options.AddRange(texts.Select(t => new OptionData(t)));
        public void AddOptions(List<OptionData> data) => options.AddRange(data);
        /// <summary>
        /// This stub does nothing here; Unity updates the caption to show the selected option.
        /// </summary>
        public void RefreshShownValue() { }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode;
        public float aspectRatio = 1f;
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public float verticalNormalizedPosition;
        public float horizontalNormalizedPosition;
    }

    public class LayoutElement : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// This stub does nothing here; Unity recalculates the layout of layoutRoot and its
        /// children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions { Left = 257, Center = 514, Right = 260 }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public void SetText(string value) => text = value;
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        public SubmitEvent onSubmit = new SubmitEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public TMP_Text textComponent;
        public Graphic placeholder;
        public bool readOnly;
        public int characterLimit;
        [SerializeField] string m_Text = "";
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
        public bool isFocused { get; private set; }
        public void SetTextWithoutNotify(string input) => m_Text = input ?? "";
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() => isFocused = false;
        /// <summary>The user pressed Enter in the field.</summary>
        public void Submit() { onSubmit.Invoke(m_Text); onEndEdit.Invoke(m_Text); }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] int m_Value;
        public int value
        {
            get => m_Value;
            set
            {
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
        public void SetValueWithoutNotify(int input) => m_Value = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
        public void ClearOptions() { options.Clear(); m_Value = 0; }
        public void AddOptions(List<string> texts) => options.AddRange(texts.Select(t => new OptionData(t)));
        public void AddOptions(List<OptionData> data) => options.AddRange(data);
        /// <summary>
        /// This stub does nothing here; TextMeshPro updates the caption to show the selected
        /// option.
        /// </summary>
        public void RefreshShownValue() { }
    }
}

namespace UnityEngine.UIElements
{
    public class VisualElement { }
}
