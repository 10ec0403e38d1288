using BrivaTec.Framework.Interaction.OpenXR;
using BrivaTec.Framework.InteractionSystem;
using UnityEngine;

namespace MisaRia.Example
{
    /// <summary>
    /// The caller's side of a VR interaction, where the XR toolkit's interactable would be: it hands the
    /// interaction the hover, grab and release of a hand, and carries a grabbed object with the hand.
    /// </summary>
    public class XrInteractableWrapper : IInteractableFrameworkWrapper
    {
        private BaseVRInteraction _interaction;
        private Transform _parentBeforeGrab;

        public void InitEvents(BaseVRInteraction baseVRInteraction) => _interaction = baseVRInteraction;

        public void ActivateInteractable() => _interaction.enabled = true;

        public void DeactivateInteractable() => _interaction.enabled = false;

        public void ReleaseInteractable()
        {
        }

        public void UpdateInteractable()
        {
        }

        public void HoverBegin(Transform hand) => _interaction.OnHandHoverBegin(hand);

        public void HoverEnd(Transform hand) => _interaction.OnHandHoverEnd(hand);

        public void Grab(Transform hand, bool carry)
        {
            if (carry)
            {
                _parentBeforeGrab = _interaction.transform.parent;
                _interaction.transform.SetParent(hand, true);
            }
            _interaction.OnAttachedToHand(hand);
        }

        public void Release(Transform hand)
        {
            if (_interaction.transform.parent == hand)
            {
                _interaction.transform.SetParent(_parentBeforeGrab, true);
            }
            _interaction.OnDetachedFromHand(hand);
        }
    }
}
