/*
 * Rotates _targetTransform about LocalRotationAxis by how far the attached hand rolls around its
 * own forward direction, checked each physics step. The roll since the last accepted step is added
 * to a per-grab sum, and that sum plus TotalAngle is clamped to MinRotation..MaxRotation. On
 * release the per-grab sum is added into TotalAngle. If auto-rotate passed its threshold, a tween
 * then turns the object on to the next multiple of _autoRotateStepAngle, or back to the previous
 * one, before OnClickEnd. Progress goes out through OnClickStay, scaled for the chosen unit.
 */
using UnityEngine;
using BrivaTec.Framework.Interaction.OpenXR;

namespace BrivaTec.Framework.Interaction
{
    public sealed class TwistRotateInteraction : BaseVRInteraction
    {
        [SerializeField]
        private float _deadzone = 1;

        [field: SerializeField] public float MinRotation { get; set; } = float.MinValue;

        [field: SerializeField] public float MaxRotation { get; set; } = float.MaxValue;

        public Vector3 LocalRotationAxis;
        [SerializeField] private bool InverseAngle;
        [SerializeField] RotationReturnUnit _rotationReturnUnit;

        public bool FirstTime { get; set; } = true;
        public float TotalAngle { get; set; }

        public bool _autoRotate;
        public float _rotateAidThreshold;
        public float _autoRotateStepAngle;
        private bool _isAutoRotateThresholdPassed = false;
        private float _rotationAngleSinceAttachToHand;

        private Transform _hand;
        private Vector3 _previousHandUp;
        private Vector3 _startLocalRotationAxis;

        private void Start()
        {
            // The axis is normalized once here; the original is kept so the first attach can
            // express it relative to the target's rotation at that moment.
            LocalRotationAxis.Normalize();
            _startLocalRotationAxis = LocalRotationAxis;
        }

        private void FixedUpdate()
        {
            CheckForRotation();
        }

        private void CheckForRotation()
        {
            if (_hand != null)
            {
                // The signed angle between the last accepted and the current hand up vector,
                // measured around the hand's forward axis, is the roll since the last counted
                // step.
                float angle = Vector3.SignedAngle(_previousHandUp, _hand.up, _hand.forward) * (InverseAngle ? -1 : 1);

                // _previousHandUp is not updated on skipped steps, so a slow twist builds up until
                // it passes the deadzone and is then counted in full.
                if (Mathf.Abs(angle) < _deadzone)
                {
                    //skip frame, reduces flickering
                    return;
                }
                _previousHandUp = _hand.up;
                _rotationAngleSinceAttachToHand += angle;

                if (_autoRotate)
                {
                    // Only recomputed when _autoRotate is on; otherwise it stays false from
                    // attach, and release ends the interaction without a tween.
                    _isAutoRotateThresholdPassed = Mathf.Abs(_rotationAngleSinceAttachToHand) > _rotateAidThreshold;
                }

                // Removes this step's angle and replaces it with the step that lands exactly on
                // the limit. Example: TotalAngle 80, per-grab 15, step 10, max 100: the sum 105 is
                // too high, so the step becomes 100 - 95 = 5 and per-grab becomes 20.
                if (TotalAngle + _rotationAngleSinceAttachToHand < MinRotation)
                {
                    _rotationAngleSinceAttachToHand -= angle;
                    angle = MinRotation - (TotalAngle + _rotationAngleSinceAttachToHand);
                    _rotationAngleSinceAttachToHand += angle;
                    // At a limit the rotation is set absolutely about the axis instead of being
                    // stepped.
                    _targetTransform.localRotation = Quaternion.AngleAxis(MinRotation, LocalRotationAxis);
                }
                else if (TotalAngle + _rotationAngleSinceAttachToHand > MaxRotation)
                {
                    _rotationAngleSinceAttachToHand -= angle;
                    angle = MaxRotation - (TotalAngle + _rotationAngleSinceAttachToHand);
                    _rotationAngleSinceAttachToHand += angle;
                    _targetTransform.localRotation = Quaternion.AngleAxis(MaxRotation, LocalRotationAxis);
                }
                else
                {
                    _targetTransform.Rotate(LocalRotationAxis, angle);
                }

                switch (_rotationReturnUnit)
                {
                    case RotationReturnUnit.Degree:
                        OnClickStay?.Invoke(TotalAngle + _rotationAngleSinceAttachToHand);
                        break;
                    case RotationReturnUnit.Radiant:
                        OnClickStay?.Invoke((TotalAngle + _rotationAngleSinceAttachToHand) * Mathf.Deg2Rad);
                        break;
                    case RotationReturnUnit.Turn:
                        // Turn mode multiplies the degree total by 0.00278.
                        OnClickStay?.Invoke((TotalAngle + _rotationAngleSinceAttachToHand) * 0.00278f);
                        break;
                    default:
                        break;
                }
            }
        }

        public override void OnAttachedToHand(Transform hand)
        {
            if (!enabled)
                return;

            if (FirstTime)
            {
                FirstTime = false;
                // Runs only on the first attach: the original axis is rotated by the target's
                // local rotation at that moment, and FirstTime then stays false.
                LocalRotationAxis = _targetTransform.localRotation * _startLocalRotationAxis;

            }
            // Seeding the up vector here keeps the first step from including any roll made since
            // the last grab.
            _previousHandUp = hand.up;
            _hand = hand;
            _isAutoRotateThresholdPassed = false;
            base.OnAttachedToHand(hand);
        }

        public override void OnDetachedFromHand(Transform hand)
        {
            _hand = null;
            // The hand is cleared even when the component is disabled, which stops
            // CheckForRotation.
            IsInHand = false;
            if (!enabled)
                return;


            TotalAngle += _rotationAngleSinceAttachToHand;
            if (!_isAutoRotateThresholdPassed)
            {
                EndInteraction();
                return;
            }

            // Example with step 90: TotalAngle 100 with per-grab +40 goes on by 90 - 10 = 80 to
            // 180; TotalAngle 100 with per-grab -40 goes back by 10 to 90. An exact multiple
            // turning the same way goes on by a full step, and a step of 0 makes the modulo NaN.
            bool sameDirection = TotalAngle * _rotationAngleSinceAttachToHand > 0;
            float addedAngle = sameDirection ? _autoRotateStepAngle - Mathf.Abs(TotalAngle) % _autoRotateStepAngle : Mathf.Abs(TotalAngle) % _autoRotateStepAngle;
            addedAngle *= _rotationAngleSinceAttachToHand > 0 ? 1 : -1;
            // The first Collider found in the children is disabled for the tween and enabled again
            // in OnComplete.
            GetComponentInChildren<Collider>().enabled = false;
            // The tween rotates this component's own transform, not _targetTransform, by
            // addedAngle about the original axis, with a duration argument of 0.5.
            TransformRotator rotator = EvlatiaTween.InstantiateTween(transform, addedAngle, _startLocalRotationAxis, 0.5f);
            rotator.OnComplete = () =>
            {
                GetComponentInChildren<Collider>().enabled = true;
                TotalAngle += addedAngle;
                EndInteraction();
            };
            rotator.OnUpdate = () =>
            {
                switch (_rotationReturnUnit)
                {
                    case RotationReturnUnit.Degree:
                        // Intermediate values scale addedAngle by the tween's
                        // ElapsedDirectionalPercentage.
                        OnClickStay?.Invoke(TotalAngle + addedAngle * rotator.ElapsedDirectionalPercentage());
                        break;
                    case RotationReturnUnit.Radiant:
                        OnClickStay?.Invoke((TotalAngle + addedAngle * rotator.ElapsedDirectionalPercentage()) * Mathf.Deg2Rad);
                        break;
                    case RotationReturnUnit.Turn:
                        OnClickStay?.Invoke((TotalAngle + addedAngle * rotator.ElapsedDirectionalPercentage()) * 0.00278f);
                        break;
                    default:
                        break;
                }
            };
            rotator.Play();
        }

        private void EndInteraction()
        {
            // Clears the per-grab sum, so callers must add it into TotalAngle before calling this.
            _rotationAngleSinceAttachToHand = 0;
            switch (_rotationReturnUnit)
            {
                case RotationReturnUnit.Degree:
                    OnClickEnd?.Invoke(TotalAngle);
                    break;
                case RotationReturnUnit.Radiant:
                    OnClickEnd?.Invoke(TotalAngle * Mathf.Deg2Rad);
                    break;
                case RotationReturnUnit.Turn:
                    OnClickEnd?.Invoke(TotalAngle * 0.00278f);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the stored total is cleared; the target's rotation is left as it is.
        /// </summary>
        public void ResetTotalAngle()
        {
            TotalAngle = 0;
        }
    }
}
