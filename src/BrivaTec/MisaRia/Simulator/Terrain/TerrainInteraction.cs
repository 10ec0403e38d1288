/*
 * Forwards each click-end on this object's RaycastInteractiveItem to InteractionManager.Interact,
 * casting the event argument to a Vector3 hit point; the cast throws if another type arrives.
 */
using BrivaTec.Framework.Interaction;
using BrivaTec.MisaRia.Simulator.Interactions;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Terrain
{
    public class TerrainInteraction : MonoBehaviour
    {
        
        private InteractionManager _interactionManager;
        private void Start()
        {
            _interactionManager = InteractionManager.Instance;
            GetComponent<RaycastInteractiveItem>().OnClickEnd.AddListener((point) => { _interactionManager.Interact((Vector3)point); });
        }
    }
}
