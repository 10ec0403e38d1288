using UnityEngine;
using static BrivaTec.MisaRia.Simulator.Eden.EdenTypeTools;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    /// <summary>
    /// Interface to give all information about zoning
    /// </summary>
    public interface IZoneProvider
    {
        /// <summary>
        /// Returns the land tag for the given position.
        /// </summary>
        LAND_TAG CalculateZone(Vector3 position);
    }
}
