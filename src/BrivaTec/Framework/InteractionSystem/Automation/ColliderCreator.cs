/*
 * Makes sure each renderer of an interactable has a collider, and records those colliders on an
 * InteractionColliderManager placed on the interactable's root object. InitColliders looks either
 * at the root's own renderer or at the active renderers across its hierarchy. It reuses any
 * collider already there and adds a convex MeshCollider where there is none. Each collider is
 * appended to the manager's list once, and the list returned is the manager's stored list, so
 * later changes to it show up on the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Random = System.Random;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    public class ColliderCreator : IColliderCreator
    {
        /// <summary>
        /// Throws when the chosen scope has no renderer, before any component is added. Example: a
        /// root with a renderer and two child renderers, one of them carrying a BoxCollider, with
        /// includeChildren true, yields three colliders: the box kept as it is and two new convex
        /// MeshColliders. Calling again adds nothing, since Contains skips colliders already
        /// listed.
        /// </summary>
        public List<Collider> InitColliders(Transform interaction, bool includeChildren)
        {
            if (!includeChildren)
            {
                Renderer renderer = interaction.GetComponent<Renderer>();
                if (renderer)
                {
                    if (!interaction.gameObject.TryGetComponent(out InteractionColliderManager interactionColliderManager))
                    {
                        interactionColliderManager = interaction.gameObject.AddComponent<InteractionColliderManager>();
                    }
                    // Only the first collider on the renderer's object is taken; an existing
                    // collider that is not a MeshCollider is kept unchanged and not made convex.
                    if (!renderer.TryGetComponent(out Collider c))
                    {
                        c = renderer.gameObject.AddComponent<MeshCollider>();
                    }

                    if (c is MeshCollider mC)
                    {
                        mC.convex = true;
                    }
                    
                    // The list can be null on a newly added manager, so it is created here before
                    // the Contains check.
                    interactionColliderManager.Colliders ??= new List<Collider>();

                    if (!interactionColliderManager.Colliders.Contains(c))
                    {
                        interactionColliderManager.Colliders.Add(c);
                    }

                    return interactionColliderManager.Colliders;
                }
                else
                {
                    throw new Exception("No renderer on interactable");
                }
            }
            else
            {
                // Includes the root's own renderer and, as GetComponentsInChildren does by
                // default, skips inactive objects.
                Renderer[] renderers = interaction.GetComponentsInChildren<Renderer>();
                if (!renderers.IsNullOrEmpty())
                {
                    if (!interaction.gameObject.TryGetComponent(out InteractionColliderManager interactionColliderManager))
                    {
                        interactionColliderManager = interaction.gameObject.AddComponent<InteractionColliderManager>();
                    }
                    foreach (Renderer renderer in renderers)
                    {
                        if (!renderer.TryGetComponent(out Collider c))
                        {
                            c = renderer.gameObject.AddComponent<MeshCollider>();
                        }
                        if (c is MeshCollider mC)
                        {
                            mC.convex = true;
                        }
                        
                        interactionColliderManager.Colliders ??= new List<Collider>();
                        
                        if (!interactionColliderManager.Colliders.Contains(c))
                        {
                            interactionColliderManager.Colliders.Add(c);
                        }
                    }

                    return interactionColliderManager.Colliders;
                }
                else
                {
                    throw new Exception("No renderers in hierarchy");
                }
            }
        }
    }

    public class InteractionColliderManager : MonoBehaviour
    {
        /// <summary>
        /// Serialized so the gathered list is saved with the object and later calls append to it
        /// rather than start over.
        /// </summary>
        [SerializeField]
        private System.Collections.Generic.List<Collider> _colliders;
        
        public List<Collider> Colliders { 
            get {
                return _colliders;
            }
            set
            {
                _colliders = value;
            }
        }

        private void ActivateAllColliders()
        {
            foreach (Collider childrenCollider in Colliders)
            {
                childrenCollider.enabled = true;
            }
        }

        private void DeactivateAllColliders()
        {
            foreach (Collider childrenCollider in Colliders)
            {
                childrenCollider.enabled = false;
            }
        }

        private void GetColliders()
        {
            // Replaces the whole list with this object's own colliders, dropping any gathered from
            // children or earlier calls.
            Colliders = GetComponents<Collider>().ToList();
        }

        private void GetCollidersInChildren()
        {
            Colliders = GetComponentsInChildren<Collider>().ToList();
        }
    }
}
