// Stand-in for TextMeshPro's dropdown (TMPro): options and the selected index are kept, the caption
// shows the selected option's text and a change raises onValueChanged; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text { get; set; }
        }

        [SerializeField] private TMP_Text _captionText;
        [SerializeField] private int _value;

        public TMP_Text captionText
        {
            get => _captionText;
            set => _captionText = value;
        }

        [field: SerializeField]
        public List<OptionData> options { get; set; } = new List<OptionData>();

        [field: SerializeField]
        public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();

        /// <summary>The selected option's index, kept within the options; a change raises onValueChanged.</summary>
        public int value
        {
            get => _value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        public void AddOptions(List<string> optionList)
        {
            options.AddRange(optionList.Select(o => new OptionData { text = o }));
            RefreshShownValue();
        }

        /// <summary>Shows the selected option's text in the caption.</summary>
        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = options.Count > 0 ? options[Mathf.Clamp(_value, 0, options.Count - 1)].text : "";
            }
        }

        private void Set(int input, bool notify)
        {
            int clamped = Mathf.Clamp(input, 0, Mathf.Max(0, options.Count - 1));
            if (clamped == _value)
            {
                return;
            }
            _value = clamped;
            RefreshShownValue();
            if (notify)
            {
                onValueChanged.Invoke(clamped);
            }
        }
    }
}
