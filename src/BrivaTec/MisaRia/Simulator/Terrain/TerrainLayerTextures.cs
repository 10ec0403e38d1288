/*
 * One serializable set of layer textures and material values, which SilvaTerrain copies onto a
 * Unity TerrainLayer.
 */
using System;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Terrain
{
    [Serializable]
    public class TerrainLayerTextures
    {
        public Texture2D DiffuseTexture;
        public Texture2D NormalMap;
        public float NormalScale;
        public Texture2D MaskMapTexture;
        public float Metallic;
        public float Smoothness;
    }
}
