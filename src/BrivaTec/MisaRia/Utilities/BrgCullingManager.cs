using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;

namespace BrivaTec.MisaRia.Utilities
{
    /// <summary>
    /// Turns the frustum culling of the forest's BRGs on or off (off when the whole plot is seen from above).
    /// </summary>
    public class BrgCullingManager : MonoBehaviour
    {
        [SerializeField] private TreeTrunkBRG _treeTrunkBrg;
        [SerializeField] private List<ForestEntityBrg> _forestEntityBrgs = new List<ForestEntityBrg>();

        /// <summary>
        /// Culling is frustum when active and none otherwise; the trunk BRG takes the value through
        /// its property, every listed BRG through SetCullingType.
        /// </summary>
        public void SetCullingActive(bool isActive)
        {
            CullingType cullingType = isActive ? CullingType.Frustum : CullingType.None;

            _treeTrunkBrg.CullingType = cullingType;
            foreach (ForestEntityBrg forestEntityBrg in _forestEntityBrgs)
            {
                forestEntityBrg.SetCullingType(cullingType);
            }
        }
    }
}
