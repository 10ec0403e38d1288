// Stand-in for Unity.Jobs (IJobParallelFor, JobHandle), UnityEngine.Jobs and Unity.Burst: Schedule
// runs the job at once on the calling thread, so Complete has nothing left to wait for; Burst
// compiles nothing.
using System;

namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        public void Complete()
        {
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default)
            where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
            return default;
        }
    }
}

// UnityEngine.Jobs is imported by the project but nothing in it is called; its transform array
// keeps the namespace in existence.
namespace UnityEngine.Jobs
{
    public struct TransformAccessArray
    {
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute
    {
    }
}
