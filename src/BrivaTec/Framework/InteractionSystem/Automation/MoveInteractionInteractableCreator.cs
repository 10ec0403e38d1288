/*
 * Runs the framework setup first, then adds or reuses a MoveInteraction and has it generate its
 * helper objects. UseTransformDirectly is set to true only after the helpers have been generated.
 */
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    using Interaction.OpenXR;
    
    public class MoveInteractionInteractableCreator : IInteractableCreator
    {
        [field: SerializeField] public IInteractableFrameworkInitializer VRInteractableFrameworkInitializer { get; set; }
        
        public void InitInteractable(Transform interactable)
        {
            VRInteractableFrameworkInitializer.InitInteractable(interactable);

            if (!interactable.TryGetComponent(out MoveInteraction interaction))
            {
                interaction = interactable.gameObject.AddComponent<MoveInteraction>();
            }
            interaction.GenerateInteractionHelperObjects();
            interaction.UseTransformDirectly = true;
        }
    }
}
