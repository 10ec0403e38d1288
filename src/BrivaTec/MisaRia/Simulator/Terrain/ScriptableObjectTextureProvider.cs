/*
 * An asset mapping texture ids to terrain layer texture sets through an Odin-serialized
 * dictionary; an unknown id logs an error and falls back to the entry keyed "Default".
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Terrain
{
    [CreateAssetMenu(fileName = "TerrainTextureProvider", menuName = "MisaRia/TerrainTextureProvider")]
    public class ScriptableObjectTextureProvider : SerializedScriptableObject, ITerrainTextureProvider
    {
        
        [SerializeField]
        private Dictionary<string, TerrainLayerTextures> _textureDictionary;

        
        public TerrainLayerTextures GetTexture(string textureId) 
        {
            if (!_textureDictionary.TryGetValue(textureId, out var terrainTextures))
            {
                Debug.LogError($"Texture id {textureId} doesn't exist in terrain texture provider. Default texture will be used");
                // If no "Default" entry exists, this indexer throws KeyNotFoundException.
                terrainTextures = _textureDictionary["Default"];
            }

            return terrainTextures;
        }
    }
}
