/*
 * Builds the land map texture for the current session and shares it between the full map and the
 * minimap. GenerateMap creates a render texture the size of the map image and copies the parcel's
 * land.png into it. It then runs the CSMain compute kernel over that texture with the zone colors,
 * so the shader recolors it in place.
 */
using System.Collections.Generic;
using System.IO;
using BrivaTec.MisaRia.Simulator.Session;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI.Maps
{
    public class MapGenerator : Sirenix.OdinInspector.SerializedMonoBehaviour
    {
        [SerializeField] private ComputeShader _computeShader;

        [SerializeField] private RawImage _mapImage;
        [SerializeField] private RawImage _miniMapImage;

        [Tooltip("0 index for low land, 1 for wet, 2 for wet, 3 for high")]
        [SerializeField] private List<Color> _zoneColorList;

        private RenderTexture _mapRenderTexture;

        public void GenerateMap()
        {
            // Without a scenario nothing is created, and the images keep their previous texture.
            if (CurrentSession.Scenario is null)
            {
                Debug.LogError("No scenario data in the current session. Cannot read save files.");
                return;
            }

            // Create map texture.
            var rect = ((RectTransform)_mapImage.transform).rect;
            _mapRenderTexture = new RenderTexture((int)rect.width, (int)rect.height, 0);
            // Random write is required so the compute kernel can write into the texture bound as
            // Result.
            _mapRenderTexture.enableRandomWrite = true;
            _mapRenderTexture.Create();
            _mapImage.texture = _mapRenderTexture;
            _miniMapImage.texture = _mapRenderTexture;

            // Read imported data to fill render texture.
            byte[] data = File.ReadAllBytes(Path.Combine(CurrentSession.Save.ParcelDataPath, "land.png"));
            Texture2D tex = new Texture2D(1, 1);
            // LoadImage replaces the 1×1 placeholder with the image's own size; Blit then scales
            // it to fill the render texture.
            tex.LoadImage(data);
            Graphics.Blit(tex, _mapRenderTexture);

            // Color zones.
            int kernelIndex = _computeShader.FindKernel("CSMain");
            Vector4[] colors = new Vector4[_zoneColorList.Count];
            for (int i = 0; i < _zoneColorList.Count; i++)
            {
                colors[i] = _zoneColorList[i];
            }
            _computeShader.SetVectorArray(Shader.PropertyToID("_zoneColors"), colors);
            _computeShader.SetTexture(kernelIndex, Shader.PropertyToID("Result"), _mapRenderTexture);
            _computeShader.GetKernelThreadGroupSizes(kernelIndex, out uint x, out uint y, out uint z);
            // Group counts are rounded up so every pixel is covered: a 500-wide texture with
            // groups of 8 needs 63.
            _computeShader.Dispatch(kernelIndex, Mathf.CeilToInt((float)_mapRenderTexture.width / x),
                Mathf.CeilToInt((float)_mapRenderTexture.height / y), 1);
        }

        private void OnDestroy()
        {
            Destroy(_mapRenderTexture);
        }
    }
}
