// Stand-in of UnityEngine.UI.Selectable, Button, Toggle, ToggleGroup and Slider: the controls react to the
// pointer events the EventSystems stand-in sends (a click presses a Button or flips a Toggle, a press or drag
// moves a Slider), only while interactable and allowed by every CanvasGroup above them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
    }

    /// <summary>
    /// Unlike Unity, this stub has no navigation, so move events never pass the selection between
    /// controls.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        /// <summary>
        /// Transition, colors and sprite state are stored only: no state change tints the target
        /// graphic or swaps its sprite here, unlike Unity, which does so on hover, press, select
        /// and disable.
        /// </summary>
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

        [NonSerialized] protected bool isPointerDown, isPointerInside, hasSelection;

        /// <summary>Interactable, and no CanvasGroup above (up to one that ignores its parents) forbids interaction.</summary>
        public virtual bool IsInteractable() => m_Interactable && UIGeometry.GroupsAllow(transform, true, false);

        public virtual void Select()
        {
            var es = EventSystem.current;
            // Without an event system, or while one is already selecting, this stub still marks
            // the selectable as selected; Unity returns without doing anything in those cases.
            if (es != null && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
            else hasSelection = true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;

        protected override void OnDisable()
        {
            isPointerDown = isPointerInside = hasSelection = false;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        /// <summary>
        /// toggleTransition and graphic are never read: the checkmark is not shown or hidden with
        /// isOn here, unlike Unity, which fades it in and out.
        /// </summary>
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set => SetToggleGroup(value, true);
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>Leaves the old group, joins the new one while active, and as the on toggle turns the rest off.</summary>
        void SetToggleGroup(ToggleGroup newGroup, bool setMember)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMember) m_Group = newGroup;
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (m_IsOn) newGroup.NotifyToggleOn(this);
            }
        }

        /// <summary>
        /// In an active group that forbids switching off, the last toggle on can't be turned off. Turning one on
        /// turns the group's others off first (their callbacks run before this one's). onValueChanged runs
        /// only when the value really changed.
        /// </summary>
        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    bool refused = !m_IsOn;
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                    // A refused switch-off ends here with no onValueChanged call, while Unity
                    // still invokes it with true.
                    if (refused) return;
                }
            }
            if (sendCallback && UIGeometry.InScene(this)) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        protected override void OnEnable() => SetToggleGroup(m_Group, false);

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_Group != null) m_Group.UnregisterToggle(this);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        [NonSerialized] protected List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        List<Toggle> Toggles => m_Toggles ??= new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!Toggles.Contains(toggle)) Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => Toggles.Remove(toggle);

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (!Toggles.Contains(toggle)) throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
            foreach (var t in Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() => Toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => Toggles.Where(t => t.isOn).ToArray();
        public Toggle GetFirstActiveToggle() => Toggles.FirstOrDefault(t => t.isOn);

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in Toggles.ToArray())
            {
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
            m_AllowSwitchOff = old;
        }

        /// <summary>Without switch-off one toggle must be on (the first), and never more than one.</summary>
        public void EnsureValidState()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && Toggles.Count != 0)
            {
                Toggles[0].isOn = true;
                NotifyToggleOn(Toggles[0]);
            }
            var on = ActiveToggles().ToList();
            if (on.Count > 1)
            {
                var first = GetFirstActiveToggle();
                foreach (var t in on)
                    if (t != first) t.isOn = false;
            }
        }

        protected override void OnEnable() => EnsureValidState();
        protected override void Start() => EnsureValidState();
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); UpdateVisuals(); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        /// <summary>Clamped to min..max and rounded for whole numbers; onValueChanged only when it changed.</summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            if (sendCallback && UIGeometry.InScene(this)) m_OnValueChanged.Invoke(v);
        }

        int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
        bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        /// <summary>Fill and handle follow the value: the fill's far anchor (or a filled image's amount) and the handle's anchors.</summary>
        void UpdateVisuals()
        {
            float n = normalizedValue;
            if (m_FillRect != null)
            {
                var img = m_FillRect.GetComponent<Image>();
                if (img != null && img.type == Image.Type.Filled) img.fillAmount = n;
                else
                {
                    Vector2 amin = m_FillRect.anchorMin, amax = m_FillRect.anchorMax;
                    if (Reversed) { if (Axis == 0) amin.x = 1f - n; else amin.y = 1f - n; if (Axis == 0) amax.x = 1f; else amax.y = 1f; }
                    else { if (Axis == 0) amax.x = n; else amax.y = n; if (Axis == 0) amin.x = 0f; else amin.y = 0f; }
                    m_FillRect.anchorMin = amin;
                    m_FillRect.anchorMax = amax;
                }
            }
            if (m_HandleRect != null)
            {
                float a = Reversed ? 1f - n : n;
                Vector2 amin = m_HandleRect.anchorMin, amax = m_HandleRect.anchorMax;
                if (Axis == 0) { amin.x = a; amax.x = a; } else { amin.y = a; amax.y = a; }
                m_HandleRect.anchorMin = amin;
                m_HandleRect.anchorMax = amax;
            }
        }

        /// <summary>The value under the pointer, measured along the handle's (or fill's) container rect.</summary>
        void UpdateDrag(PointerEventData eventData)
        {
            var area = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : null) as RectTransform ?? transform as RectTransform;
            if (area == null) return;
            var r = area.rect;
            float length = Axis == 0 ? r.width : r.height;
            if (length <= 0f) return;
            var local = UIGeometry.ScreenToLocal(area, eventData.position, eventData.pressEventCamera ?? UIGeometry.EventCamera(area));
            // The value jumps to the pointer's position even when the press lands on the handle;
            // Unity keeps the offset between the pointer and the handle's centre, so grabbing the
            // handle does not move it.
            float t = Mathf.Clamp01(((Axis == 0 ? local.x - r.x : local.y - r.y)) / length);
            normalizedValue = Reversed ? 1f - t : t;
        }

        bool MayDrag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (MayDrag(eventData)) UpdateDrag(eventData);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;

        protected override void OnEnable()
        {
            Set(m_Value, false);
            UpdateVisuals();
        }
    }
}
