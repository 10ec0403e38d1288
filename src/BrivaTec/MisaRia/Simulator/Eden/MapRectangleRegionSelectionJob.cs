/*
 * Parallel job that walks a Width-wide grid of offsets and rotates each by Rotation radians around
 * a start cell. At each resulting cell it makes the same path, compaction and decompaction writes
 * on the 200 by 200 maps as the circular job.
 */
using Unity.Jobs;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public struct MapRectangleRegionSelectionJob : IJobParallelFor
    {
        public uint StartU;
        public uint StartV;

        public uint Width;
        public float Rotation;
        public bool RemoveSubVegetation;
        public float CompactValue;
        public float DeCompactValue;

        public void Execute(int index)
        {
            // With Rotation 0, StartU 10, StartV 20 and Width 5, index 7 gives x 2 and y 1, so
            // activeU is 21 and activeV is 12; StartV offsets activeU and StartU offsets activeV.
            var index2x = (uint) (index % Width);
            var index2y = (uint) (index / Width);
            var activeU = (uint) (StartV + index2y * Mathf.Cos(Rotation) + index2x * Mathf.Sin(Rotation));
            var activeV = (uint) (StartU + index2x * Mathf.Cos(Rotation) - index2y * Mathf.Sin(Rotation));

            // Results at 200 or above on either axis are logged and skipped rather than written.
            if (activeU >= 200 || activeV >= 200)
            {
                Debug.LogError($"Invalid index {activeU}, {activeV}");
                return; // Affectation that should be avoided
            }
                
            if (RemoveSubVegetation)
            {
                var contentTag =
                    (EdenTypeTools.CONTENT_TAG) EdenInterface.MapPeek(EdenParcelManager.ContentMap(), activeV, activeU);

                if (contentTag == EdenTypeTools.CONTENT_TAG.Herbaceous1 ||
                    contentTag == EdenTypeTools.CONTENT_TAG.Herbaceous2 ||
                    contentTag == EdenTypeTools.CONTENT_TAG.Rubus1 || contentTag == EdenTypeTools.CONTENT_TAG.Rubus2)
                {
                    EdenInterface.MapPoke(EdenParcelManager.ContentMap(), EdenInterface.ContentTypePath(), activeV,
                        activeU);
                    // For a rotated rectangle the diagonal neighbour is also written, which covers
                    // cells that truncated rotated coordinates can skip; the below-199 check keeps
                    // that neighbour inside the map.
                    if (Rotation != 0 && activeU < 199 && activeV < 199)
                    {
                        EdenInterface.MapPoke(EdenParcelManager.ContentMap(), EdenInterface.ContentTypePath(), activeV+1,
                            activeU+1);
                    }
                }
            }

            // A negative value leaves the matching map untouched.
            if (CompactValue >= 0)
            {
                EdenInterface.MapStore(EdenParcelManager.CompactionMap(), CompactValue, activeV, activeU);
                if (Rotation != 0 && activeU < 199 && activeV < 199)
                {
                    EdenInterface.MapStore(EdenParcelManager.CompactionMap(), CompactValue, activeV+ 1, activeU+ 1);
                }
            }

            if (DeCompactValue >= 0)
            {
                EdenInterface.MapStore(EdenParcelManager.DecompactingMap(), DeCompactValue, activeV, activeU);
                if (Rotation != 0 && activeU < 199 && activeV < 199)
                {
                    EdenInterface.MapStore(EdenParcelManager.DecompactingMap(), DeCompactValue, activeV + 1, activeU + 1);
                }
            }
        }
    }
}
