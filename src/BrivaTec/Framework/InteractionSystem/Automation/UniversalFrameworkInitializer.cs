/*
 * Gives an interactable colliders across its whole hierarchy and a Rigidbody on its root. It then
 * applies the trigger, convex, kinematic and gravity flags from a UniversalProperties asset, which
 * must be assigned.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    public class UniversalFrameworkInitializer : IInteractableFrameworkInitializer
    {
        [SerializeField] private UniversalProperties _universalProperties;
        
        public void InitInteractable(Transform interactable)
        {
            ColliderCreator colliderCreator = new ColliderCreator();
            
            foreach (Collider collider in colliderCreator.InitColliders(interactable, true))
            {
                // Overrides the convex value set by the collider creator, so a false IsConvex
                // leaves the new mesh colliders concave.
                collider.isTrigger = _universalProperties.IsTrigger;
                if (collider is MeshCollider mC)
                {
                    mC.convex = _universalProperties.IsConvex;
                }
            }

            if (!interactable.TryGetComponent(out Rigidbody rb))
            {
                rb = interactable.gameObject.AddComponent<Rigidbody>();
            }

            rb.isKinematic = _universalProperties.IsKinematic;
            rb.useGravity = _universalProperties.UseGravity;
        }
    }
}
