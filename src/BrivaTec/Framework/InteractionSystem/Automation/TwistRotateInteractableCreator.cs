/*
 * Runs the framework setup, then makes sure a TwistRotateInteraction from the Interaction
 * namespace is present. No helper objects are generated and no options are set here.
 */
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    public class TwistRotateInteractableCreator : IInteractableCreator
    {
        [field: SerializeField] public IInteractableFrameworkInitializer VRInteractableFrameworkInitializer { get; set; }
        
        public void InitInteractable(Transform interactable)
        {
            VRInteractableFrameworkInitializer.InitInteractable(interactable);
            if (!interactable.TryGetComponent(out Interaction.TwistRotateInteraction interaction))
            {
                interaction = interactable.gameObject.AddComponent<Interaction.TwistRotateInteraction>();
            }
        }
    }
}
