/*
 * Central gate for camera control. Any MonoBehaviour can block control by calling
 * AllowControl(false, itself), and control returns only when every blocker has released. Each
 * change recomputes IsControlAllowed from the blocker set and pushes it to the cursor object, the
 * system cursor and the first-person controller. An input action toggles the manager's own block,
 * and the two switch methods swap the active camera object and the culling state.
 */
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.Cameras;
using BrivaTec.Framework.Interaction;
using BrivaTec.MisaRia.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BrivaTec.MisaRia.Simulator.Cameras
{
    /// <summary>
    /// Class used to manage cameras. It's a central point. It allows or not to move/control camera
    /// </summary>
    public class CameraManager : MonoBehaviour
    {
        /// <summary>
        /// This object is active only while control is allowed.
        /// </summary>
        [SerializeField]
        private GameObject _cursor = default;

        [SerializeField]
        private MonoBehaviour _topDownCamera = default;

        [SerializeField]
        private FreeCharacterControllerCamera _firstPersonController = default;

        /// <summary>
        /// Subscribed in Awake and unsubscribed in OnDestroy. Each performed callback toggles this
        /// manager's own block.
        /// </summary>
        [SerializeField]
        private InputActionReference _cursorLockInputAction = default;

        [SerializeField]
        private CameraRayCaster _fpsCameraRayCaster = default;

        [SerializeField]
        private BrgCullingManager _cullingManager = default;

        /// <summary>
        /// All elements that block the control of a camera
        /// </summary>
        private readonly HashSet<MonoBehaviour> _controlBlockers = new HashSet<MonoBehaviour>();
        /// <summary>
        /// True exactly when no blocker is registered. Only AllowControl sets it.
        /// </summary>
        public bool IsControlAllowed { get; private set; }

        private void Awake()
        {
            DependencyService.RegisterService(this);
            _cursorLockInputAction.action.performed += ToggleController;
        }

        private void Start()
        {
            AllowControl(true, this);
        }

        private void OnDestroy()
        {
            _cursorLockInputAction.action.performed -= ToggleController;
        }

        private void ToggleController(InputAction.CallbackContext callbackContext)
        {
            if (!callbackContext.performed)
            {
                return;
            }

            // This toggles only the manager's own entry. If another caller still blocks, the
            // toggle removes this entry but control stays off, so a toggle cannot override other
            // blockers.
            AllowControl(!IsControlAllowed, this);
        }

        /// <summary>
        /// Allow or not the control of the camera.
        /// </summary>
        /// <param name="value">Boolean to allow/deny the control</param>
        /// <param name="caller">Caller object</param>
        public void AllowControl(bool value, MonoBehaviour caller)
        {
            if (value)
            {
                // The set ignores duplicates, so one release undoes any number of blocks from the
                // same caller. Releasing a caller that never blocked changes nothing.
                _controlBlockers.Remove(caller);
            }
            else
            {
                _controlBlockers.Add(caller);
            }

            IsControlAllowed = _controlBlockers.Count == 0;

            RefreshControls();
        }

        private void RefreshControls()
        {
            _cursor.SetActive(IsControlAllowed);
            Cursor.visible = !IsControlAllowed;
            // When control is allowed the system cursor is hidden and locked; when it is blocked
            // the cursor is shown and free.
            Cursor.lockState = IsControlAllowed ? CursorLockMode.Locked : CursorLockMode.None;

            _firstPersonController.AllowControl = IsControlAllowed;
            _fpsCameraRayCaster.enabled = true;
        }

        /// <summary>
        /// Switch to top down camera
        /// </summary>
        public void SwitchToTopDownCamera()
        {
            // Blocks control with this manager as caller before swapping objects, so the top-down
            // view starts with the cursor free and culling off.
            AllowControl(false, this);
            _topDownCamera.gameObject.SetActive(true);
            _firstPersonController.gameObject.SetActive(false);
            _cullingManager.SetCullingActive(false);
        }

        /// <summary>
        /// Switch to first person camera
        /// </summary>
        public void SwitchToFirstPersonCamera()
        {
            // Releases only this manager's block, so other blockers can still keep control off
            // after switching back.
            AllowControl(true, this);
            _topDownCamera.gameObject.SetActive(false);
            _firstPersonController.gameObject.SetActive(true);
            _cullingManager.SetCullingActive(true);
        }
    }
}
