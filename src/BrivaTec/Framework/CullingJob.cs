using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace BrivaTec.Framework
{
    /// <summary>
    /// Tells for each instance whether its box (position, extents) is at least partly inside the frustum planes.
    /// </summary>
    [BurstCompile]
    public struct CullingJob : IJobParallelFor
    {
        /// <summary>
        /// positions, extents and results are indexed alike and must be at least as long as the
        /// job's range.
        /// </summary>
        public NativeArray<float4> frustumPlanes;
        public NativeArray<float3> positions;
        public NativeArray<float3> extents;
        public NativeArray<bool> results;

        public void Execute(int index)
        {
            float3 p = positions[index];
            float3 e = extents[index];
            // With no planes, every instance is visible.
            for (int i = 0; i < frustumPlanes.Length; i++)
            {
                float4 plane = frustumPlanes[i];
                float distance = plane.x * p.x + plane.y * p.y + plane.z * p.z + plane.w;
                float radius = System.Math.Abs(plane.x) * e.x + System.Math.Abs(plane.y) * e.y + System.Math.Abs(plane.z) * e.z;
                // An instance is culled only when its whole box lies behind a single plane, so
                // some boxes just outside a corner still pass.
                if (distance + radius < 0)
                {
                    results[index] = false;
                    return;
                }
            }
            results[index] = true;
        }
    }
}
