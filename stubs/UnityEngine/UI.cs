// Stand-in for Unity's UI (UnityEngine.UI) and event system (UnityEngine.EventSystems): components hold
// their values, setters raise their change events, a button's click invokes onClick, event triggers run on
// the pointer events that StandIn.Loop sends. There is no layout or rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { SetSelectedGameObject(selected); }

        /// <summary>
        /// Unity sends OnDeselect before it changes the selection, and only to active, enabled
        /// components. This stub changes currentSelectedGameObject first, so a handler already sees
        /// the new object, and it calls disabled handlers too.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            GameObject old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (old != null)
                foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>()) h.OnDeselect(new BaseEventData(this));
        }

        /// <summary>Whether the last click this frame landed on a UI object.</summary>
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        /// <summary>
        /// The pointer id is ignored, and the result is true only on a frame the left button goes
        /// down with a RectTransform object selected. Unity answers whether the pointer is over an
        /// event-system object at any time, hovering included.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) { return Input.GetMouseButtonDown(0) && currentSelectedGameObject != null && currentSelectedGameObject.transform is RectTransform; }

        /// <summary>
        /// The event position is ignored: the list gets at most the selected object, and only when
        /// IsPointerOverGameObject holds. Unity raycasts every raycaster at eventData.position and
        /// sorts the hits.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (IsPointerOverGameObject()) raycastResults.Add(new RaycastResult { gameObject = currentSelectedGameObject });
        }
    }

    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4 }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public float fillAmount = 1f;
        public bool preserveAspect;
        public Type type;

        public override void SetNativeSize()
        {
            // Uses the sprite's pixel size for any image type and leaves the anchors alone. Unity
            // acts only on Simple and Filled images, divides by the pixels-per-unit ratio and
            // first sets anchorMax to anchorMin.
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public interface ILayoutElement
    {
        float minHeight { get; }
        float preferredHeight { get; }
        float preferredWidth { get; }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        private string _text = string.Empty;
        public virtual string text { get { return _text; } set { _text = value ?? string.Empty; } }
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
        public float minHeight { get { return 0; } }
        /// <summary>An estimate: one line of the font size for each line of text.</summary>
        public float preferredHeight { get { return (_text.Split('\n').Length) * fontSize * 1.2f; } }
        public float preferredWidth { get { return _text.Split('\n').Max(l => l.Length) * fontSize * 0.5f; } }
    }

    public class Mask : UIBehaviour { }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Outline : Shadow { }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor = 1f;
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
    }

    public class Selectable : UIBehaviour, IDeselectHandler
    {
        public bool interactable = true;
        public Image image;
        public SpriteState spriteState;

        public virtual bool IsInteractable() { return interactable && isActiveAndEnabled; }

        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        private bool _isOn;

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                if (value && group != null) group.NotifyOn(this);
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsInteractable()) return;
            if (isOn && group != null && !group.allowSwitchOff) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        internal void NotifyOn(Toggle on)
        {
            foreach (Toggle t in FindObjectsOfType<Toggle>())
                if (t.group == this && t != on) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue;
        public float maxValue = 1f;
        private float _value;

        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (_value == v) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        private int _value;

        public int value
        {
            get { return _value; }
            // Any int is stored. Unity clamps the value to its option range and ignores the set
            // while there are no options.
            set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); }
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public Text textComponent;
        private string _text = string.Empty;

        public string text
        {
            get { return _text; }
            set
            {
                string v = value ?? string.Empty;
                if (_text == v) return;
                _text = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }

        public bool isFocused { get; private set; }

        /// <summary>Activates the field: it takes the focus and redraws its label from its text.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            isFocused = IsInteractable();
            if (isFocused && textComponent != null) textComponent.text = _text;
        }

        public override void OnDeselect(BaseEventData eventData) { isFocused = false; }
    }

    /// <summary>Holds its values; after each frame a velocity moves the content on the axes it scrolls and slows at Unity's
    /// default deceleration rate (with no inertia it stops). There are no bounds: elastic and clamped movement are not applied.</summary>
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public Vector2 velocity;
        /// <summary>
        /// This is a plain field in the stub: setting it moves no content, and reading it does not
        /// follow the content. In Unity it is a property tied to the content's position.
        /// </summary>
        public float verticalNormalizedPosition;

        private void LateUpdate()
        {
            if (content == null || velocity == Vector2.zero) return;
            if (!inertia) { velocity = Vector2.zero; return; }
            float dt = Time.unscaledDeltaTime;
            // The velocity only decays here and never reaches zero. Unity zeroes each axis once
            // its speed falls below one unit per second.
            velocity *= Mathf.Pow(0.135f, dt);
            content.anchoredPosition += new Vector2(horizontal ? velocity.x : 0, vertical ? velocity.y : 0) * dt;
        }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public float minHeight { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Constraint constraint;
        public int constraintCount = 2;
    }
}
