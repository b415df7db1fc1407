// Stand-in for UnityEngine.UI.Toggle, Slider and ScrollRect (uGUI): they hold their values and raise onValueChanged when a value changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData) => InternalToggle();
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>Changing the range or wholeNumbers re-clamps the value (raising onValueChanged if it moves).</summary>
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); } }

        public virtual float value { get => wholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        float ClampValue(float input)
        {
            var clamped = Mathf.Clamp(input, minValue, maxValue);
            return wholeNumbers ? Mathf.Round(clamped) : clamped;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            var newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) onValueChanged.Invoke(newValue);
        }
    }

    /// <summary>Holds content and viewport; normalizedPosition is worked out from the content's anchoredPosition and the
    /// two rect sizes, taking the usual scroll-view setup (content anchored and pivoted at the viewport's top-left).
    /// onValueChanged is raised in LateUpdate when that position changed since the last frame.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2? previousPosition;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        Vector2 HiddenSize()
        {
            Rect contentRect = m_Content.rect, viewRect = ViewRect.rect;
            return new Vector2(contentRect.width - viewRect.width, contentRect.height - viewRect.height);
        }

        public Vector2 normalizedPosition
        {
            get
            {
                if (m_Content == null) return Vector2.zero;
                var hidden = HiddenSize();
                var position = m_Content.anchoredPosition;
                // When the content is smaller than the view, hidden is negative and the division
                // still runs here, while uGUI's ScrollRect returns 0 or 1 for that axis.
                var x = Mathf.Abs(hidden.x) < 0.001f ? 0f : (0f - position.x) / hidden.x;
                var y = Mathf.Abs(hidden.y) < 0.001f ? 1f : 1f - position.y / hidden.y;
                return new Vector2(x, y);
            }
            set
            {
                if (m_Content == null) return;
                var hidden = HiddenSize();
                m_Content.anchoredPosition = new Vector2(-value.x * hidden.x, (1f - value.y) * hidden.y);
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            var position = normalizedPosition;
            // This fires only when the normalized value differs from the last frame's, while
            // uGUI's ScrollRect also fires when the content position or either rect's bounds
            // change, even if the normalized value stays the same.
            var changed = previousPosition.HasValue && previousPosition.Value != position;
            previousPosition = position;
            if (changed) m_OnValueChanged.Invoke(position);
        }

        // Pointer events carry no motion in the stand-in, so a drag moves nothing; the content moves only when set.
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
