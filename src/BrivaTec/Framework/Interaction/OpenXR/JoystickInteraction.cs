/*
 * Tilts a joystick toward the grabbing hand around two fixed axes and reports the tilt as a
 * normalized 2D value. Start records the chosen up, right and forward directions and the rotation
 * of _targetTransform. All later frames measure against these, so the rest pose is the pose at
 * Start. While a hand is attached, Update splits the direction to the hand into a forward-back
 * angle and a left-right angle, limits each to _maxRotationAngle, rotates the stick by them and
 * sends OnClickStay. Detaching sends the last value through OnClickEnd.
 */
namespace BrivaTec.Framework.Interaction.OpenXR
{
    using UnityEngine;

    public class JoystickInteraction : BaseVRInteraction
    {
        /// <summary>
        /// These map the stick's up, right and forward onto the transform's local axes or their
        /// negatives.
        /// </summary>
        [SerializeField] private Axe _joystickUpAxis;
        [SerializeField] private Axe _joystickRightAxis;
        [SerializeField] private Axe _joystickForwardAxis;
        [Tooltip("Max rotation in degrees")]
        [SerializeField] private float _maxRotationAngle;
        [SerializeField] private bool _inverseHorizontalAngle;
        [SerializeField] private bool _inverseVerticalAngle;

        private Vector3 _originalJoystickUpDirection;
        private Vector3 _originalJoystickRightDirection;
        private Vector3 _originalJoystickForwardDirection;
        private Quaternion _originalJoystickRotation;

        Transform _hand;

        Vector2 _interactionOutput;

        void Start()
        {
            _originalJoystickUpDirection = GetDirection(_joystickUpAxis);
            _originalJoystickRightDirection = GetDirection(_joystickRightAxis);
            _originalJoystickForwardDirection = GetDirection(_joystickForwardAxis);
            _originalJoystickRotation = _targetTransform.rotation;
        }

        /// <summary>
        /// Resolves an Axe to the current world direction of _targetTransform, and throws on an
        /// unlisted value.
        /// </summary>
        Vector3 GetDirection(Axe axe)
        {
            Vector3 direction;
            switch (axe)
            {
                case Axe.Right:
                    direction = _targetTransform.right;
                    break;
                case Axe.Up:
                    direction = _targetTransform.up;
                    break;
                case Axe.Forward:
                    direction = _targetTransform.forward;
                    break;
                case Axe.RightNegative:
                    direction = _targetTransform.right * -1;
                    break;
                case Axe.UpNegative:
                    direction = _targetTransform.up * -1;
                    break;
                case Axe.ForwardNegative:
                    direction = _targetTransform.forward * -1;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            return direction;
        }

        // Update is called once per frame
        void Update()
        {
            if (!_hand)
            {
                return;
            }

            Vector3 toHand = (_hand.position - _targetTransform.position).normalized;

            //forward-up direction convergence

            Vector3 toHandUpProj = Vector3.ProjectOnPlane(toHand, _originalJoystickRightDirection).normalized;
            // Angle between the rest up direction and the hand direction with its right component
            // removed, which is the forward-back tilt. Clamping the dot product keeps Acos valid
            // when rounding pushes it just past ±1.
            float upAngle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(_originalJoystickUpDirection, toHandUpProj), -1, 1)) * Mathf.Rad2Deg;
            // The angle is never negative here. For example, a hand 50 degrees off with a max of
            // 30 gives 30.
            upAngle = Mathf.Clamp(upAngle, 0, _maxRotationAngle);
            // The sign comes from which side of the forward direction the hand is on, so the range
            // is -max to +max.
            if (Vector3.Dot(toHand, _originalJoystickForwardDirection) < 0)
            {
                upAngle *= -1;
            }

            //right-up direction convergence

            Vector3 toHandRightProj = Vector3.ProjectOnPlane(toHand, _originalJoystickForwardDirection).normalized;
            float rightAngle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(_originalJoystickUpDirection, toHandRightProj), -1, 1)) * Mathf.Rad2Deg;
            rightAngle = Mathf.Clamp(rightAngle, 0, _maxRotationAngle);
            if (Vector3.Dot(toHand, _originalJoystickRightDirection) < 0)
            {
                rightAngle *= -1;
            }


            // Both rotations are about the rest axes and are applied on top of the rest rotation,
            // so the pose is rebuilt each frame rather than accumulated. The inverse flags flip
            // only the visual rotation, not the reported output.
            _targetTransform.rotation = Quaternion.AngleAxis((_inverseVerticalAngle? -1 : 1) *upAngle, _originalJoystickRightDirection) * Quaternion.AngleAxis((_inverseHorizontalAngle ? - 1 : 1) * rightAngle, _originalJoystickForwardDirection) * _originalJoystickRotation;

            // Each axis lies in -1..1. For example, a rightAngle of -15 with a max of 30 gives x =
            // -0.5.
            _interactionOutput.x = rightAngle / _maxRotationAngle;
            _interactionOutput.y = upAngle / _maxRotationAngle;

            OnClickStay?.Invoke(_interactionOutput);
        }


        public override void OnAttachedToHand(Transform hand)
        {
            if (!enabled)
                return;

            // The hand is stored before base raises OnSelectEnter and OnClickBegin.
            _hand = hand;
            base.OnAttachedToHand(hand);
        }

        public override void OnDetachedFromHand(Transform hand)
        {
            // The hand is cleared first, so the stick stops following even when the component is
            // disabled. The stick stays at its last pose.
            _hand = null;
            IsInHand = false;
            if (!enabled)
                return;

            OnClickEnd?.Invoke(_interactionOutput);
        }

    }

}
