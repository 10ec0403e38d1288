using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Common.Utilities
{
    /// <summary>
    /// Handles a dynamic grid layout group based on the available space.
    /// </summary>
    [RequireComponent(typeof(GridLayoutGroup))]
    [DisallowMultipleComponent]
    public class DynamicGridLayout : MonoBehaviour
    {
        /// <summary>
        /// Size of the cells to adapt.
        /// If width is bigger than height, width will be respected first.
        /// If height is bigger than width, height will be respected first.
        /// </summary>
        [SerializeField] private Vector2 _preferredCellSize = new Vector2(100f, 100f);
        
        /// <summary>
        /// Used to cache the rect transform component.
        /// </summary>
        private RectTransform _rectTransform;
        
        /// <summary>
        /// Used to cache the grid layout group component.
        /// </summary>
        private GridLayoutGroup _gridLayoutGroup;

        /// <summary>
        /// Contains the previous hash of properies of the frame.
        /// </summary>
        private int _previousFrameHash = 0;
        
        /// <summary>
        /// Initializes the component and its variables.
        /// </summary>
        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Refresh the dynamic layout group.
        /// </summary>
        private void Update()
        {
            Refresh();
        }

        /// <summary>
        /// Initializes the component and its variables.
        /// </summary>
        private void Initialize()
        {
            _rectTransform = transform.GetComponent<RectTransform>();
            _gridLayoutGroup = GetComponent<GridLayoutGroup>();
        }

        /// <summary>
        /// Checks if any value changed since last frame.
        /// Useful to prevent un-needed refresh.
        /// </summary>
        /// <returns>True if any value changed.</returns>
        private bool HasAnyValueChanged()
        {
            Rect rect = _rectTransform.rect;
            // Combines every input of the layout into one hash, so a refresh runs only when one of
            // them changes. RefreshCells writes cellSize itself, so the hash changes once more on
            // the next frame. That refresh gives the same cell size, and the grid then settles.
            int currentFrameHash = (
                rect.width,
                rect.height,
                _gridLayoutGroup.cellSize.x,
                _gridLayoutGroup.cellSize.y,
                _gridLayoutGroup.padding.left,
                _gridLayoutGroup.padding.top,
                _gridLayoutGroup.padding.right,
                _gridLayoutGroup.padding.bottom,
                _gridLayoutGroup.spacing.x,
                _gridLayoutGroup.spacing.y).GetHashCode();

            if (_previousFrameHash == currentFrameHash)
            {
                return false;
            }

            _previousFrameHash = currentFrameHash;
            
            return true;
        }

        /// <summary>
        /// Refresh the dynamic layout group.
        /// </summary>
        private void Refresh()
        {
            if (!HasAnyValueChanged())
            {
                return;
            }

            // A square preferred size falls into the width branch.
            if (_preferredCellSize.x >= _preferredCellSize.y)
            {
                // Prefer width.
                _gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                
                RefreshCells(
                    _rectTransform.rect.width,
                    _preferredCellSize.x,
                    _gridLayoutGroup.spacing.x,
                    _gridLayoutGroup.padding.left + _gridLayoutGroup.padding.right,
                    true
                );
            }
            else
            {
                // Prefer height.
                _gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                
                RefreshCells(
                    _rectTransform.rect.height,
                    _preferredCellSize.y,
                    _gridLayoutGroup.spacing.y,
                    _gridLayoutGroup.padding.top + _gridLayoutGroup.padding.bottom,
                    false
                );
            }
        }

        /// <summary>
        /// Refresh the cells size based on the constraint preferences.
        /// </summary>
        /// <param name="cellSpace">Length of the cell layout group constraint space.</param>
        /// <param name="preferredCellSize">Prefered cell size of the given axis.</param>
        /// <param name="spacing">Spacing of the cell layout group.</param>
        /// <param name="padding">Padding of the cell layout group.</param>
        /// <param name="useWidthOverHeight">The method will change the width instead of the height.</param>
        private void RefreshCells(float cellSpace, float preferredCellSize, float spacing, float padding, bool useWidthOverHeight)
        {
            // One spacing is added first because n cells need only n-1 gaps. Example: width 520,
            // padding 20, spacing 10, preferred 100. The loop starts at 510 and takes 4 cells
            // (400, 290, 180, 70). Each cell then grows by 70/4 = 17.5 to 117.5, and 4*117.5 +
            // 3*10 + 20 = 520.
            float remainingSpace = cellSpace + spacing - padding;
            int numberOfCells = 0;
            // The comparison is strict: leftover space exactly equal to a cell plus its gap is not
            // taken as another cell. It is spread over the existing cells instead.
            while (remainingSpace > preferredCellSize + spacing)
            {
                remainingSpace -= preferredCellSize + spacing;
                numberOfCells++;
            }
            
            // With no room for even one cell, the cell size and constraint count stay as they
            // were; this also keeps the division below from dividing by zero.
            if (numberOfCells < 1)
            {
                return;
            }

            float remainingSpaceByCell = remainingSpace / numberOfCells;

            if (useWidthOverHeight)
            {
                _gridLayoutGroup.cellSize = new Vector2(preferredCellSize + remainingSpaceByCell, _gridLayoutGroup.cellSize.y);
            }
            else
            {
                _gridLayoutGroup.cellSize = new Vector2(_gridLayoutGroup.cellSize.x, preferredCellSize + remainingSpaceByCell);
            }
            
            // The constraint count equals the cells that fit, so the grid wraps exactly at the
            // fitted count.
            _gridLayoutGroup.constraintCount = numberOfCells;
        }
    }
}
