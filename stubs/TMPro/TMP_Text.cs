// Stand-in for TextMeshPro (TMPro): text components and the dropdown, values kept for reading; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string _text = "";
        public string text { get => _text; set => _text = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        public List<OptionData> options => _options;

        public int value
        {
            get => _value;
            set
            {
                int old = _value;
                SetValueWithoutNotify(value);
                if (_value != old) onValueChanged.Invoke(_value);
            }
        }

        public void SetValueWithoutNotify(int input) => _value = Mathf.Clamp(input, 0, Mathf.Max(0, _options.Count - 1));
        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
        }
        public void AddOptions(List<string> options)
        {
            foreach (var o in options) _options.Add(new OptionData(o));
        }
        // The shown caption is not drawn here.
        public void RefreshShownValue() { }
    }
}
