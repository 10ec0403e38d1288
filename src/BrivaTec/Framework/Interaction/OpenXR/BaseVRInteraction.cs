/*
 * Base for hand-driven VR interactions. A hand layer calls the hover and attach methods with the
 * hand's Transform, and each one forwards to the matching BaseInteractiveItem event only while the
 * component is enabled. On first enable, InitEvents is called on the wrapper with this item, and
 * _targetTransform falls back to this object's own transform. IsInHand tracks attachment, and the
 * UI-helper methods give defaults that subclasses override.
 */
namespace BrivaTec.Framework.Interaction.OpenXR
{
    using UnityEngine;
    using BrivaTec.Framework.InteractionSystem;

    public abstract class BaseVRInteraction : BaseInteractiveItem, IInteractionUIHelper
    {
        [SerializeField] protected Transform _targetTransform;
        [SerializeField] public IInteractableFrameworkWrapper InteractableFrameworkWrapper;

        public bool IsInHand { get; set; }

        bool _isFirstEnable = true;

        /// <summary>
        /// Activate BaseInteractiveItem.
        /// </summary>
        void OnEnable()
        {
            // Runs only once, so later re-enables don't call InitEvents again.
            if (_isFirstEnable)
            {
                if (InteractableFrameworkWrapper == null)
                {
                    Debug.LogWarning("No InteractableFrameworkWrapper in : " + name);
                }

                // A missing wrapper only logs a warning, and the null-conditional skips the init
                // call.
                InteractableFrameworkWrapper?.InitEvents(this);

                if (_targetTransform == null)
                {
                    _targetTransform = transform;
                }

                _isFirstEnable = false;
            }
        }

        public virtual void OnHandHoverBegin(Transform hand)
        {
            if (enabled)
                OnHoverBegin?.Invoke(hand);
        }

        public virtual void OnHandHoverEnd(Transform hand)
        {
            if (enabled)
                OnHoverEnd?.Invoke(hand);
        }

        public virtual void HandHoverUpdate(Transform hand)
        {
            if (enabled)
            {
                OnHover?.Invoke(hand);
            }
        }

        public virtual void OnAttachedToHand(Transform hand)
        {
            if (enabled)
            {
                // Attaching raises OnSelectEnter before OnClickBegin.
                IsInHand = true;
                OnSelectEnter?.Invoke();
                OnClickBegin?.Invoke(hand);
            }
        }

        public virtual void OnDetachedFromHand(Transform hand)
        {
            // IsInHand is cleared even when the component is disabled, so a detach never leaves
            // the flag set.
            IsInHand = false;
            if (enabled)
                OnClickEnd?.Invoke(hand);
        }

        public virtual void GenerateInteractionHelperObjects()
        {
        }

        public virtual Vector3 GetUIOffset()
        {
            return Vector3.zero;
        }

        public virtual bool ShouldHideUIOnSelectEnter()
        {
            return true;
        }

        public virtual bool ShouldShowUIOnSelectExit()
        {
            return true;
        }
    }

}
