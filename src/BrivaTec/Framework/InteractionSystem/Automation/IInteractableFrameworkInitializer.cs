/*
 * Contract for the shared collider and physics setup of an interactable.
 */
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    public interface IInteractableFrameworkInitializer
    {
        public void InitInteractable(Transform interactable);
    }
}
