/*
 * Parallel job that runs once per cell of a 200 by 200 map. For cells inside a circle, it can
 * replace herbaceous and bramble content with path, and it stores compaction and decompaction
 * values.
 */
using BrivaTec.MisaRia.Utilities;
using Unity.Jobs;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public struct MapCircularRegionSelectionJob : IJobParallelFor
    {
        public uint CenterX;
        public uint CenterY;
        public float Radius;
        public bool RemoveSubVegetation;
        public float CompactValue;
        public float DeCompactValue;

        public void Execute(int index)
        {
            const int mapSize = 200;
            // Row-major index: 4021 gives x 21 and y 20.
            var index2x = (uint)(index % mapSize);
            var index2y = (uint)(index / mapSize);
            // The unsigned difference wraps, and the cast to int turns it back into the signed
            // offset: x 5 with centre 10 gives -5.
            var deltaX = (int) (index2x - CenterX);
            var deltaY = (int) (index2y - CenterY);

            var squaredDistance = deltaX * deltaX + deltaY * deltaY;
            // Cells exactly on the radius are kept, because only larger squared distances return.
            if (squaredDistance > Radius * Radius) return;
            
            if (RemoveSubVegetation)
            {
                var contentTag =
                    (EdenTypeTools.CONTENT_TAG) EdenInterface.MapPeek(EdenParcelManager.ContentMap(), index2x, index2y);

                if (contentTag == EdenTypeTools.CONTENT_TAG.Herbaceous1 ||
                    contentTag == EdenTypeTools.CONTENT_TAG.Herbaceous2 ||
                    contentTag == EdenTypeTools.CONTENT_TAG.Rubus1 || contentTag == EdenTypeTools.CONTENT_TAG.Rubus2)
                {
                    EdenInterface.MapPoke(EdenParcelManager.ContentMap(), EdenInterface.ContentTypePath(), index2x,
                        index2y);
                }
            }

            // A negative value skips the matching map, so a caller can leave either map untouched.
            if (CompactValue >= 0)
                EdenInterface.MapStore(EdenParcelManager.CompactionMap(), CompactValue, index2x, index2y);
            if (DeCompactValue >= 0)
                EdenInterface.MapStore(EdenParcelManager.DecompactingMap(), DeCompactValue, index2x, index2y);
        }
    }
}
