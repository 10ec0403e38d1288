/*
 * Wraps the object this component sits on in a new GameObject named Interactable, placed between
 * that object and its former parent, then passes the wrapper to the assigned interactable creator.
 * The wrapper copies the object's world position and rotation, so after reparenting the object
 * keeps its world pose and sits at local zero position with identity rotation. Example: an object
 * at world (1, 2, 3) turned 90 degrees about Y gets a wrapper at that same pose.
 */
using System;
using Object = System.Object;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Random = System.Random;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    using Interaction.OpenXR;

    public class InteractionCreator : SerializedMonoBehaviour
    {
        [SerializeField] private IInteractableCreator _interactableCreator;
        private IColliderCreator _colliderCreator;
        private Transform _equipmentTransform;
        private Transform _interactableTransform;

        public void CreateInteraction()
        {
            // Returns early when no creator is assigned or a wrapper was already made, so repeated
            // calls add no further layers.
            if (_interactableCreator is null || (_equipmentTransform && _interactableTransform))
            {
                return;
            }
            
            _equipmentTransform = transform.parent;
            _interactableTransform = new GameObject().transform;
            _interactableTransform.gameObject.name = "Interactable";
            
            Transform interactionTransform = _interactableTransform.transform;
            Transform objectToInteractTransform = transform;

            interactionTransform.position = objectToInteractTransform.position;
            interactionTransform.eulerAngles = objectToInteractTransform.eulerAngles;
            
            interactionTransform.parent = _equipmentTransform;
            objectToInteractTransform.parent = interactionTransform;

            _interactableCreator.InitInteractable(_interactableTransform);
        }

        private void DeleteInteraction()
        {
            if(!_equipmentTransform || !_interactableTransform)
            {
                Debug.LogWarning("Interaction is corrupted or doesn't exist");
                return;
            }
        }
    }
}
