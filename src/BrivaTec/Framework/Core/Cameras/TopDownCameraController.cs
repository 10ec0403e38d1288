/*
 * Pans and zooms an orthographic top-down camera every frame. Move input is subtracted on world X
 * and Z, so the camera travels opposite to the input. While Ctrl is held, zoom is skipped.
 * Otherwise scroll Y shrinks the orthographic size, clamped between the min and max.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace BrivaTec.Framework.Core.Cameras
{
    public class TopDownCameraController : MonoBehaviour
    {
        [SerializeField]
        private float _movementSpeed = 10;
        [SerializeField]
        private float _minOrthoSize = 1;
        [SerializeField]
        private float _maxOrthoSize = 10;

        [SerializeField]
        private Camera _camera;

        [Header("Input actions")]
        [SerializeField]
        private InputActionReference _moveInputAction;

        [SerializeField]
        private InputActionReference _zoomInputAction;

        private void MoveInput(InputAction inputAction)
        {
            Vector3 direction = Vector3.right * (inputAction.ReadValue<Vector2>().x * Time.deltaTime * _movementSpeed);
            direction += Vector3.forward * (inputAction.ReadValue<Vector2>().y * Time.deltaTime * _movementSpeed);

            transform.position -= direction;
        }

        private void UpdateZoom(InputAction inputAction)
        {
            // Keyboard.current is used without a null check, so a keyboard must be present.
            if (Keyboard.current.ctrlKey.isPressed)
            {
                return;
            }

            float zoom = _camera.orthographicSize;
            zoom -= inputAction.ReadValue<Vector2>().y * Time.deltaTime;

            _camera.orthographicSize = Mathf.Clamp(zoom, _minOrthoSize, _maxOrthoSize);
        }

        private void Update()
        {
            MoveInput(_moveInputAction);
            UpdateZoom(_zoomInputAction);
        }
    }
}
