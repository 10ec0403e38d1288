/*
 * Contract that reports a two-dimensional size and says whether a given position is valid.
 */
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Generation
{
    public interface IDensityProvider
    {
        public Vector2 GetSize();
        public bool IsValidPosition(Vector3 position);
    }
}
