/*
 * Contract that looks up terrain layer textures by a string id.
 */
namespace BrivaTec.MisaRia.Simulator.Terrain
{
    public interface ITerrainTextureProvider
    {
        TerrainLayerTextures GetTexture(string textureId);
    }
}
