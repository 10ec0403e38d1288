/*
 * Contract for turning a transform into a specific interaction, backed by a shared framework setup
 * step.
 */
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    public interface IInteractableCreator
    {
        public void InitInteractable(Transform interactable);

        public IInteractableFrameworkInitializer VRInteractableFrameworkInitializer { get; set; }
    }
}
