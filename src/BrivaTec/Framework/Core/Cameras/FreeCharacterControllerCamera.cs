/*
 * Drives a free-moving camera rig built on a CharacterController from Input System actions. Each
 * FixedUpdate collects a displacement in _moveDirection from gravity and from planar and vertical
 * input. It also turns this transform for yaw and the camera child for clamped pitch, then moves
 * the controller once and resets the displacement. With gravity on, vertical input resizes the
 * controller's height instead of moving it, and the camera is always placed at that height. All
 * input is ignored until AllowControl is true, and a toggle action can switch the component on and
 * off.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace BrivaTec.Framework.Core.Cameras
{
    public class FreeCharacterControllerCamera : MonoBehaviour
    {
        [SerializeField]
        private Transform _cameraTransform;

        [Header("Input actions")]
        [SerializeField]
        private InputActionReference _moveInputAction;
        [SerializeField]
        private InputActionReference _moveUpDownInputAction;
        [SerializeField]
        private InputActionReference _defaultHeightInputAction;
        [SerializeField]
        private InputActionReference _moveFastInputAction;
        [FormerlySerializedAs("_loonInputAction")]
        [SerializeField]
        private InputActionReference _lookInputAction;

        [SerializeField]
        private InputActionReference _controllerToggleInputAction;

        [Header("Settings")]
        [SerializeField]
        private bool _useGravity;
        [SerializeField]
        private bool _canMoveUpAndDown;
        [SerializeField]
        private float _defaultHeight;
        [SerializeField]
        private bool _shouldHideCursorOnEnbale;

        [Header("Speed")]

        [Tooltip("Normal speed of camera movement.")]
        [SerializeField]
        private float _movementSpeed = 10;

        [Tooltip("Speed of camera movement when shift is held down")]
        [SerializeField]
        private float _fastMovementSpeed = 100;

        [Tooltip("Sensitivity for free look.")]
        [SerializeField]
        private float _freeLookSensitivity = 3;

        /// <summary>
        /// Fetched in Start from this GameObject and moved in every FixedUpdate, so it must exist
        /// there.
        /// </summary>
        private CharacterController _characterController;
        /// <summary>
        /// Displacement for one physics step: gravity and input add to it, Move applies it once,
        /// then it is reset to zero.
        /// </summary>
        private Vector3 _moveDirection;
        private float _currentMovementSpeed;

        public bool BlockRotation { get; set; }
        /// <summary>
        /// Starts false, so speed, movement and look input are all ignored until other code sets
        /// it.
        /// </summary>
        public bool AllowControl { get; set; }

        private void Start()
        {
            _characterController = GetComponent<CharacterController>();

            // The toggle action is optional and is only removed in OnDestroy, so it keeps firing
            // while the component is disabled and can enable it again.
            if (_controllerToggleInputAction != null)
            {
                _controllerToggleInputAction.action.performed += ToggleController;
            }

            // Unlike the toggle, this action has no null check and must be assigned.
            _defaultHeightInputAction.action.performed += SetDefaultHeight;
        }

        private void FixedUpdate()
        {
            ApplyGravity();

            // The speed is chosen before the move steps so this step's movement already uses the
            // fast or normal value.
            SetMovementSpeed(_moveFastInputAction);

            MoveInput(_moveInputAction);
            MoveUpDownInput(_moveUpDownInputAction);
            LookInput(_lookInputAction);

            _characterController.Move(_moveDirection);
            _moveDirection = Vector3.zero;
            // The camera sits at the top of the capsule, so a height of 2 places it 2 units above
            // this transform.
            _cameraTransform.localPosition = _characterController.height * Vector3.up;
        }

        private void LateUpdate()
        {
            _moveDirection = Vector3.zero;
        }

        private void OnEnable()
        {
            if (_shouldHideCursorOnEnbale)
            {
                StartLooking();
            }
        }

        private void OnDisable()
        {
            if (_shouldHideCursorOnEnbale)
            {
                StopLooking();
            }
        }

        private void OnDestroy()
        {
            if (_controllerToggleInputAction != null)
            {
                _controllerToggleInputAction.action.performed -= ToggleController;
            }

            _defaultHeightInputAction.action.performed -= SetDefaultHeight;
        }

        private void SetDefaultHeight(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }
            // Height only means camera elevation in gravity mode; a center at half height keeps
            // the capsule's bottom on the transform, e.g. 1.8 gives center y 0.9.
            if (_useGravity)
            {
                _characterController.height = _defaultHeight;
                _characterController.center = new Vector3(0, _defaultHeight * 0.5f, 0);
            }
        }

        private void ApplyGravity()
        {
            if (!_useGravity)
            {
                return;
            }

            _moveDirection += Physics.gravity;
        }

        private void SetMovementSpeed(InputAction inputAction)
        {
            if (!AllowControl)
            {
                return;
            }

            // An axis value above 0.5 counts as held; otherwise the normal speed applies.
            _currentMovementSpeed = inputAction.ReadValue<float>() > 0.5f ? _fastMovementSpeed : _movementSpeed;
        }

        private void MoveInput(InputAction inputAction)
        {
            if (!AllowControl)
            {
                return;
            }

            // Inside FixedUpdate, Time.deltaTime is the fixed step, so forward input 1 at speed 10
            // with a 0.02 step moves 0.2 units.
            _moveDirection += transform.right * (inputAction.ReadValue<Vector2>().x * Time.deltaTime * _currentMovementSpeed);
            _moveDirection += transform.forward * (inputAction.ReadValue<Vector2>().y * Time.deltaTime * _currentMovementSpeed);
        }

        private void MoveUpDownInput(InputAction inputAction)
        {
            if (!AllowControl)
            {
                return;
            }

            if (!_canMoveUpAndDown)
            {
                return;
            }

            // With gravity, vertical input grows or shrinks the capsule between 0.25 and 60
            // instead of moving it, e.g. height 2, input 1, speed 10, step 0.02 gives 2.2 with
            // center y 1.1.
            if (_useGravity)
            {
                float height = _characterController.height;
                height += inputAction.ReadValue<float>() * Time.deltaTime * _currentMovementSpeed;
                height = Mathf.Clamp(height, 0.25f, 60);
                _characterController.height = height;
                _characterController.center = new Vector3(0, height * 0.5f, 0);
            }
            else
            {
                _moveDirection += transform.up * (inputAction.ReadValue<float>() * Time.deltaTime * _currentMovementSpeed);
            }
        }

        private void LookInput(InputAction inputAction)
        {
            if (!AllowControl)
            {
                return;
            }

            if (BlockRotation)
            {
                return;
            }
            // Yaw is applied to this transform with pitch and roll reset to zero; pitch is applied
            // only to the camera child.
            float y = transform.localEulerAngles.y + (inputAction.ReadValue<Vector2>().x * Time.deltaTime * _freeLookSensitivity);
            transform.localEulerAngles = new Vector3(0, y, 0);

            float x = _cameraTransform.localEulerAngles.x - (inputAction.ReadValue<Vector2>().y * Time.deltaTime * _freeLookSensitivity);
            // Euler angles come back in the range 0 to 360, so 350 becomes -10 before the ±60
            // clamp, and 300 becomes -60.
            if (x > 180)
            {
                x -= 360;
            }
            x = Mathf.Clamp(x, -60, 60);
            _cameraTransform.localEulerAngles = new Vector3(x, 0, 0);
        }

        private void ToggleController(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                // Changing enabled runs OnEnable or OnDisable, which lock or release the cursor
                // when that option is set.
                enabled = !enabled;
            }
        }
        public void StartLooking()
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        public void StopLooking()
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }
}
