/*
 * Asset made in the editor, holding the physics flags that UniversalFrameworkInitializer copies
 * onto an interactable's colliders and Rigidbody.
 */
using UnityEngine;

namespace BrivaTec.Framework.InteractionSystem.Automation
{
    [CreateAssetMenu(fileName = "UniversalProperties", menuName = "EvlatiaFramework/Interaction/UniversalProperties", order = 1)]
    public class UniversalProperties : ScriptableObject
    {
        public bool IsKinematic;
        public bool UseGravity;
        public bool IsConvex;
        public bool IsTrigger;
    }
}
