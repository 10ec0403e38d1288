using UnityEngine;

namespace BrivaTec.MisaRia.Simulator
{
    public static class SilvaUtility
    {
        /// <summary>
        /// The variation index (0 to maxIndex) of a prefab for an entity of that length, one variation a metre.
        /// </summary>
        public static int GetIndexFromLength(float length, int maxIndex)
        {
            // For example, length 2.7 with maxIndex 4 gives 2, 9.1 gives 4, and any negative
            // length gives 0.
            return Mathf.Clamp(Mathf.FloorToInt(length), 0, maxIndex);
        }
    }
}
