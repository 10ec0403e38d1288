/*
 * Counts pump strokes of a lever. While a hand is attached, the hand's projection onto the
 * start-to-end line gives a clamped 0..1 value. That value rotates this object between its start
 * and end rotations and is checked against two thresholds. Crossing the upper threshold after
 * being down adds one, and crossing the lower one after being up adds one, so a full down-up-down
 * stroke adds two. Each frame and on detach, the count rather than the lever position is sent
 * through OnClickStay and OnClickEnd.
 */
using DG.Tweening;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.Interaction.OpenXR
{
    public sealed class PumpInteraction : BaseInteractionWithStartEndTransforms
    {
        private float _lastLerpValue;
        private float _lerpValue;

        private Transform _hand;
        /// <summary>
        /// Never reset in this class, so counts keep adding up across separate grabs.
        /// </summary>
        private float _pumpCount;

        [Tooltip("The lerp value at which the lever is considered down and the pump counter will increase")]
        [SerializeField] private float _minPositionLerpValue;
        [Tooltip("The lerp value at which the lever is considered up and the pump counter will increase")]
        [SerializeField] private float _maxPositionLerpValue;

        /// <summary>
        /// Records which threshold was crossed last. Each count needs a crossing of the other
        /// threshold, so jitter around one threshold cannot count twice.
        /// </summary>
        private bool _lastPumpIsUp;

        protected override void Update()
        {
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


            // With min 0.2 and max 0.8, moving from 0.5 to 0.85 counts once and sets the flag to
            // up. Returning to 0.1 then counts again and sets it to down.
            if(!_lastPumpIsUp && _lerpValue >= _maxPositionLerpValue && _lastLerpValue < _maxPositionLerpValue)
            {
                _pumpCount++;
                _lastPumpIsUp = true;
            }

            if(_lastPumpIsUp && _lerpValue <= _minPositionLerpValue && _lastLerpValue > _minPositionLerpValue)
            {
                _pumpCount++;
                _lastPumpIsUp = false;
            }

            _lastLerpValue = _lerpValue;


            if (_useLocalRotation)
                transform.localRotation = Quaternion.Lerp(_startRotation, _endRotation, _lerpValue);
            else
                transform.rotation = Quaternion.Lerp(_startRotation, _endRotation, _lerpValue);
            OnClickStay?.Invoke(_pumpCount);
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
            OnClickEnd?.Invoke(_pumpCount);
        }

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
