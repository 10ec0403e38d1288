/*
 * Moves the parcel editor's camera from mouse input each frame: scroll zooms along the view
 * direction, middle drag pans, and right drag rotates. Update first blocks input when the pointer
 * is over UI or outside this camera's viewport, then recomputes move speed from camera height and
 * dispatches to the handler for the current interaction mode. resetCamPos places the camera from
 * the parcel length held by the parcelEditorManager singleton, so that manager must be ready by
 * Start. A raycast helper turns pointer hits on RaycastInteractiveItem components into hover and
 * click events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using BrivaTec.Framework.Interaction;

namespace CYVARO.MisaRia.ParcelEditor
{
    public class parcelEditorCamManager : MonoBehaviour
    {
        private Camera _cam;

        /// <summary>
        /// Only SINGLE and MULTIPLE move the camera; any other value leaves it still.
        /// </summary>
        private INTERACTION_MODE _currentInteraction;

        /// <summary>
        /// Pointer position from the previous frame of a drag, reset on each button press so the
        /// first drag frame has no jump.
        /// </summary>
        private Vector2 _oldMousePos;
        /// <summary>
        /// Accumulated angles kept apart from the transform, so pitch clamping works on signed
        /// values rather than the 0 to 360 values eulerAngles reports.
        /// </summary>
        private Vector3 _eulerCam;

        /// <summary>
        /// Item hovered or clicked last, used to pair begin and end events; null when nothing is
        /// tracked.
        /// </summary>
        private RaycastInteractiveItem _lastInteractiveItem;

        /// <summary>
        /// Overwritten every frame by computeMouseTranslationSpeed.
        /// </summary>
        private float _speedForward = 10f;
        private float _speedRotation = 10f;

        /// <summary>
        /// Exposed through keyboardAllowed, so keyboard handling can follow the same UI and
        /// viewport rule.
        /// </summary>
        private bool _allowInputs = true;

        private void Awake()
        {
            _cam = GetComponent<Camera>();
        }

        private void Start()
        {
            resetCamPos();
        }

        private void Update()
        {
            // Viewport coordinates run from 0 to 1 inside this camera's rect, so anything beyond
            // means the pointer is off this view.
            Vector2 viewport = _cam.ScreenToViewportPoint(Mouse.current.position.ReadValue());
            bool isOutsideCam = viewport.x < 0 || viewport.x > 1 || viewport.y < 0 || viewport.y > 1;

            // Needs an EventSystem in the scene.
            bool isPointerOverUI = EventSystem.current.IsPointerOverGameObject();
            _allowInputs = !isPointerOverUI && !isOutsideCam;

            // Speed is recomputed even while input is blocked, so it is current when input
            // resumes.
            computeMouseTranslationSpeed();
            if (_allowInputs)
            {
                switch (_currentInteraction)
                {
                    case INTERACTION_MODE.SINGLE:
                        manageSingleCamMvt();
                        break;
                    case INTERACTION_MODE.MULTIPLE:
                        manageMultipleCamMvt();
                        break;
                }
            }
        }

        public void resetCamPos()
        {
            // Example: a length of 100 gives position (15, 100, 50), looking straight down from a
            // height equal to the length.
            float width = parcelEditorManager.getInstance().getParcelLenght();
            // Forces perspective, undoing any earlier switchOrtho.
            _cam.orthographic = false;
            _cam.transform.position = new Vector3(1500 / width, width, width / 2f);
            _cam.transform.eulerAngles = new Vector3(90, 0, 0);
            // Syncs the accumulated angles so the next rotation starts from straight down.
            _eulerCam = _cam.transform.eulerAngles;
        }

        public void switchOrtho()
        {
            // In orthographic mode, moving along forward no longer changes apparent size, so
            // scroll zoom shows no scaling.
            _cam.orthographic = !_cam.orthographic;
        }

        public void setInteractionMode(INTERACTION_MODE mode)
        {
            _currentInteraction = mode;
        }

        public bool keyboardAllowed()
        {
            return _allowInputs;
        }

        private void computeMouseTranslationSpeed()
        {
            //the forward speed is set between 10 and 1
            //when the height of the camera is higher than 50, the camera moves at speed 10
            //when the height of the camera is below 10, the camera moves at speed 1
            //when this height is between 10 and 50 we interpolate between 1 and 10
            float camHigh = 50;
            float maxSpeed = 10;
            float camLow = 10;
            float minSpeed = 1;

            // Example: at height 30, speed = 1 + 9 * 20 / 40 = 5.5.
            if (_cam.transform.position.y > camHigh)
            {
                _speedForward = maxSpeed;
            }
            else if (_cam.transform.position.y < camLow)
            {
                _speedForward = minSpeed;
            }
            else
            {
                _speedForward = minSpeed + (maxSpeed -  minSpeed) * (_cam.transform.position.y - camLow) / (camHigh - camLow);
            }
        }

        private void manageSingleCamMvt()
        {
            //inputs management
            float zoomValue = Mouse.current.scroll.ReadValue().y;

            // Positive scroll moves toward what the camera faces; steps shrink near the ground as
            // _speedForward drops.
            _cam.transform.position += _cam.transform.forward * zoomValue * Time.deltaTime * _speedForward;//zoom

            // The press frame only records the start position, so the drag applies no movement
            // until the next frame.
            if (Mouse.current.middleButton.wasPressedThisFrame)
            {
                _oldMousePos = Mouse.current.position.ReadValue();
            }
            else if (Mouse.current.middleButton.isPressed)//translation
            {
                // Delta is old minus new, so the camera moves against the drag and the scene
                // appears to follow the cursor.
                Vector2 mouseDelta = _oldMousePos - Mouse.current.position.ReadValue();
                _oldMousePos = Mouse.current.position.ReadValue();
                _cam.transform.position += _cam.transform.up * mouseDelta.y * Time.deltaTime * _speedForward;
                _cam.transform.position += _cam.transform.right * mouseDelta.x * Time.deltaTime * _speedForward;
            }

            if (Mouse.current.rightButton.wasPressedThisFrame)
            {
                _oldMousePos = Mouse.current.position.ReadValue();
            }
            else if (Mouse.current.rightButton.isPressed)//rotation
            {
                Vector2 mouseDelta = _oldMousePos - Mouse.current.position.ReadValue();
                _oldMousePos = Mouse.current.position.ReadValue();

                // Vertical drag changes pitch and horizontal drag changes yaw, at a fixed rate not
                // scaled by height.
                _eulerCam.x += -mouseDelta.y * Time.deltaTime * _speedRotation;
                _eulerCam.y += mouseDelta.x * Time.deltaTime * _speedRotation;

                // Pitch is limited to ±90 so the view cannot flip past vertical; roll is held at
                // zero.
                if (_eulerCam.x > 90f) _eulerCam.x = 90f;
                if (_eulerCam.x < -90f) _eulerCam.x = -90f;
                _eulerCam.z = 0;

                _cam.transform.eulerAngles = _eulerCam;
            }
        }

        /// <summary>
        /// Pans and rotates as in single mode, but zoom runs only when the right button is neither
        /// pressed this frame nor held, so scrolling during a rotation is ignored.
        /// </summary>
        private void manageMultipleCamMvt()
        {
            if (Mouse.current.middleButton.wasPressedThisFrame)
            {
                _oldMousePos = Mouse.current.position.ReadValue();
            }
            else if (Mouse.current.middleButton.isPressed)//translation
            {
                Vector2 mouseDelta = _oldMousePos - Mouse.current.position.ReadValue();
                _oldMousePos = Mouse.current.position.ReadValue();
                _cam.transform.position += _cam.transform.up * mouseDelta.y * Time.deltaTime * _speedForward;
                _cam.transform.position += _cam.transform.right * mouseDelta.x * Time.deltaTime * _speedForward;
            }

            if (Mouse.current.rightButton.wasPressedThisFrame)
            {
                _oldMousePos = Mouse.current.position.ReadValue();
            }
            else if (Mouse.current.rightButton.isPressed)//rotation
            {
                Vector2 mouseDelta = _oldMousePos - Mouse.current.position.ReadValue();
                _oldMousePos = Mouse.current.position.ReadValue();

                _eulerCam.x += -mouseDelta.y * Time.deltaTime * _speedRotation;
                _eulerCam.y += mouseDelta.x * Time.deltaTime * _speedRotation;

                if (_eulerCam.x > 90f) _eulerCam.x = 90f;
                if (_eulerCam.x < -90f) _eulerCam.x = -90f;
                _eulerCam.z = 0;

                _cam.transform.eulerAngles = _eulerCam;
            }
            else//zoom
            {
                float zoomValue = Mouse.current.scroll.ReadValue().y;
                _cam.transform.position += _cam.transform.forward * zoomValue * Time.deltaTime * _speedForward;//zoom
            }
        }

        /// <summary>
        /// Casts a ray up to 100 units from the pointer and turns hits on RaycastInteractiveItem
        /// into click begin, stay and end or hover begin, stay and end events, tracking the current
        /// item in _lastInteractiveItem.
        /// </summary>
        private void manageSingleInteraction()
        {
            //create raycast 
            Ray ray = _cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // A miss leaves the tracked item and its hover state unchanged; only a collider
            // without the component ends the hover.
            if (Physics.Raycast(ray, out hit, 100))
            {
                Vector3 worldPos = hit.point;
                RaycastInteractiveItem item = hit.collider.GetComponent<RaycastInteractiveItem>();
                if (item != null)
                {
                    if (Mouse.current.leftButton.wasPressedThisFrame)
                    {
                        // A press with nothing tracked adopts the hit item; otherwise the begin
                        // event goes to the tracked item, even if another is under the pointer.
                        if (_lastInteractiveItem == null)
                        {
                            _lastInteractiveItem = item;
                        }
                        _lastInteractiveItem.OnClickBegin?.Invoke(worldPos);
                    }
                    else if (Mouse.current.leftButton.wasReleasedThisFrame)
                    {
                        if (_lastInteractiveItem != null)
                        {
                            _lastInteractiveItem.OnClickEnd?.Invoke(worldPos);
                            // A release also opens parcelEditorMenu's singular action.
                            parcelEditorMenu.getInstance().showAction(ActionSubType.SINGULAR, true);
                        }
                    }
                    else if (Mouse.current.leftButton.isPressed)
                    {
                        if (_lastInteractiveItem != null)
                        {
                            _lastInteractiveItem.OnClickStay?.Invoke(worldPos);
                        }
                    }
                    else
                    {
                        if (_lastInteractiveItem == null)//no hover last frame
                        {
                            _lastInteractiveItem = item;
                            _lastInteractiveItem.OnHoverBegin?.Invoke(worldPos);
                        }
                        else if (_lastInteractiveItem == item)//last was this  item
                        {
                            _lastInteractiveItem.OnHover?.Invoke(worldPos);
                        }
                        else//on hover a different item
                        {
                            // Ends hover on the old item before beginning on the new one, keeping
                            // begin and end paired.
                            _lastInteractiveItem.OnHoverEnd?.Invoke(worldPos);
                            _lastInteractiveItem = item;
                            _lastInteractiveItem.OnHoverBegin?.Invoke(worldPos);
                        }
                    }
                }
                else
                {
                    if (_lastInteractiveItem != null)//now we hover an empty position nothing
                    {
                        _lastInteractiveItem.OnHoverEnd?.Invoke(worldPos);
                        _lastInteractiveItem = null;
                    }
                }
            }
        }

        private void manageMultipleInteraction()
        {

        }
    }
}
