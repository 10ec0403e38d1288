/*
 * Builds the visible terrain from a SilvaTerrainData. InitTerrain stores the data, resizes the
 * Unity terrain and fills its layers from texture ids through the texture provider.
 * ApplyTerrainData then writes the splat map and heights and centres the water plane. After that,
 * InitTerrain sets the water mask texture and registers density providers on the grass renderer
 * and on every clutter renderer. It then creates the grass and initialises each clutter renderer.
 * ApplyTerrainData and GetTerrainZones read the stored data, so InitTerrain must run first.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using BrivaTec.MisaRia.Simulator.Generation;
using BrivaTec.MisaRia.Simulator.Interactions;
using Sirenix.OdinInspector;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace BrivaTec.MisaRia.Simulator.Terrain
{
    public partial class SilvaTerrain : SerializedMonoBehaviour
    {
        
        public const int TerrainTextureSize = 256;
        [SerializeField]
        private UnityEngine.Terrain _terrain;
        [SerializeField]
        private GameObject _water;
        [SerializeField]
        private Material _watermaterial;

        [SerializeField] 
        private GrassPointCloudRenderer _grassPointCloudRenderer;

        [SerializeField] 
        private List<GenericBrg> _clutterBrgList;
        [SerializeField]
        private ITerrainTextureProvider _terrainTextureProvider;

        [SerializeField] private Texture2D _noiseTexture;
        [SerializeField] private Texture2D _grassDensityTexture;

        private SilvaTerrainData _silvaTerrainData;


        private static readonly int WaterMaskId = Shader.PropertyToID("_Mask");
        public void InitTerrain(SilvaTerrainData silvaTerrainData)
        {
            _silvaTerrainData = silvaTerrainData;
            
            // More than four ids only produces a warning; the loop below still applies every id.
            if (_silvaTerrainData.TextureIds.Count > 4)
            {
                Debug.LogWarning("Terrain has more than 4 textures, performance will be worse.");
            }
            
            _terrain.transform.position = Vector3.zero;
            _terrain.terrainData.size = silvaTerrainData.TerrainSize;
            
            //Add terrain textures to the terrain, depending on the ids provided in the TextureIds array.
            for (var i = 0; i < _silvaTerrainData.TextureIds.Count; i++)
            {
                var textureId = _silvaTerrainData.TextureIds[i];

                var terrainTextures = _terrainTextureProvider.GetTexture(textureId);

                var terrainData = _terrain.terrainData;
                // Layer i must already exist on the terrain data, because the loop writes into
                // existing TerrainLayer objects by index and never creates them.
                terrainData.terrainLayers[i].diffuseTexture = terrainTextures.DiffuseTexture;
                terrainData.terrainLayers[i].normalMapTexture = terrainTextures.NormalMap;
                terrainData.terrainLayers[i].normalScale = terrainTextures.NormalScale;
                terrainData.terrainLayers[i].maskMapTexture = terrainTextures.MaskMapTexture;
                terrainData.terrainLayers[i].metallic = terrainTextures.Metallic;
                terrainData.terrainLayers[i].smoothness = terrainTextures.Smoothness;
            }

            ApplyTerrainData();
            
            
            _watermaterial.SetTexture(WaterMaskId, _noiseTexture);
            
            // Grass and each clutter renderer get a provider over TerrainGrassData with threshold
            // 0.1 and inversion on; grass also gets a texture-based provider with threshold 0.5.
            _grassPointCloudRenderer.Spawner.DensityProviders.Add(new FloatArrayDensityProvider()
            {
                Density = _silvaTerrainData.TerrainGrassData,
                Threshold = 0.1f,
                IsInverted = true
            });
            
            _grassPointCloudRenderer.Spawner.DensityProviders.Add(new TextureDensityProvider()
            {
                DensityTexture = _grassDensityTexture,
                Threshold = 0.5f
            });

            _grassPointCloudRenderer.CreateGrass();

            foreach (var clutterBrg in _clutterBrgList)
            {
                clutterBrg.Spawner.DensityProviders.Add(new FloatArrayDensityProvider()
                {
                    Density = _silvaTerrainData.TerrainGrassData,
                    Threshold = 0.1f,
                    IsInverted = true
                });

                clutterBrg.Init();
            }
            
        }

        public void ApplyTerrainData()
        {
            // The splat map is built from the path map and the land-zone map, and it is written
            // before the heights.
            _terrain.terrainData.SetAlphamaps(0, 0, CreateSplatMap(_silvaTerrainData.TerrainPathData,_silvaTerrainData.LandData));
            _terrain.terrainData.SetHeights(0, 0, _silvaTerrainData.TerrainHeightData);

            // The water is placed at the terrain's horizontal centre and at WaterHeight; for
            // example, size 500×500 gives x = 250, z = 250. This relies on InitTerrain having
            // moved the terrain to the origin.
            _water.transform.position = new Vector3(_silvaTerrainData.TerrainSize.x/2, _silvaTerrainData.WaterHeight,_silvaTerrainData.TerrainSize.z/2);
        }
        /// <summary>
        /// Returns the stored land-zone array itself, so changes the caller makes also change the
        /// terrain data.
        /// </summary>
        public float[,] GetTerrainZones() => _silvaTerrainData.LandData;

        private void AddTireEffectsToRoad(float[,] pathMap)
        {
        }
    }
}
