/*
 * Turns the position of a hand around _centerPoint into an angle, rotates _targetTransform about
 * one local axis to match, and reports the accumulated rotation. OnAttachedToHand stores the hand.
 * Each Update then expresses the hand offset in the center point's frame, takes two of its
 * components as 2D up and right, and calls Atan2. Full turns are counted by treating a jump of
 * more than 300 degrees between frames as a wrap. Past MinAngle or MaxAngle the reported value is
 * clamped and the target is not rotated. Values go out through OnClickStay while held and
 * OnClickEnd on release, in degrees, radians or turn count.
 */
using UnityEngine;
using BrivaTec.Framework.Interaction.OpenXR;

namespace BrivaTec.Framework.Interaction
{
    public class RotateAroundPointInteraction : BaseVRInteraction
    {
        [SerializeField] private Transform _centerPoint;
        /// <summary>
        /// Only X, Y and Z are valid for the spin axis; any other Axe value makes Update throw
        /// NotSupportedException.
        /// </summary>
        [SerializeField] private Axe _rotationAxe;
        /// <summary>
        /// The Optional values pick the negated X, Y or Z component of the hand offset, which
        /// reverses that direction.
        /// </summary>
        [SerializeField] private Axe _centerPointUpAxe;
        [SerializeField] private Axe _centerPointRightAxe;

        [SerializeField] private RotationReturnUnit _rotationReturnUnit;

        [SerializeField] private bool _inverseAngle = false;

        /// <summary>
        /// Shifts negative Atan2 results into 0..360, so the wrap between frames happens at the
        /// 0/360 boundary instead of at ±180.
        /// </summary>
        [SerializeField] private bool _add360ToAngle = true;

        [field: SerializeField] public float MinAngle { get; set; } = float.MinValue;

        [field: SerializeField] public float MaxAngle { get; set; } = float.MaxValue;

        private Transform _hand;
        /// <summary>
        /// _turnCount counts detected wraps, and _previousAngle holds last frame's shifted angle
        /// for the wrap test.
        /// </summary>
        private float _turnCount;
        private float _previousAngle;
        private Quaternion _startLocalRotation;
        public float TotalRotation { get; set; }
        public Transform CenterPoint { get => _centerPoint; set => _centerPoint = value; }

        private void Start()
        {
            _startLocalRotation = _targetTransform.localRotation;
        }
        private void Update()
        {
            if (_hand)
            {
                Vector3 diff = _hand.position - CenterPoint.position;
                Vector3 centerPointReferenceDiff = CenterPoint.InverseTransformDirection(diff); // transform vector to the CenterPoint object rotation frame of reference

                Vector2 diff2d = Vector2.zero;
                switch (_centerPointUpAxe)
                {
                    case Axe.X:
                        diff2d.y = centerPointReferenceDiff.x;
                        break;
                    case Axe.Y:
                        diff2d.y = centerPointReferenceDiff.y;
                        break;
                    case Axe.Z:
                        diff2d.y = centerPointReferenceDiff.z;
                        break;
                    case Axe.OptionalAxe1:
                        diff2d.y = -centerPointReferenceDiff.x;
                        break;
                    case Axe.OptionalAxe2:
                        diff2d.y = -centerPointReferenceDiff.y;
                        break;
                    case Axe.OptionalAxe3:
                        diff2d.y = -centerPointReferenceDiff.z;
                        break;
                    default:
                        throw new System.NotSupportedException();
                }
                switch (_centerPointRightAxe)
                {
                    case Axe.X:
                        diff2d.x = centerPointReferenceDiff.x;
                        break;
                    case Axe.Y:
                        diff2d.x = centerPointReferenceDiff.y;
                        break;
                    case Axe.Z:
                        diff2d.x = centerPointReferenceDiff.z;
                        break;
                    case Axe.OptionalAxe1:
                        diff2d.x = -centerPointReferenceDiff.x;
                        break;
                    case Axe.OptionalAxe2:
                        diff2d.x = -centerPointReferenceDiff.y;
                        break;
                    case Axe.OptionalAxe3:
                        diff2d.x = -centerPointReferenceDiff.z;
                        break;
                    default:
                        throw new System.NotSupportedException();
                }
                // Example: an offset with up 1 and right 0 gives 90; up -0.01 and right -1 gives
                // about -179.4, which is stored as about 180.6 when _add360ToAngle is set.
                float angle = Mathf.Atan2(diff2d.y, diff2d.x) * Mathf.Rad2Deg;
                if (_inverseAngle) angle *= -1;
                float storedAngle = _add360ToAngle && angle < 0 ? angle + 360 : angle;
                // Example: a previous angle of 350 and a new one of 5 give 345 > 300, so one turn
                // is added; from 5 to 350 gives -345, so one is removed. Any real change of more
                // than 300 degrees in a single frame is also read as a wrap.
                float newTurnCount = _turnCount + (_previousAngle - storedAngle > 300 ? 1 : _previousAngle - storedAngle < -300 ? -1 : 0);
                // Example: 1 turn and a stored angle of 30 give 390.
                float newTotalRotation = newTurnCount * 360 + storedAngle;

                // Out of range, the target keeps last frame's rotation and the reported value
                // sticks at the limit. The turn count and previous angle still advance, so
                // tracking stays consistent when the hand comes back into range.
                if (newTotalRotation < MinAngle)
                {
                    TotalRotation = MinAngle;
                    _turnCount = newTurnCount;
                    _previousAngle = storedAngle;
                    switch (_rotationReturnUnit)
                    {
                        case RotationReturnUnit.Degree:
                            OnClickStay?.Invoke(TotalRotation);
                            break;
                        case RotationReturnUnit.Radiant:
                            OnClickStay?.Invoke(TotalRotation * Mathf.Deg2Rad);
                            break;
                        case RotationReturnUnit.Turn:
                            // In Turn mode the value is the whole-number count of wraps, not a
                            // fraction of a turn.
                            OnClickStay?.Invoke(_turnCount);
                            break;
                        default:
                            break;
                    }
                    return;
                }
                if (newTotalRotation > MaxAngle)
                {
                    TotalRotation = MaxAngle;
                    _turnCount = newTurnCount;
                    _previousAngle = storedAngle;
                    switch (_rotationReturnUnit)
                    {
                        case RotationReturnUnit.Degree:
                            OnClickStay?.Invoke(TotalRotation);
                            break;
                        case RotationReturnUnit.Radiant:
                            OnClickStay?.Invoke(TotalRotation * Mathf.Deg2Rad);
                            break;
                        case RotationReturnUnit.Turn:
                            OnClickStay?.Invoke(_turnCount);
                            break;
                        default:
                            break;
                    }
                    return;
                }


                // The rotation is set absolutely from the unshifted angle (inverted if asked),
                // replacing whatever local rotation the target had.
                switch (_rotationAxe)
                {
                    case Axe.X:
                        _targetTransform.localRotation = Quaternion.AngleAxis(angle, Vector3.right);
                        break;
                    case Axe.Y:
                        _targetTransform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
                        break;
                    case Axe.Z:
                        _targetTransform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                        break;
                    default:
                        throw new System.NotSupportedException();
                }


                // Repeats the same shift and wrap test on the same angle, so _turnCount and
                // TotalRotation end up equal to newTurnCount and newTotalRotation.
                if (_add360ToAngle)
                {
                    angle = angle < 0 ? angle + 360 : angle;
                }

                if (_previousAngle - angle > 300)
                {
                    _turnCount += 1;
                }
                else if (_previousAngle - angle < -300)
                {
                    _turnCount -= 1;
                }

                _previousAngle = angle;
                TotalRotation = _turnCount * 360 + angle;

                switch (_rotationReturnUnit)
                {
                    case RotationReturnUnit.Degree:
                        OnClickStay?.Invoke(TotalRotation);
                        break;
                    case RotationReturnUnit.Radiant:
                        OnClickStay?.Invoke(TotalRotation * Mathf.Deg2Rad);
                        break;
                    case RotationReturnUnit.Turn:
                        OnClickStay?.Invoke(_turnCount);
                        break;
                    default:
                        break;
                }
            }
        }

        public override void OnAttachedToHand(Transform hand)
        {
            // While the component is disabled the hand is not stored, so Update does nothing.
            if (!enabled)
                return;

            base.OnAttachedToHand(hand);
            _startLocalRotation = transform.localRotation;
            _hand = hand;
         }

        public override void OnDetachedFromHand(Transform hand)
        {
            // The hand is cleared and IsInHand reset even when the component is disabled; only the
            // final event is skipped.
            _hand = null;
            IsInHand = false;
            if (!enabled)
                return;


            switch (_rotationReturnUnit)
            {
                case RotationReturnUnit.Degree:
                    OnClickEnd?.Invoke(TotalRotation);
                    break;
                case RotationReturnUnit.Radiant:
                    OnClickEnd?.Invoke(TotalRotation * Mathf.Deg2Rad);
                    break;
                case RotationReturnUnit.Turn:
                    OnClickEnd?.Invoke(_turnCount);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Leaves the target's rotation as it is. Because the next Update compares against 0, a
        /// shifted angle of 310 then counts as -1 turn, giving a total of -50.
        /// </summary>
        public void ResetTurns()
        {
            _previousAngle = 0;
            _turnCount = 0;
            TotalRotation = 0;
        }

        /// <summary>
        /// Only affects values raised after the change; TotalRotation itself is always kept in
        /// degrees.
        /// </summary>
        public void ChangeToDeg()
        {
            _rotationReturnUnit = RotationReturnUnit.Degree;
        }

        public void ChangeToTurn()
        {
            _rotationReturnUnit = RotationReturnUnit.Turn;
        }

        public void SetStartAngleValue(float value)
        {

        }

        private enum RotationDirection
        {
            Both = 0,
            Positive = 1,
            Negative = 2,
        }
    }
}
