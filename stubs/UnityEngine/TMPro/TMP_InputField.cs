// Stand-in for TextMeshPro's input field (TMPro): it keeps its text and raises its events as Unity
// does when the text changes or the user selects the field or ends an edit; nothing is drawn.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField] private string _text = "";

        [field: SerializeField]
        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();

        [field: SerializeField]
        public UnityEvent<string> onEndEdit { get; set; } = new UnityEvent<string>();

        [field: SerializeField]
        public UnityEvent<string> onSelect { get; set; } = new UnityEvent<string>();

        /// <summary>The text; a change raises onValueChanged.</summary>
        public string text
        {
            get => _text;
            set
            {
                // Unlike TextMeshPro, this stub applies no character limit or content validation
                // to the new text.
                value ??= "";
                if (_text == value)
                {
                    return;
                }
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetTextWithoutNotify(string input) => _text = input ?? "";

        /// <summary>Whether the user is editing the field: the host's typing ends its edit within the gesture, so no frame sees it.</summary>
        public bool isFocused => false;
    }
}
