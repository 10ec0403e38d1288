/*
 * Runs the framework setup, then adds a PumpInteraction unless one exists and has it generate its
 * helper objects. Unlike the move creators, it sets no further options.
 */
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    using Interaction.OpenXR;
    
    public class PumpInteractableCreator : IInteractableCreator
    {
        [field: SerializeField] public IInteractableFrameworkInitializer VRInteractableFrameworkInitializer { get; set; }
        
        public void InitInteractable(Transform interactable)
        {
            VRInteractableFrameworkInitializer.InitInteractable(interactable);

            if (!interactable.TryGetComponent(out PumpInteraction interaction))
            {
                interaction = interactable.gameObject.AddComponent<PumpInteraction>();
            }
            interaction.GenerateInteractionHelperObjects();
        }
    }
}
