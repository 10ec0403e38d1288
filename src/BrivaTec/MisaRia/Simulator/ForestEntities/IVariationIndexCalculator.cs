using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.ForestEntities
{
    /// <summary>
    /// Interface to create class who calculate a variation index. A variation index is used to
    /// delimit which prefab's variation to chose between X variations.
    /// </summary>
    public interface IVariationIndexCalculator
    {
        /// <summary>
        /// Chooses which prefab variation to use for the given data, bounded by maxIndex.
        /// </summary>
        int CalculateVariationIndex(IForestEntityData forestEntityData, int maxIndex);
    }
}
