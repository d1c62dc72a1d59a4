// Stand-in for TextMeshPro (namespace TMPro), written from its callers in src/, not from the
// makers' code. Text is a Graphic (its colour fades like an Image's); rich-text tags stay in
// `text`. The input field and the dropdown fire onValueChanged when their value is set, as Unity's
// do. State lives in serialized fields so Instantiate's copy clones it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";

        public string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        [field: SerializeField] public bool enableWordWrapping { get; set; } = true;

        // How many characters show, rich-text tags not counted (99999: all).
        [field: SerializeField] public int maxVisibleCharacters { get; set; } = 99999;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        // Only one field has the keyboard at a time.
        private static TMP_InputField focused;

        [SerializeField] private string m_Text = "";
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();

        public OnChangeEvent onValueChanged => m_OnValueChanged;

        public SubmitEvent onSubmit => m_OnSubmit;

        // Setting a different text fires onValueChanged.
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (value == m_Text)
                {
                    return;
                }
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused => focused == this && interactable && isActiveAndEnabled;

        // Selecting an input field gives it the keyboard.
        public void Select()
        {
            ActivateInputField();
        }

        public void ActivateInputField()
        {
            if (interactable && isActiveAndEnabled)
            {
                focused = this;
            }
        }

        // No caret is modelled: typing (the host's `type`) replaces the whole text.
        public void MoveTextEnd(bool shift)
        {
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public DropdownEvent onValueChanged => m_OnValueChanged;

        public List<OptionData> options
        {
            get => m_Options;
            set => m_Options = value;
        }

        // Setting another option's index (kept within the options) fires onValueChanged.
        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        private void Set(int input, bool notify)
        {
            int clamped = Math.Max(0, Math.Min(input, m_Options.Count - 1));
            if (clamped == m_Value)
            {
                return;
            }
            m_Value = clamped;
            if (notify)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }
}
