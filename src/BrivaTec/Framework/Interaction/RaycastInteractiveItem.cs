namespace BrivaTec.Framework.Interaction
{
    using UnityEngine;

    /// <summary>
    /// RaycastInteractiveItem is made to react to the CameraRayCaster interaction.
    /// </summary>
    public class RaycastInteractiveItem : BaseInteractiveItem
    {
        /// <summary>
        /// World units compared with the hit distance. The ray stops at 100, so values above 100
        /// act like 100.
        /// </summary>
        [SerializeField] private float _interactionDistance;
        /// <summary>
        /// Applied to the rectile image or the line material while this item is targeted.
        /// </summary>
        [SerializeField] private Color _cursorColor;
        /// <summary>
        /// Transform of the mouse pointer seperator effect on the target surface of this interactable item
        /// </summary>
        [SerializeField] private Transform _cursor;

        public Transform Cursor { get => _cursor; set => _cursor = value; }
        public Color CursorColor { get => _cursorColor; set => _cursorColor = value; }
        public float InteractionDistance { get => _interactionDistance; set => _interactionDistance = value; }
    }
}
