// Stand-in for uGUI's scrolling and layout (ScrollRect, GridLayoutGroup, LayoutRebuilder, RectOffset):
// positions and settings are kept; layout is not computed.
namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }
}

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] private RectTransform _content;

        public RectTransform content
        {
            get => _content;
            set => _content = value;
        }

        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        [field: SerializeField]
        public RectOffset padding { get; set; } = new RectOffset();

        [field: SerializeField]
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        [field: SerializeField]
        public Vector2 spacing { get; set; }

        [field: SerializeField]
        public Constraint constraint { get; set; }

        [field: SerializeField]
        public int constraintCount { get; set; } = 2;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both methods are empty in this stub, so no layout is ever computed or scheduled, unlike
        /// uGUI, which recalculates the sizes and positions of the rect's layout tree.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
