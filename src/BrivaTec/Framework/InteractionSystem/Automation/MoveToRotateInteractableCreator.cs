/*
 * Applies the shared framework setup, then makes sure a MoveToRotateInteraction is present and has
 * it build its helper objects. It turns on UseTransformDirectly last, after helper generation.
 */
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    using Interaction.OpenXR;
    
    public class MoveToRotateInteractableCreator : IInteractableCreator
    {
        [field: SerializeField] public IInteractableFrameworkInitializer VRInteractableFrameworkInitializer { get; set; }
        
        public void InitInteractable(Transform interactable)
        {
            VRInteractableFrameworkInitializer.InitInteractable(interactable);
            
            if (!interactable.TryGetComponent(out MoveToRotateInteraction interaction))
            {
                interaction = interactable.gameObject.AddComponent<MoveToRotateInteraction>();
            }
            interaction.GenerateInteractionHelperObjects();
            interaction.UseTransformDirectly = true;
        }
    }
}
