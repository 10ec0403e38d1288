/*
 * Contract for forest statistics: species, tree and dead-tree counts, coverage, surface, age, and
 * mean diameter and height measures, each returned as an int or a float.
 */
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public interface IForestInformationProvider
    {
        int GetNumberOfSpecies();

        int GetBigLivingTrees();

        int GetBigDeadTreesHa();

        int GetBigGroundDeadTrees();

        int GetIbpResult();

        float GetTreeCoverage();

        float GetExploitedSurfaceSize();

        int GetAverageTreeAge();

        int GetTreesCount();

        int GetDeadTreesCount();

        float GetTreesDiameterMean();

        float GetTreesHeightOverDiameterMean();

        float GetDominantTreeHeight();

        float GetTreeGroupBasal();

        /// <summary>
        /// Each IBP-prefixed member returns its own integer score, alongside the single value from
        /// GetIbpResult.
        /// </summary>
        int IBPVegetalLayers();

        int IBPMicroHabitats();

        int IBPRockyArea();

        int IBPWaterArea();

        int IBPBigLivingTrees();

        int IBPBigDeadTrees();

        int IBPTreesDiversity();

        int IBPBigGroundTrunk();
    }
}
