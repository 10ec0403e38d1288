/*
 * Contract for adding colliders to an interactable, optionally across its hierarchy, and returning
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    public interface IColliderCreator
    {
        public List<Collider> InitColliders(Transform interaction, bool includeChildren);
    }
}
