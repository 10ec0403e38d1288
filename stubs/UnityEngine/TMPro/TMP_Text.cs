// Stand-in for TextMeshPro's text components (TMPro): they keep their text and colour; nothing is drawn.
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [field: SerializeField]
        public string text { get; set; } = "";

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(StringBuilder sourceText) => text = sourceText.ToString();
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
