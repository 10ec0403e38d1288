/*
 * Casts a ray along a source transform's forward axis each frame and drives hover events on
 * RaycastInteractiveItems within range, with button state supplied from outside through
 * InputState. A line renderer, shown only while InputState is true, draws the ray 10 units long.
 * When an item is in range, the line ends at the hit point and is tinted with that item's
 * CursorColor. A release is detected by comparing InputState with its value on the previous frame.
 */
namespace BrivaTec.Framework.Interaction
{
    using UnityEngine;

    public class TransformRaycaster : MonoBehaviour
    {
        [SerializeField]
        private Transform _raycastSourceTransform;
        [SerializeField]
        private LineRenderer _lineRenderer;

        /// <summary>
        /// True draws the ray and counts as the button being held.
        /// </summary>
        public bool InputState { get; set; }

        /// <summary>
        /// Copied from InputState at the end of Update, so the next frame can see a change from
        /// true to false.
        /// </summary>
        private bool _lastInputState;

        [SerializeField] private LayerMask _layerMask;

        RaycastInteractiveItem m_LastInteractiveItem;
        GameObject m_LastHitGo;

        // Update is called once per frame
        void Update()
        {
            Ray ray = new Ray(_raycastSourceTransform.position, _raycastSourceTransform.forward);

            _lineRenderer.enabled = InputState;

            if (_lineRenderer.enabled)
            {
                _lineRenderer.SetPosition(0, _raycastSourceTransform.position);
                // The drawn line defaults to 10 units, while the raycast reaches 100.
                _lineRenderer.SetPosition(1, _raycastSourceTransform.position + _raycastSourceTransform.forward * 10);
            }

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 100, _layerMask))
            {

                Vector3 target = hit.point;

                RaycastInteractiveItem raycastInteractiveItem = null;
                hit.collider.TryGetComponent<RaycastInteractiveItem>(out raycastInteractiveItem);

                if (raycastInteractiveItem != null && hit.distance < raycastInteractiveItem.InteractionDistance)
                {
                    _lineRenderer.SetPosition(1, hit.point);
                    _lineRenderer.material.color = raycastInteractiveItem.CursorColor;

                    // A release over an in-range item raises OnClickEnd with 0 in place of a hover
                    // event. No press or hold events are sent from here.
                    if (!InputState && _lastInputState)
                    {
                        raycastInteractiveItem.OnClickEnd?.Invoke(0);
                        InputState = false;
                    }
                    else if (raycastInteractiveItem == m_LastInteractiveItem)
                    {
                        raycastInteractiveItem.OnHover?.Invoke(target);
                    }
                    else
                    {
                        raycastInteractiveItem.OnHoverBegin?.Invoke(target);
                    }
                }
                else
                {
                    _lineRenderer.material.color = Color.white;

                    m_LastHitGo = null;
                }

                if (m_LastInteractiveItem != null)
                {
                    // The previous item's hover ends when the ray hits something else, or hits the
                    // same item beyond its range.
                    if (m_LastInteractiveItem != raycastInteractiveItem || hit.distance > m_LastInteractiveItem.InteractionDistance)
                    {
                        m_LastInteractiveItem.OnHoverEnd?.Invoke(hit.point);
                    }
                }

                if (raycastInteractiveItem == null || hit.distance > raycastInteractiveItem.InteractionDistance)
                {
                    m_LastInteractiveItem = null;
                }
                else
                {
                    m_LastInteractiveItem = raycastInteractiveItem;
                }

                // Records the GameObject hit this frame.
                m_LastHitGo = hit.collider.gameObject;

                if (Input.GetKeyUp(KeyCode.V))
                {
                    Debug.Log(hit.collider.name);
                }
            }
            else
            {
                _lineRenderer.material.color = Color.white;

                if (m_LastInteractiveItem != null)
                {
                    m_LastInteractiveItem.OnHoverEnd?.Invoke(hit.point);
                }
                m_LastInteractiveItem = null;
                m_LastHitGo = null;
            }

            // This must run last, so every check in the next frame compares against this frame's
            // state.
            _lastInputState = InputState;
        }
    }
}
