// Stand-in of TextMeshPro's TMP_InputField: the text (kept to the content type's characters and the character
// limit), its label and placeholder, and the change / end-edit / submit / select events. The host types into it
// through TouchInput.Type, one character at a time, as a keyboard would.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = "";
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected ContentType m_ContentType = ContentType.Standard;
        [SerializeField] protected LineType m_LineType = LineType.SingleLine;
        [SerializeField] protected InputType m_InputType = InputType.Standard;
        [SerializeField] protected CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] protected bool m_ReadOnly;
        [SerializeField] protected char m_AsteriskChar = '*';
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [NonSerialized] bool focused;

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public InputType inputType { get => m_InputType; set => m_InputType = value; }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set => m_CharacterValidation = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; UpdateLabel(); } }
        public bool isFocused => focused;
        public bool multiLine => m_LineType != LineType.SingleLine;
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }

        /// <summary>Setting a content type sets the matching character validation, as the inspector does.</summary>
        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                // This switch sets the input type only for Password and Pin, so a field switched
                // away from Password stays masked. TextMeshPro sets the input type for every
                // content type, for example Standard for the number, name and email types.
                switch (value)
                {
                    case ContentType.Standard: case ContentType.Autocorrected: m_CharacterValidation = CharacterValidation.None; break;
                    case ContentType.Password: m_CharacterValidation = CharacterValidation.None; m_InputType = InputType.Password; break;
                    case ContentType.IntegerNumber: m_CharacterValidation = CharacterValidation.Integer; break;
                    case ContentType.DecimalNumber: m_CharacterValidation = CharacterValidation.Decimal; break;
                    case ContentType.Alphanumeric: m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                    case ContentType.Name: m_CharacterValidation = CharacterValidation.Name; break;
                    case ContentType.EmailAddress: m_CharacterValidation = CharacterValidation.EmailAddress; break;
                    case ContentType.Pin: m_CharacterValidation = CharacterValidation.Digit; m_InputType = InputType.Password; break;
                }
                if (value != ContentType.Custom && value != ContentType.Standard && value != ContentType.Autocorrected) m_LineType = LineType.SingleLine;
                SetText(m_Text, true);
            }
        }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>Keeps the characters the validation accepts, up to the limit; onValueChanged only on a change.</summary>
        protected void SetText(string value, bool sendCallback)
        {
            var filtered = Filter(value ?? "");
            if (filtered == m_Text) { UpdateLabel(); return; }
            m_Text = filtered;
            UpdateLabel();
            if (sendCallback && UIGeometry.InScene(this)) m_OnValueChanged.Invoke(m_Text);
        }

        string Filter(string value)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var c in value)
            {
                if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit) break;
                if (m_LineType == LineType.SingleLine && (c == '\n' || c == '\r')) continue;
                if (Validate(sb.ToString(), sb.Length, c) != '\0') sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>The character as it may be added at pos, or '\0' when the validation refuses it.</summary>
        protected char Validate(string current, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                // char.IsDigit also passes digits of other scripts. TextMeshPro's Digit validation
                // takes only '0' to '9'.
                case CharacterValidation.Digit: return char.IsDigit(ch) ? ch : '\0';
                case CharacterValidation.Integer:
                    if (ch >= '0' && ch <= '9') return ch;
                    return ch == '-' && pos == 0 && !current.Contains('-') ? ch : '\0';
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !current.Contains('-')) return ch;
                    return (ch == '.' || ch == ',') && !current.Contains('.') && !current.Contains(',') ? ch : '\0';
                case CharacterValidation.Alphanumeric:
                    return ch >= 'A' && ch <= 'Z' || ch >= 'a' && ch <= 'z' || ch >= '0' && ch <= '9' ? ch : '\0';
                case CharacterValidation.Name:
                    // Letters pass unchanged here. TextMeshPro's Name validation also capitalizes
                    // a letter that starts a word and lowercases the others.
                    return char.IsLetter(ch) || ch == ' ' && pos > 0 && current[pos - 1] != ' ' || ch == '\'' && !current.Contains('\'') ? ch : '\0';
                case CharacterValidation.EmailAddress:
                    if (ch >= 'A' && ch <= 'Z' || ch >= 'a' && ch <= 'z' || ch >= '0' && ch <= '9') return ch;
                    if (ch == '@') return current.IndexOf('@') == -1 ? ch : '\0';
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0) return ch;
                    return ch == '.' && pos > 0 && current[pos - 1] != '.' ? ch : '\0';
                default: return ch;
            }
        }

        /// <summary>The label shows the text (masked for passwords); the placeholder shows while it is empty.</summary>
        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            if (m_ReadOnly || !IsActive() || !IsInteractable() || focused) return;
            focused = true;
            m_OnSelect.Invoke(m_Text);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!focused) return;
            focused = false;
            m_OnEndEdit.Invoke(m_Text);
            m_OnDeselect.Invoke(m_Text);
        }

        /// <summary>A keyboard's work: focus, each character added as typed (validated, limited, change event), end edit.</summary>
        internal bool Type(string input, bool replace)
        {
            if (m_ReadOnly || !IsActive() || !IsInteractable()) return false;
            ActivateInputField();
            if (replace) SetText("", true);
            foreach (var ch in input ?? "")
            {
                if (ch == '\n' && m_LineType != LineType.MultiLineNewline)
                {
                    m_OnSubmit.Invoke(m_Text);
                    continue;
                }
                SetText(m_Text + ch, true);
            }
            DeactivateInputField();
            return true;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnEnable() => UpdateLabel();

        protected override void OnDisable()
        {
            focused = false;
            base.OnDisable();
        }
    }
}
