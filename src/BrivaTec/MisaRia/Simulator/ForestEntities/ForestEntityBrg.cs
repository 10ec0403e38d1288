/*
 * Draws forest entities through batch renderers grouped by species name and variation index. Awake
 * gathers every renderer into one culling list. Init puts each entity's mesh transform into the
 * renderer for its species and variation, keyed by entity Id, then initialises every renderer.
 * Culling type and highlight colour are then changed on those renderers by species, variation and
 * Id.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Trees;
using BrivaTec.MisaRia.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace BrivaTec.MisaRia.Simulator.ForestEntities
{
    public class ForestEntityBrg : SerializedMonoBehaviour
    {
        [field: Tooltip("Dictionary of each entity species and a list of all variation renderers")]
        [field: SerializeField]
        public Dictionary<string, List<UrpLitBRG>> ForestEntityBrgs { get; set; }
        public CullingType CurrentCullingType { get; private set; }
        
        private bool _isInit;
        private List<ICullingActivator> _cullingActivators = new List<ICullingActivator>();

        
        /// <summary>
        /// The culling list is built once from the serialized dictionary; renderers added to it
        /// later do not receive culling changes.
        /// </summary>
        private void Awake()
        {
            foreach (var brgList in ForestEntityBrgs.Values)
            {
                foreach (var brg in brgList)
                {
                    _cullingActivators.Add(brg);
                }
            }
        }

        public void SetCullingType(CullingType cullingType)
        {
            foreach (var cullingActivator in _cullingActivators)
            {
                cullingActivator.CullingType = cullingType;
            }
            
            CurrentCullingType = cullingType;
        }

        public void Init(List<IForestEntity> forestEntities)
        {
            // Calling Init again clears the old transforms first, so reloading does not stack up
            // entities.
            if (_isInit)
            {
                ClearData();
            }

            foreach (var forestEntity in forestEntities)
            {
                var variationIndex = forestEntity.VariationIndex;
                // Only the first MeshRenderer under the entity is registered, so each entity is
                // drawn by a single renderer slot.
                var rendererTransform = forestEntity.GameObject.GetComponentInChildren<MeshRenderer>().transform;
                // An unknown species name throws KeyNotFoundException, and a variation index past
                // the end of the species list throws ArgumentOutOfRangeException.
                ForestEntityBrgs[forestEntity.Data.SpeciesName][variationIndex].AddTransform(rendererTransform, forestEntity.Data.Id);
            }

            foreach (var speciesName in ForestEntityBrgs.Keys)
            {
                foreach (var brg in ForestEntityBrgs[speciesName])
                {
                    brg.Init(); // init only after added all tree transforms
                }
            }
            
            // Each Init sets culling back to Frustum, so a culling type set earlier, such as All
            // from the filters, does not carry over a reload.
            SetCullingType(CullingType.Frustum);
            
            _isInit = true;
        }

        private void ClearData()
        {
            foreach (var brgList in ForestEntityBrgs)
            {
                brgList.Value.ForEach(brg => brg.ClearTransforms());
            }
        }

        private void OnDestroy()
        {
            // Transforms are cleared before each renderer is destroyed.
            ClearData();
            
            foreach (var brgList in ForestEntityBrgs.Values)
            {
                brgList.ForEach(brg => brg.Destroy());
            }
        }

        public void Highlight(IForestEntityData forestEntity, Color color)
        {
            // The renderer is found from the data's VariationIndex, which must match the one used
            // when the entity was registered.
            ForestEntityBrgs[forestEntity.SpeciesName][forestEntity.VariationIndex].SetEmissionColorInstance(forestEntity.Id, color);
        }

        public void DeHighlight(IForestEntityData forestEntity)
        {
            // Black emission is used as the "no highlight" colour.
            Highlight(forestEntity, Color.black);
        }
    }
}
