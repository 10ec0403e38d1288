/*
 * Turns hand movement along a start-to-end line into a 0..1 value. While a hand is attached, each
 * frame projects the hand onto that line, clamps the result and publishes it through OnClickStay.
 * Detaching publishes the last value through OnClickEnd. Nothing is moved here, so listeners
 * decide what the value changes.
 */
using DG.Tweening;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.Interaction.OpenXR
{
    public sealed class MoveToChangeStateInteraction : BaseInteractionWithStartEndTransforms
    {
        private float _lerpValue;

        private Transform _hand;

        protected override void Update()
        {
            // Unlike the animator variant, base.Update also runs only while a hand is attached.
            if(_hand)
            {
                base.Update();
                HandAttachedUpdate();
            }
        }
        public override void OnHandHoverBegin(Transform hand)
        {
            if (!enabled)
                return;

            base.OnHandHoverBegin(hand);
        }

        public override void OnHandHoverEnd(Transform hand)
        {
            if(enabled)
            {
                base.OnHandHoverEnd(hand);
            }
        }

        public void HandAttachedUpdate()
        {
            if (!enabled)
                return;
            
            _lerpValue = Mathf.Clamp01(CalculateLinearMapping(_hand.transform));
            OnClickStay?.Invoke(_lerpValue);
        }

        public override void OnAttachedToHand(Transform hand)
        {
            if (!enabled)
                return;
            _hand = hand;
            base.OnAttachedToHand(hand);
        }

        public override void OnDetachedFromHand(Transform hand)
        {
            _hand = null;
            IsInHand = false;
            OnClickEnd?.Invoke(_lerpValue);
        }

        /// <summary>
        /// The projection is divided by the segment length. A hand halfway along gives 0.5, and one
        /// beyond the end point gives more than 1 before clamping.
        /// </summary>
        private float CalculateLinearMapping(Transform updateTransform)
        {
            Vector3 displacement = updateTransform.position - _startPosition;
            Vector3 direction = _endPosition - _startPosition;
            float length = direction.magnitude;
            direction.Normalize();
            return Vector3.Dot(displacement, direction) / length;
        }
    }
}
