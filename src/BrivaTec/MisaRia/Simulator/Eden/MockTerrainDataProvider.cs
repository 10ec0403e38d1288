/*
 * Supplies terrain data from assets assigned in the inspector: the height map texture becomes a
 * float array, and the texture ids and terrain size are passed through unchanged.
 */
using BrivaTec.MisaRia.Simulator.Terrain;
using BrivaTec.MisaRia.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class MockTerrainDataProvider : MonoBehaviour, ITerrainDataProvider
    {
        [SerializeField]
        private Texture2D _heightMap;
        [SerializeField]
        private Texture2D _splatMap;
        [SerializeField]
        private List<string> _textureIds;
        [SerializeField]
        private Vector3 _terrainSize;

        public SilvaTerrainData GetTerrainData()
        {
            var heigtMap = ImageFloatArrayConvertor.TextureToArray(_heightMap);

            var splatMapData = ImageFloatArrayConvertor.GetSplatData(_splatMap);

            // Fields not set here, such as the masks, water data and minimum height, keep their
            // defaults.
            return new SilvaTerrainData()
            {
                TextureIds = _textureIds,
                TerrainHeightData = heigtMap,
                TerrainSize = _terrainSize,
            };
        }
    }
}
