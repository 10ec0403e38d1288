/*
 * Casts a ray each frame from the camera, either straight ahead or through the mouse position, and
 * turns what it hits into hover and click events on a RaycastInteractiveItem that is within that
 * item's InteractionDistance. The item kept in _lastInteractiveItem lets Update tell a new hover
 * from a continuing one, and lets it send OnHoverEnd when the ray leaves the item or moves out of
 * range. The optional reticle image is shown while the component is enabled and tinted with the
 * hovered item's CursorColor. Otherwise it goes back to its starting sprite and to white. Frames
 * with the pointer over UI are skipped, and so is the first frame after the pointer leaves the UI.
 */
namespace BrivaTec.Framework.Interaction
{
    using UnityEngine;
    using UnityEngine.UI;
    using System;
    using UnityEngine.Serialization;
    using UnityEngine.EventSystems;

    /// <summary>
    /// CameraRayCaster is used to caster a ray from the camera to the object pointed by the mouse and trigger interaction in the RaycastInteractiveItem attached to the object.
    /// </summary>
    public class CameraRayCaster : MonoBehaviour
    {
        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private Image _rectile;
        [SerializeField]
        private EventSystem _eventSystem;
        [SerializeField]
        private LayerMask _layerMask;

        [field: SerializeField]
        public RaycastOrigin RaycastOrigin { get; set; }

        /// <summary>
        /// Captured in Start so the reticle sprite can be restored when no item is hovered.
        /// </summary>
        private Sprite _defaultRectile;
        /// <summary>
        /// Item hovered within range on the previous raycast frame, or null when there was none.
        /// </summary>
        private RaycastInteractiveItem _lastInteractiveItem;
        private bool _lastFrameWasOverUi;

        private void OnEnable()
        {
            if (_rectile)
            {
                _rectile.gameObject.SetActive(true);
            }
        }

        private void OnDisable()
        {
            if (_rectile)
            {
                _rectile.gameObject.SetActive(false);
            }
        }

        void Start()
        {
            if (_rectile)
            {
                _defaultRectile = _rectile.sprite;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // No raycast runs while the pointer is over a UI element, so world items get no events
            // then. The first frame after leaving the UI is skipped too, which drops any mouse
            // press or release that happens on that frame.
            if (_eventSystem.IsPointerOverGameObject())
            {
                _lastFrameWasOverUi = true;
                return;
            }
            else if (_lastFrameWasOverUi)
            {
                _lastFrameWasOverUi = false;
                return;
            }

            Ray ray;

            // None turns raycasting off, and an enum value not listed here throws.
            switch (RaycastOrigin)
            {
                case RaycastOrigin.None:
                    return;
                case RaycastOrigin.CameraCenter:
                    ray = new Ray(_camera.transform.position, _camera.transform.forward);
                    break;
                case RaycastOrigin.MousePointer:
                    ray = _camera.ScreenPointToRay(Input.mousePosition);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            RaycastHit hit;
            // Only colliders on _layerMask within 100 units are considered.
            if (Physics.Raycast(ray, out hit, 100, _layerMask))
            {
                Vector3 target = hit.point;

                RaycastInteractiveItem raycastInteractiveItem = hit.collider.GetComponent<RaycastInteractiveItem>();
                // A hit counts only when it is strictly nearer than the item's
                // InteractionDistance. For example, with a distance of 3, a hit at 2.5 interacts
                // and a hit at 3.5 takes the else branch.
                if (raycastInteractiveItem != null && hit.distance < raycastInteractiveItem.InteractionDistance)
                {
                    if (_rectile)
                    {
                        _rectile.color = raycastInteractiveItem.CursorColor;
                    }

                    // Only one event is sent per frame, checked in this order: release, press,
                    // held, then hover. A frame with button activity therefore sends no hover
                    // event. OnHoverBegin fires when the item differs from last frame's item, and
                    // OnHover fires otherwise.
                    if (Input.GetMouseButtonUp(0) || Input.GetKeyUp("joystick button 0"))
                    {
                        raycastInteractiveItem.OnClickEnd?.Invoke(target);
                    }
                    else if (Input.GetMouseButtonDown(0) || Input.GetKeyDown("joystick button 0"))
                    {
                        raycastInteractiveItem.OnClickBegin?.Invoke(target);
                    }
                    else if (Input.GetMouseButton(0) || Input.GetKey("joystick button 0"))
                    {
                        raycastInteractiveItem.OnClickStay?.Invoke(target);
                    }
                    else if (raycastInteractiveItem == _lastInteractiveItem)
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
                    if (_rectile)
                    {
                        _rectile.sprite = _defaultRectile;
                        _rectile.color = Color.white;
                    }
                }

                // The previous item gets OnHoverEnd when the ray now hits something else, or hits
                // the same item beyond its range.
                if (_lastInteractiveItem != null)
                {
                    if (_lastInteractiveItem != raycastInteractiveItem || hit.distance > _lastInteractiveItem.InteractionDistance)
                    {
                        _lastInteractiveItem.OnHoverEnd?.Invoke(hit.point);
                    }
                }

                // The item is remembered only when it is in range, so next frame's hover
                // comparison and hover-end check use it.
                if (raycastInteractiveItem == null || hit.distance > raycastInteractiveItem.InteractionDistance)
                {
                    _lastInteractiveItem = null;
                }
                else
                {
                    _lastInteractiveItem = raycastInteractiveItem;
                }

                // Pressing V logs the name of the collider under the ray.
                if (Input.GetKeyUp(KeyCode.V))
                {
                    Debug.Log(hit.collider.name);
                }
            }
            else
            {
                if (_rectile)
                {
                    _rectile.color = Color.white;
                    _rectile.sprite = _defaultRectile;
                }

                // With no hit, the previous item's hover ends, and it receives hit.point from a
                // raycast that found no contact.
                if (_lastInteractiveItem != null)
                {
                    _lastInteractiveItem.OnHoverEnd?.Invoke(hit.point);
                }

                _lastInteractiveItem = null;
            }
        }
    }
}
