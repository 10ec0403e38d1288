using System.Threading.Tasks;

namespace BrivaTec.Framework.Core
{
    /// <summary>
    /// Runs task continuations on Unity's main thread.
    /// </summary>
    public static class UnityTaskHelper
    {
        /// <summary>
        /// The scheduler of the main thread; to be read from the main thread.
        /// </summary>
        public static TaskScheduler UnityThread => TaskScheduler.FromCurrentSynchronizationContext();
    }
}
