// The stand-in's own base of UnityEngine.UI.Dropdown and TMPro.TMP_Dropdown (Unity has none): options, value
// with onValueChanged, the caption shown by RefreshShownValue; no popup list.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class DropdownBase : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                    return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            // An m_Value at or past options.Count shows an empty caption in this stub, while
            // Unity's Dropdown clamps it to the last option and shows that option's text and
            // image.
            var data = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : new OptionData();
            SetCaptionText(data.text ?? "");
            if (m_CaptionImage != null)
                m_CaptionImage.sprite = data.image;
        }

        protected abstract void SetCaptionText(string text);
    }
}
