// Stand-in for Unity's UI (UnityEngine.UI) and its pointer events (UnityEngine.EventSystems): the components'
// data and events; layout and drawing do nothing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    /// <summary>A pointer event, made by the host for a click or a drag.</summary>
    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public float clickTime;
        public GameObject pointerPress;
        public Camera enterEventCamera;
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Any click invokes onClick here once the button is interactable and active. Unity's
            // Button reacts only to the left pointer button and also honours a parent
            // CanvasGroup's interactable flag.
            if (interactable && isActiveAndEnabled)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        bool m_IsOn;

        public ToggleGroup group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting it fires onValueChanged on a change; in a group, turning one on turns the others off.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                if (!value && group != null && !group.allowSwitchOff && group.__OnlyOn(this))
                {
                    return;
                }
                m_IsOn = value;
                if (value && group != null)
                {
                    group.__TurnOffOthers(this);
                }
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled)
            {
                isOn = !isOn;
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        Toggle[] __Members()
        {
            // Members are found on every call by scanning the toggles FindObjectsOfType returns
            // for a matching group field. Unity's ToggleGroup instead keeps a list that toggles
            // register with when their group is set.
            return Array.FindAll(Object.FindObjectsOfType<Toggle>(), t => t.group == this);
        }

        internal bool __OnlyOn(Toggle toggle)
        {
            return Array.TrueForAll(__Members(), t => t == toggle || !t.isOn);
        }

        internal void __TurnOffOthers(Toggle toggle)
        {
            foreach (Toggle t in __Members())
            {
                if (t != toggle && t.isOn)
                {
                    bool allow = allowSwitchOff;
                    allowSwitchOff = true;
                    t.isOn = false;
                    allowSwitchOff = allow;
                }
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        float m_Value;

        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v != m_Value)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        float m_Value;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v != m_Value)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        string m_Text = "";

        public Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                // Only null is turned into an empty string before storing. Unity's InputField also
                // strips null characters, removes line breaks and tabs in single-line mode,
                // applies characterLimit and runs character validation.
                string v = value ?? "";
                if (v != m_Text)
                {
                    m_Text = v;
                    if (textComponent != null)
                    {
                        textComponent.text = v;
                    }
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    /// <summary>A scroll view: its velocity moves the normalized position each frame, slowing down.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        [NonSerialized]
        public Vector2 velocity;

        [SerializeField]
        Vector2 m_NormalizedPosition;

        bool __dragging;

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                if (value != m_NormalizedPosition)
                {
                    m_NormalizedPosition = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
        }

        Vector2 __ScrollSize()
        {
            Vector2 view = viewport != null ? viewport.rect.size : ((RectTransform)transform).rect.size;
            Vector2 size = content == null ? Vector2.zero : content.rect.size - view;
            return new Vector2(Mathf.Max(size.x, 1f), Mathf.Max(size.y, 1f));
        }

        /// <summary>
        /// Unity's ScrollRect steps on unscaled delta time and moves the content itself, with
        /// elastic overshoot by default, and zeroes each axis separately below a speed of 1. Here
        /// the normalized position is clamped to 0..1 on scaled time, and both axes stop together
        /// once the squared speed drops under 1.
        /// </summary>
        void LateUpdate()
        {
            if (__dragging || velocity == Vector2.zero)
            {
                return;
            }
            Vector2 size = __ScrollSize();
            Vector2 delta = velocity * Time.deltaTime;
            normalizedPosition = new Vector2(horizontal ? Mathf.Clamp01(m_NormalizedPosition.x - delta.x / size.x) : m_NormalizedPosition.x, vertical ? Mathf.Clamp01(m_NormalizedPosition.y - delta.y / size.y) : m_NormalizedPosition.y);
            velocity *= inertia ? Mathf.Pow(decelerationRate, Time.deltaTime) : 0f;
            if (velocity.sqrMagnitude < 1f)
            {
                velocity = Vector2.zero;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            __dragging = true;
            velocity = Vector2.zero;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 size = __ScrollSize();
            normalizedPosition = new Vector2(horizontal ? Mathf.Clamp01(m_NormalizedPosition.x - eventData.delta.x / size.x) : m_NormalizedPosition.x, vertical ? Mathf.Clamp01(m_NormalizedPosition.y - eventData.delta.y / size.y) : m_NormalizedPosition.y);
            if (Time.deltaTime > 0f)
            {
                velocity = eventData.delta / Time.deltaTime;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            __dragging = false;
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }
    }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
