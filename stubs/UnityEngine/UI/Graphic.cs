// Stand-in for uGUI's graphics (UnityEngine.UI): they keep their colour, texture, sprite and fill;
// nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>
    /// Stores the settings as plain values, with fill clamped to 0–1 as Unity does.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        [field: SerializeField]
        public virtual Color color { get; set; } = Color.white;

        [field: SerializeField]
        public bool raycastTarget { get; set; } = true;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        [field: SerializeField]
        public Texture texture { get; set; }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private float _fillAmount = 1f;

        [field: SerializeField]
        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }
}
