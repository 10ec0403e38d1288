/*
 * Slides an object along the line between the base class's start and end positions, following the
 * attached hand. On each frame with a hand, the hand's position is projected onto that line to
 * give a fraction clamped to 0..1. The object is then placed at that fraction, shifted by _offSet,
 * and the fraction is sent through OnClickStay. Detaching sends the final fraction through
 * OnClickEnd.
 */
namespace BrivaTec.Framework.Interaction.OpenXR
{
    using UnityEngine;

    public sealed class MoveInteraction : BaseInteractionWithStartEndTransforms
    {
        [Tooltip("Off set on start and end limit transform")]
        [SerializeField] private Vector3 _offSet;

        [Tooltip("Off set between object pivot and hand")]
        [SerializeField] private Vector3 _handPivotOffSet;

        private float _lerpValue;

        [SerializeField] private Transform _hand;

        public bool UseTransformDirectly { get => _useTransfromsDirectly; set => _useTransfromsDirectly = value; }

        protected override void Update()
        {
            base.Update();

            if (_hand)
            {
                HandAttachedUpdate(_hand);
            }
        }

        private void HandAttachedUpdate(Transform hand)
        {
            if (enabled)
            {
                // The clamp stops the object at either end when the hand moves past it.
                _lerpValue = Mathf.Clamp01(CalculateLinearMapping(hand.transform));

                transform.position = Vector3.Lerp(_startPosition + _offSet, _endPosition + _offSet, _lerpValue);

                OnClickStay?.Invoke(_lerpValue);
            }
        }

        public override void OnAttachedToHand(Transform hand)
        {
            // The base attach is not called, so IsInHand, OnSelectEnter and OnClickBegin are not
            // raised here.
            if (enabled)
                _hand = hand;
        }

        private float CalculateLinearMapping(Transform updateTransform)
        {
            Vector3 direction = _endPosition - _startPosition;
            float length = direction.magnitude;
            direction.Normalize();

            Vector3 displacement = updateTransform.position - (_startPosition + _handPivotOffSet);
            // Projected length divided by segment length. For example, with start at the origin,
            // end at (0,0,2) and a hand at (0,0,1.5) after the pivot offset, the result is 0.75.
            return Vector3.Dot(displacement, direction) / length; // range 0-1
        }

        public override void OnDetachedFromHand(Transform hand)
        {
            _hand = null;
            if (enabled)
            {
                OnClickEnd?.Invoke(_lerpValue);
            }
        }

    }

}
