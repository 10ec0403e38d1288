/*
 * The container passed to SilvaTerrain.InitTerrain: terrain size, layer texture ids, 2D float
 * grids for heights, paths, grass and land zones, plus water values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Terrain
{
    public class SilvaTerrainData
    {
        public Vector3 TerrainSize { get; set; }
        
        public List<string> TextureIds { get; set; }
        public float[,] TerrainHeightData { get; set; }
        public float[,] TerrainPathData { get; set; }
        public float[,] TerrainGrassData { get; set; }
        public float[,] LandData { get; set; }
        public Texture2D WaterMask { get; set; }
        public float TerrainMinHeight { get; set; }
        public float WaterHeight { get; set; }
    }
}
