/*
 * A parallel job over a square float map read through a raw pointer. Each cell above 0.7 that has
 * a cell below 0.2 exactly five cells away along its row or column is written as 2. Every other
 * cell copies its source value into ResultArray.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace BrivaTec.MisaRia.Simulator.Terrain
{
    public struct RoadMapJob : IJobParallelFor
    {
        [NativeDisableUnsafePtrRestriction]
        public nint SourceArray;
        public NativeArray<float> ResultArray;
        public int ArraySize;

        public unsafe void Execute(int index)
        {
            const int distance = 5;

            // The flat index is row-major with width ArraySize; for example, ArraySize 256 and
            // index 515 give x = 3, y = 2.
            var x = index % ArraySize;
            var y = index / ArraySize;

            float* map = (float*)SourceArray;
            var currentTerrain = map[index];
            
            if (currentTerrain > 0.7f)
            {
                if (x > distance && *(map + index - distance) < 0.2f)
                {
                    ResultArray[index] = 2;
                    return;
                }
                if (y > distance && *(map + index - distance * ArraySize) < 0.2f)
                {
                    ResultArray[index] = 2;
                    return;
                }
                if (x < ArraySize - distance&& *(map + index + distance) < 0.2f)
                {
                    ResultArray[index] = 2;
                    return;
                }
                if (y < ArraySize - distance && *(map + index + distance * ArraySize) < 0.2f)
                {
                    ResultArray[index] = 2;
                    return;
                }
            }

            ResultArray[index] = currentTerrain;
        }
    }
}
