/*
 * Adds or reuses a GrabAndPlaceInteraction, has it generate its helper objects, and then hands the
 * object to the assigned framework initializer. Unlike the other creators, the interaction step
 * here comes before the collider and Rigidbody setup.
 */
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    using Interaction.OpenXR;
    
    [System.Serializable]
    public class GrabAndPlaceInteractableCreator : IInteractableCreator
    {
        [field: SerializeField] public IInteractableFrameworkInitializer VRInteractableFrameworkInitializer { get; set; }
        
        public void InitInteractable(Transform interactable)
        {
            if (!interactable.TryGetComponent(out GrabAndPlaceInteraction interaction))
            {
                interaction = interactable.gameObject.AddComponent<GrabAndPlaceInteraction>();
            }
            interaction.GenerateInteractionHelperObjects();

            VRInteractableFrameworkInitializer.InitInteractable(interactable);
        }
    }
}
