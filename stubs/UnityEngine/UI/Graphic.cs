// Stand-in for uGUI's graphics (UnityEngine.UI): they keep their colour, texture and sprite;
// nothing is drawn.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => gameObject.ReplaceTransformWithRect();
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
