using BrivaTec.MisaRia.Simulator.Terrain;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    /// <summary>
    /// Interface for providing terrain data
    /// </summary>
    public interface ITerrainDataProvider
    {
        /// <summary>
        /// Return the terrain data
        /// </summary>
        SilvaTerrainData GetTerrainData();
    }
}
