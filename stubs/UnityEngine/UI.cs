// Stand-in for Unity's UI (the UnityEngine.UI and UnityEngine.EventSystems packages, plus
// Canvas, CanvasGroup and RectOffset from UnityEngine): components that hold their state
// (Text.text, Image.fillAmount, ...) and raise their events (Button.onClick, InputField's
// onValueChanged/onEndEdit, ...). Nothing is drawn and there is no graphic raycasting; the
// device stand-in drives the widgets through Button.Click and InputField.SubmitText (host API).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Widgets that have change events raise them only when the stored value actually changes.
    /// Selection goes through EventSystem.current, which is set by OnEnable and cleared by
    /// OnDisable or an engine reset. It tracks one selected object and calls OnDeselect on the old
    /// one before OnSelect on the new.
    /// </summary>
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;
        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        /// <summary>
        /// Get-only here, so it is always false. Unity's CanvasGroup lets this be set.
        /// </summary>
        public bool ignoreParentGroups { get; }
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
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
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public int depth;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem() => Host.Engine.Resetting += () => current = null;

        public static EventSystem current { get; set; }

        [NonSerialized] private GameObject selected;
        [NonSerialized] private bool selecting;
        public bool alreadySelecting => selecting;

        protected override void OnEnable() => current = this;
        protected override void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        // Deselects the old object and selects the new one (OnDeselect/OnSelect on their handlers).
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A call made during a selection returns silently here, whereas Unity also logs an
            // error.
            if (selecting || selected == this.selected) return;
            selecting = true;
            try
            {
                if (this.selected != null)
                    foreach (var h in this.selected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
                this.selected = selected;
                if (selected != null)
                    foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            }
            finally { selecting = false; }
        }

        // No graphic raycasting: the result list is emptied.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { }

    // Receives a graphic's vertices (none are kept: nothing is drawn).
    public class VertexHelper : IDisposable
    {
        public void Clear() { }
        public void Dispose() { }
    }

    // Base of the UI graphics: a colour (nothing is drawn, so the rebuild steps do nothing).
    public abstract class Graphic : UIBehaviour
    {
        private Color colorValue = Color.white;
        public virtual Color color { get => colorValue; set => colorValue = value; }
        public bool raycastTarget { get; set; } = true;
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        protected virtual void UpdateGeometry() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        private string textValue = "";
        public virtual string text { get => textValue; set => textValue = value ?? ""; }
        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic
    {
        private float fillAmountValue = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fillAmountValue; set => fillAmountValue = Mathf.Clamp01(value); }
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        // No enabled parent CanvasGroup (up to one that ignores its parents) forbids interaction.
        public virtual bool IsInteractable()
        {
            // This stub has no Selectable.interactable flag, so only CanvasGroups can block
            // interaction. Unity's IsInteractable also requires the selectable's own interactable
            // flag.
            for (var t = transform; t != null; t = t.parent)
            {
                var stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;

        // Host API (not Unity): clicks the button as the pointer would. Invokes onClick and returns
        // true when the button is active, enabled and interactable; otherwise does nothing.
        public bool Click()
        {
            if (!IsActive() || !IsInteractable()) return false;
            m_OnClick.Invoke();
            return true;
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        // Setting a different value raises onValueChanged.
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged => m_OnValueChanged;

        // Clamped to [minValue, maxValue] (rounded when wholeNumbers); a change raises onValueChanged.
        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set
            {
                var v = Mathf.Clamp(value, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
                if (m_WholeNumbers) v = Mathf.Round(v);
                if (m_Value == v) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Password = 7, Pin = 8 }
        public enum LineType { SingleLine }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private LineType m_LineType;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private string m_Text = "";
        [NonSerialized] private bool focused;

        public SubmitEvent onEndEdit => m_OnEndEdit;
        public OnChangeEvent onValueChanged => m_OnValueChanged;
        public bool isFocused => focused;

        // Setting a different text (cut to characterLimit, one line when single-line) updates the
        // label (m_TextComponent; asterisks for Password and Pin; m_Placeholder enabled only while
        // empty) and raises onValueChanged, as Unity 5/2017 does.
        public string text
        {
            get => m_Text;
            set
            {
                var v = (value ?? "").Replace("\0", "");
                if (m_LineType == LineType.SingleLine) v = v.Replace("\n", "").Replace("\t", "");
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
                if (v == m_Text) return;
                m_Text = v;
                UpdateLabel();
                m_OnValueChanged.Invoke(v);
            }
        }

        // Starts editing (focus), when the field is active and interactable.
        public void ActivateInputField()
        {
            // Focus is set at once here. Unity only schedules activation for the field's next
            // update and also needs a text component with a font.
            if (IsActive() && IsInteractable()) focused = true;
        }

        // Ends editing: when it was focused, raises onEndEdit with the text.
        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            if (IsInteractable()) m_OnEndEdit.Invoke(m_Text);
        }

        // Host API (not Unity): the user selects the field, types the whole text and ends editing.
        // Raises onValueChanged (when the text changes) then onEndEdit. Returns false (and does
        // nothing) when the field is inactive, disabled or not interactable.
        public bool SubmitText(string value)
        {
            if (!IsActive() || !IsInteractable()) return false;
            Select();
            focused = true;
            text = value;
            DeactivateInputField();
            return true;
        }

        // There is no caret: nothing to move.
        public void MoveTextEnd(bool shift) { }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();
        protected override void OnEnable() => UpdateLabel();
        protected override void OnDisable() => focused = false;

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            public OptionData() { }
            public OptionData(string text) => m_Text = text;
            public string text { get => m_Text; set => m_Text = value; }
        }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        public List<OptionData> options => m_Options;

        public void RefreshShownValue()
        {
            // An index outside the list shows an empty caption here. Unity clamps the index, so
            // with m_Value 5 and three options it shows the last option.
            var data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (m_CaptionText != null) m_CaptionText.text = data == null || data.text == null ? "" : data.text;
        }

        public void AddOptions(List<string> options)
        {
            foreach (var s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        // 0 = bottom, 1 = top. Stored (there is no layout to scroll); a change raises onValueChanged.
        public float verticalNormalizedPosition { set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }

        public Vector2 normalizedPosition
        {
            set
            {
                // Write-only here, and the event fires directly from the setter. Unity raises
                // onValueChanged from its late update, once the content has actually moved.
                if (m_NormalizedPosition == value) return;
                m_NormalizedPosition = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding { set => m_Padding = value; }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { FixedColumnCount = 1 }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        /// <summary>
        /// Neither property has a setter, so they stay at 0 and 2. Unity lets both be set.
        /// </summary>
        public Constraint constraint { get; }
        public int constraintCount { get; } = 2;
    }

    // Layout is not computed: rebuilding does nothing.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
