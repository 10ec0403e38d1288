/*
 * Keeps running totals for the trees that are currently marked: count, ground surface, volume and
 * summed breast-height diameter, both overall and per land zone. Averages are recomputed on each
 * change. Nothing is rebuilt from scratch, so RemoveTree must only be given trees that were passed
 * to AddTree, since it simply subtracts their values.
 */
using BrivaTec.MisaRia.Simulator.Trees;
using System.Collections.Generic;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class MarkingInfo
    {
        public int MarkedEntitiesCount { get; set; }

        public float TotalSurface { get; set; }

        public float TotalVolume { get; set; }

        public float TotalDiameter { get; set; }

        public float AverageDiameter { get; set; }

        /// <summary>
        /// The constructor seeds every per-zone dictionary with LowLand, Wetland, Mountain and Any
        /// at zero, so the indexer updates in AddTree and RemoveTree find their key; a tree whose
        /// zone has any other value throws KeyNotFoundException.
        /// </summary>
        public Dictionary<EdenTypeTools.LAND_TAG, int> CountByZone { get; set; } = new Dictionary<EdenTypeTools.LAND_TAG, int>();

        public Dictionary<EdenTypeTools.LAND_TAG, float> SurfaceByZone { get; set; } = new Dictionary<EdenTypeTools.LAND_TAG, float>();

        public Dictionary<EdenTypeTools.LAND_TAG, float> VolumeByZone { get; set; } = new Dictionary<EdenTypeTools.LAND_TAG, float>();

        public Dictionary<EdenTypeTools.LAND_TAG, float> DiameterByZone { get; set; } = new Dictionary<EdenTypeTools.LAND_TAG, float>();

        public Dictionary<EdenTypeTools.LAND_TAG, float> AverageDiameterByZone { get; set; } = new Dictionary<EdenTypeTools.LAND_TAG, float>();

        public MarkingInfo()
        {
            CountByZone.Add(EdenTypeTools.LAND_TAG.LowLand, 0);
            CountByZone.Add(EdenTypeTools.LAND_TAG.Wetland, 0);
            CountByZone.Add(EdenTypeTools.LAND_TAG.Mountain, 0);
            CountByZone.Add(EdenTypeTools.LAND_TAG.Any, 0);

            SurfaceByZone.Add(EdenTypeTools.LAND_TAG.LowLand, 0);
            SurfaceByZone.Add(EdenTypeTools.LAND_TAG.Wetland, 0);
            SurfaceByZone.Add(EdenTypeTools.LAND_TAG.Mountain, 0);
            SurfaceByZone.Add(EdenTypeTools.LAND_TAG.Any, 0);

            VolumeByZone.Add(EdenTypeTools.LAND_TAG.LowLand, 0);
            VolumeByZone.Add(EdenTypeTools.LAND_TAG.Wetland, 0);
            VolumeByZone.Add(EdenTypeTools.LAND_TAG.Mountain, 0);
            VolumeByZone.Add(EdenTypeTools.LAND_TAG.Any, 0);

            DiameterByZone.Add(EdenTypeTools.LAND_TAG.LowLand, 0);
            DiameterByZone.Add(EdenTypeTools.LAND_TAG.Wetland, 0);
            DiameterByZone.Add(EdenTypeTools.LAND_TAG.Mountain, 0);
            DiameterByZone.Add(EdenTypeTools.LAND_TAG.Any, 0);

            AverageDiameterByZone.Add(EdenTypeTools.LAND_TAG.LowLand, 0);
            AverageDiameterByZone.Add(EdenTypeTools.LAND_TAG.Wetland, 0);
            AverageDiameterByZone.Add(EdenTypeTools.LAND_TAG.Mountain, 0);
            AverageDiameterByZone.Add(EdenTypeTools.LAND_TAG.Any, 0);
        }        
        /// <summary>
        /// Sums use DiameterAt130, not the derived Diameter. The count goes up before the division,
        /// so the averages never divide by zero: trees at 0.4 and 0.6 give a total of 1.0 and an
        /// average of 0.5.
        /// </summary>
        public void AddTree(Tree tree)
        {
            MarkedEntitiesCount++;
            TotalSurface += tree.TreeData.SurfaceAtGround;
            TotalVolume += tree.TreeData.Volume;
            TotalDiameter += tree.TreeData.DiameterAt130;
            AverageDiameter = TotalDiameter / MarkedEntitiesCount;

            var zone = tree.TreeData.TreeZone;

            CountByZone[zone]++;
            SurfaceByZone[zone] += tree.TreeData.SurfaceAtGround;
            VolumeByZone[zone] += tree.TreeData.Volume;
            DiameterByZone[zone] += tree.TreeData.DiameterAt130;
            AverageDiameterByZone[zone] = DiameterByZone[zone] / CountByZone[zone];
        }

        /// <summary>
        /// Undoes AddTree. Averages fall back to 0 when a count reaches zero, so removing the 0.6
        /// tree from the example leaves an average of 0.4, and removing the last tree leaves 0.
        /// </summary>
        public void RemoveTree(Tree tree)
        {
            MarkedEntitiesCount--;
            TotalSurface -= tree.TreeData.SurfaceAtGround;
            TotalVolume -= tree.TreeData.Volume;
            TotalDiameter -= tree.TreeData.DiameterAt130;
            AverageDiameter = MarkedEntitiesCount > 0 ? TotalDiameter / MarkedEntitiesCount : 0;

            var zone = tree.TreeData.TreeZone;

            CountByZone[zone]--;
            SurfaceByZone[zone] -= tree.TreeData.SurfaceAtGround;
            VolumeByZone[zone] -= tree.TreeData.Volume;
            DiameterByZone[zone] -= tree.TreeData.DiameterAt130;
            AverageDiameterByZone[zone] = CountByZone[zone] > 0 ? DiameterByZone[zone] / CountByZone[zone] : 0;
        }
    }
}
