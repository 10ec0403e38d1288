// Stand-in for DOTween (DG.Tweening): a tween moves its target from where it is at its first update
// to the end value over its duration in the frame loop (game time, with its ease), then calls OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only these two eases exist here, and a tween without SetEase uses OutQuad, as in DOTween,
    /// whose Ease has many more.
    /// </summary>
    public enum Ease
    {
        OutQuad,
        OutSine
    }

    public delegate void TweenCallback();

    public class Tweener
    {
        private static readonly List<Tweener> _active = new List<Tweener>();
        private readonly Transform _target;
        private readonly Vector3 _end;
        private readonly float _duration;
        private Ease _ease = Ease.OutQuad;
        private TweenCallback _onComplete;
        private Vector3 _start;
        private float _elapsed = -1f;

        static Tweener()
        {
            EngineLoop.PreUpdate += UpdateAll;
        }

        internal Tweener(Transform target, Vector3 end, float duration)
        {
            _target = target;
            _end = end;
            _duration = duration;
            _active.Add(this);
        }

        public Tweener SetEase(Ease ease)
        {
            _ease = ease;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            _onComplete = action;
            return this;
        }

        private static void UpdateAll()
        {
            foreach (var tween in _active.ToArray())
            {
                tween.Update();
            }
        }

        private void Update()
        {
            if (!_target)
            {
                _active.Remove(this);
                return;
            }
            if (_elapsed < 0f)
            {
                _start = _target.localPosition;
                _elapsed = 0f;
            }
            _elapsed += Time.deltaTime;
            float t = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
            float eased = _ease == Ease.OutSine ? Mathf.Sin(t * Mathf.PI / 2f) : 1f - (1f - t) * (1f - t);
            _target.localPosition = Vector3.Lerp(_start, _end, eased);
            if (t < 1f)
            {
                return;
            }
            _active.Remove(this);
            try
            {
                _onComplete?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// DOTween's DOLocalMove also takes an optional snapping flag, absent here.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => new Tweener(target, endValue, duration);
    }
}
