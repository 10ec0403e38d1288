/*
 * Answers forest statistics by forwarding each call to EdenParcelManager or EdenInterface, with no
 * caching, so each value reflects the native state at the moment of the call. Counts of group
 * members come from EdenInterface.GroupSize on the relevant native group. The remaining figures
 * come straight from EdenParcelManager's own counters and indices.
 */
using BrivaTec.Framework.Core;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Simulator.Trees;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestInformationProvider : IForestInformationProvider
    {
        public int GetNumberOfSpecies()
        {
            return EdenInterface.GroupSize(EdenParcelManager.TreeCatalog());
        }

        public int GetBigLivingTrees()
        {
            // Returns an absolute count, unlike GetBigDeadTreesHa, which divides by the area.
            return  EdenParcelManager.countStandingLivingTree();
        }

        public int GetBigDeadTreesHa()
        {
            // Divides the standing dead tree count by the plot's hectare count and converts the
            // result to int, dropping any fraction. For example, 7 trees over 2 hectares gives 3.
            return (int)(EdenParcelManager.countStandingDeadTree() / EdenParcelManager.countHa());
        }

        public int GetBigGroundDeadTrees()
        {
            return EdenInterface.GroupSize(EdenParcelManager.GroundTrunkGroup());
        }

        public int IBPVegetalLayers()
        {
            return EdenParcelManager.IBPVegatalLayers();
        }

        public int IBPMicroHabitats()
        {
            return EdenParcelManager.IBPMicroHabitats();
        }

        public int IBPRockyArea()
        {
            return EdenParcelManager.IBPRockyArea();
        }

        public int IBPWaterArea()
        {
            return EdenParcelManager.IBPWaterArea();
        }

        public int IBPBigLivingTrees()
        {
            return EdenParcelManager.IBPBigLivingTrees();
        }

        public int IBPBigDeadTrees()
        {
            return EdenParcelManager.IBPBigDeadTrees();
        }

        public int IBPTreesDiversity()
        {
            return EdenParcelManager.IBPTreesDiversity();
        }

        public int GetIbpResult()
        {
            return EdenParcelManager.IBPGlobal();
        }

        public float GetTreeCoverage()
        {
            return EdenParcelManager.Covering();
        }

        public float GetExploitedSurfaceSize()
        {
            return EdenParcelManager.UsableArea();
        }

        public float GetTreeGroupBasal()
        {
            return EdenParcelManager.BasalAreaPerHa();
        }

        /// <summary>
        /// Passes the same arguments, 1.3f and 0, as GetTreesDiameterMean and
        /// GetTreesHeightOverDiameterMean. The average age is truncated to int here.
        /// </summary>
        public int GetAverageTreeAge()
        {
            return (int)EdenParcelManager.computeAverageTreeAge(1.3f, 0);
        }

        public int GetTreesCount()
        {
            return EdenInterface.GroupSize(EdenParcelManager.TreeGroup());
        }

        public int GetDeadTreesCount()
        {
            // This is the same count that GetBigDeadTreesHa divides by the area.
            return EdenParcelManager.countStandingDeadTree();
        }

        public float GetTreesDiameterMean()
        {
            return EdenParcelManager.computeAverageTreeDiameter(1.3f, 0);
        }

        public float GetTreesHeightOverDiameterMean()
        {
            return EdenParcelManager.computeAverageTreeHeightOnDiameter(1.3f, 0);
        }

        public float GetDominantTreeHeight()
        {
            return EdenParcelManager.CanopyHeight();
        }

        public int IBPBigGroundTrunk()
        {
            return EdenParcelManager.IBPBigGroundTrunk();
        }
    }
}
