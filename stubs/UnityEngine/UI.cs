// Stand-in for Unity's UI Image and TextMesh Pro's dropdown; not their code. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Dropdown : Behaviour
    {
        private int _value;

        public List<OptionData> options { get; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        /// <summary>
        /// Kept within the options; a change is reported to onValueChanged.
        /// </summary>
        public int value
        {
            get => _value;
            set
            {
                int previous = _value;
                SetValueWithoutNotify(value);
                if (_value != previous)
                {
                    onValueChanged.Invoke(_value);
                }
            }
        }

        public void SetValueWithoutNotify(int input) => _value = options.Count == 0 ? 0 : System.Math.Clamp(input, 0, options.Count - 1);

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);

        /// <summary>
        /// Shows the caption of the chosen option; there is nothing to draw it on.
        /// </summary>
        public void RefreshShownValue()
        {
        }

        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }
    }
}
