/*
 * Turns the transform by an angle about a local axis, spread over a duration and driven by Update
 * once Init and Play have been called. Each frame rotates by the growth of the completed fraction,
 * so the steps add up to exactly the angle. It then raises OnComplete and removes only this
 * component.
 */
using System;
using UnityEngine;

namespace BrivaTec.Framework.Interaction
{
    /// <summary>
    /// Rotates its transform by an angle around a local axis over a time, then removes itself.
    /// </summary>
    public class TransformRotator : MonoBehaviour
    {
        private float _angle;
        private Vector3 _axis;
        private float _duration;
        private float _elapsedTime;
        private bool _isPlaying;

        public Action OnComplete { get; set; }
        public Action OnUpdate { get; set; }

        public void Init(float angle, Vector3 axis, float duration)
        {
            _angle = angle;
            _axis = axis;
            _duration = duration;
        }

        public void Play()
        {
            _isPlaying = true;
        }

        /// <summary>
        /// The part of the rotation done, from 0 to 1.
        /// </summary>
        public float ElapsedDirectionalPercentage()
        {
            // With a duration of zero or less, the first frame with any elapsed time counts as
            // done, so the whole angle is applied in one step.
            return _duration > 0 ? Mathf.Clamp01(_elapsedTime / _duration) : _elapsedTime > 0 ? 1 : 0;
        }

        private void Update()
        {
            if (!_isPlaying)
            {
                return;
            }

            float previousPercentage = ElapsedDirectionalPercentage();
            _elapsedTime += Time.deltaTime;
            // Rotating by the change in fraction keeps the total exact. For example, with angle 90
            // and duration 2, a 0.5 s frame moves the fraction from 0 to 0.25, which gives 22.5
            // degrees. Clamping at 1 stops the last frame from overshooting.
            transform.Rotate(_axis, _angle * (ElapsedDirectionalPercentage() - previousPercentage));
            OnUpdate?.Invoke();

            if (ElapsedDirectionalPercentage() >= 1)
            {
                _isPlaying = false;
                OnComplete?.Invoke();
                Destroy(this);
            }
        }
    }
}
