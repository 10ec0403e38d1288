/*
 * Declares activate, deactivate, release and update calls for an interactable, plus InitEvents,
 * which is given a BaseVRInteraction.
 */
using BrivaTec.Framework.Interaction.OpenXR;
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem
{
    public interface IInteractableFrameworkWrapper
    {
        public void ActivateInteractable();
        public void DeactivateInteractable();
        public void ReleaseInteractable();
        public void UpdateInteractable();

        public void InitEvents(BaseVRInteraction baseVRInteraction);
    }
}
