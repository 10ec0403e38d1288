/*
 * Animates a physical button that is pressed by colliders carrying a set tag. A push button tweens
 * down, fires OnClickEnd(0), then tweens back. A toggle button alternates between two poses: going
 * in fires OnClickEnd(1), and coming out passes through a fuller press and fires OnClickEnd(0).
 * _isMoving blocks new contacts from the accepted contact until half a second after the last
 * tween. Clips play at the down and up moments when assigned.
 */
using DG.Tweening;
using UnityEngine;

namespace BrivaTec.Framework.Interaction.OpenXR
{
    public sealed class VrButtonInteraction : BaseVRInteraction
    {
        private enum ButtonType
        {
            PushButton,
            ToggleButton,
        }
        /// <summary>
        /// Toggle state. It flips only when a tween finishes, not at contact.
        /// </summary>
        private bool _isPressed;
        /// <summary>
        /// Set on an accepted contact and cleared by LateAnimCompleted, so presses never overlap.
        /// </summary>
        private bool _isMoving;

        [SerializeField] private Vector3 _startPosition;
        [SerializeField] private Vector3 _endPosition;
        [SerializeField] private ButtonType _buttonType;
        [SerializeField] private string _colliderTag;
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private AudioClip AudioButtonDown;
        [SerializeField] private AudioClip AudioButtonUp;
        [SerializeField] private Vector3 _fullPressPosition;

        /// <summary>
        /// Falls back to this object's own transform so the tweens have a target.
        /// </summary>
        private void Awake()
        {
            if (_targetTransform == null)
                _targetTransform = transform;
        }

        private void OnButtonDown()
        {
            _targetTransform.DOLocalMove(_endPosition, 0.3f)
                .SetEase(Ease.OutSine)
                .OnComplete(() =>
                {
                    _isPressed = true;
                    OnClickEnd?.Invoke(1f);
                    if (AudioButtonDown)
                    {
                        _audioSource.PlayOneShot(AudioButtonDown);
                    }
                    // Pressing a toggle in keeps the lock for 0.3 s of travel plus 0.5 s, 0.8 s in
                    // all.
                    Invoke(nameof(LateAnimCompleted), 0.5f);
                });
        }

        private void OnButtonUp()
        {
            // Releasing a toggle first pushes it further in, to the full-press position. That
            // takes two 0.3 s tweens plus the 0.5 s delay, 1.1 s in all.
            _targetTransform.DOLocalMove(_fullPressPosition, 0.3f)
            .OnComplete(() =>
            {
                _targetTransform.DOLocalMove(_startPosition, 0.3f)
                .SetEase(Ease.OutSine)
                .OnComplete(() =>
                {
                    _isPressed = false;
                    OnClickEnd?.Invoke(0f);
                    if (AudioButtonUp)
                    {
                        _audioSource.PlayOneShot(AudioButtonUp);
                    }
                    Invoke(nameof(LateAnimCompleted), 0.5f);
                });
            });
        }

        private void PushButton()
        {
            _targetTransform.DOLocalMove(_endPosition, 0.3f)
            .OnComplete(() =>
            {
                // A push button reports 0, the same value a toggle reports on release.
                OnClickEnd?.Invoke(0f);
                if (AudioButtonDown)
                {
                    _audioSource.PlayOneShot(AudioButtonDown);
                }
                _targetTransform.DOLocalMove(_startPosition, 0.3f)
                          .SetEase(Ease.OutSine)
                          .OnComplete(() =>
                          {
                              if (AudioButtonUp)
                              {
                                  _audioSource.PlayOneShot(AudioButtonUp);
                              }
                              Invoke(nameof(LateAnimCompleted), 0.5f);
                          });
            });
        }
        private void LateAnimCompleted()
        {
            _isMoving = false;
        }

        /// <summary>
        /// Ignores any contact while _isMoving is set and any contact from a collider without the
        /// tag.
        /// </summary>
        void OnCollisionEnter(Collision other)
        {
            if (_isMoving)
                return;

            if (other.collider.gameObject.CompareTag(_colliderTag))
            {
                _isMoving = true;
                switch (_buttonType)
                {
                    case ButtonType.PushButton:
                        PushButton();
                        break;
                    case ButtonType.ToggleButton:
                        if (_isPressed)
                            OnButtonUp();
                        else
                            OnButtonDown();
                        break;
                }

            }
        }

        /// <summary>
        /// Collapses the start, end and full-press positions onto the current local position, so
        /// the tweens do not move the button until these values change.
        /// </summary>
        private void AutoPressPosition()
        {
            _startPosition = _targetTransform.localPosition;
            _endPosition = _targetTransform.localPosition;
            _fullPressPosition = _targetTransform.localPosition;
        }
    }
}
