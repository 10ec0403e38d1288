/*
 * Scrubs an animation with the hand. While a hand is attached, each frame projects it onto the
 * start-to-end line, clamps the result to 0..1 and plays the named animation at that normalized
 * time on layer 0. Detaching reports the last value through OnClickEnd.
 */
using DG.Tweening;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;

namespace BrivaTec.Framework.Interaction.OpenXR
{
    public sealed class MoveToChangeAnimatorValueInteraction : BaseInteractionWithStartEndTransforms
    {
        [SerializeField] private Animator animatorToPlay;
        [SerializeField] private string _animation;
        [SerializeField] private bool _isReverse;

        private Transform _hand;

        private float _lerpValue;

        /// <summary>
        /// Zero speed keeps the animator from advancing on its own, so the pose changes only
        /// through the Play calls below.
        /// </summary>
        private void Awake() => animatorToPlay.speed = 0f;

        protected override void Update()
        {
            base.Update();
            // base.Update runs every frame here, with or without a hand.
            if (_hand)
                HandAttachedUpdate();
        }
        public override void OnHandHoverEnd(Transform hand)
        {
            if (!enabled)
                return;
            base.OnHandHoverEnd(hand);
        }
        
        public void HandAttachedUpdate()
        {
            if (!enabled)
                return;

            _lerpValue = Mathf.Clamp01(CalculateLinearMapping(_hand.transform));

            // Reverse mode maps 0.25 to 0.75, so the animation runs backwards as the hand nears
            // the end point.
            if (_isReverse)
                animatorToPlay.Play(_animation, 0, -_lerpValue+1);
            else
                animatorToPlay.Play(_animation, 0, _lerpValue);
        }

        public override void OnAttachedToHand(Transform hand)
        {
            if (!enabled)
                return;

            base.OnAttachedToHand(hand);
            _hand = hand;
        }

        public override void OnDetachedFromHand(Transform hand)
        {
            _hand = null;
            IsInHand = false;
            OnClickEnd?.Invoke(_lerpValue);
        }

        /// <summary>
        /// Start (0,0,0), end (0,0,2) and hand (1,0,1) give 1 / 2 = 0.5.
        /// </summary>
        private float CalculateLinearMapping(Transform updateTransform)
        {
            Vector3 direction = _endPosition - _startPosition;
            float length = direction.magnitude;
            direction.Normalize();
            return Vector3.Dot(updateTransform.position - _startPosition, direction) / length;
        }
    }
}
