/*
 * Builds the forest terrain description from three grids passed to the constructor: elevation,
 * per-cell content codes and per-cell land values. GetTerrainData turns the content and land grids
 * into three float masks and a water texture. It then resamples each array with
 * ScaleAndNormalizeArray, which gets its divisor from MaxMinHeight, and the texture with
 * ScaleTexture. Heights go to a fixed 257 by 257 grid, and the masks and water texture go to
 * SilvaTerrain.TerrainTextureSize. The constructor keeps the caller's arrays, so they are read
 * only when GetTerrainData runs.
 */
using BrivaTec.MisaRia.Simulator.Terrain;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Eden
{
    public class ForestTerrainDataProvider : ITerrainDataProvider
    {
        private readonly float[,] _edenElevationData;
        private readonly uint[,] _edenContentData;
        private readonly uint[,] _edenLandData;

        public ForestTerrainDataProvider(float[,] edenElevationData, uint[,] edenContentData, uint[,] edenLandData)
        {
            _edenElevationData = edenElevationData;
            _edenContentData = edenContentData;
            _edenLandData = edenLandData;
        }

        public SilvaTerrainData GetTerrainData()
        {
            // Heights are divided by the largest elevation, so the array holds fractions of that
            // peak while TerrainSize.y below holds the peak itself; with a peak of 40, a cell at
            // 10 becomes 0.25.
            var scaleHeightArray = ScaleAndNormalizeArray(_edenElevationData, 257, 257);
            // x holds the minimum and y holds the maximum.
            var minMaxHeight = MaxMinHeight(_edenElevationData);
            var maxHeight = minMaxHeight.y;
            var minHeight = minMaxHeight.x;

            var width = _edenContentData.GetLength(0);
            var height = _edenContentData.GetLength(1);

            var waterLevel = EdenParcelManager.WaterLevel();
            
            var pathMask = new float[width, height];
            var grassMask = new float[width, height];
            var landMask = new float[width, height];

            // Water mask built on the CPU: water cells are white and all others a tenth of white,
            // so after bilinear resampling the cells along a shore take in-between greys.
            var tex = new Texture2D(width, height);

            for (var u = 0; u < width; u++)
            {
                for (var v = 0; v < height; v++)
                {
                    grassMask[v, u] = 0;
                     
                    // Path cells are flagged in both the path mask and the grass mask, and water
                    // cells below also set the grass mask, so the grass data marks cells that are
                    // either path or water.
                    if (_edenContentData[u, v] == EdenInterface.ContentTypePath())
                    {
                        pathMask[u, v] = 1;
                        grassMask[v, u] = 1;
                    }
                    else
                    {
                        pathMask[u, v] = 0;
                    }
                    
                    if (_edenContentData[u, v] == EdenInterface.ContentTypeWater())
                    {
                        tex.SetPixel(u, v, Color.white);
                        grassMask[v, u] = 1;
                    }
                    else
                    {
                        tex.SetPixel(u, v, Color.white*0.1f);
                    }
                    
                    // Land codes are divided by 256, so a code of 128 becomes 0.5; the
                    // normalisation later divides again by the largest resulting value.
                    landMask[u, v] = (float) _edenLandData[u, v] / 256;
                }
            }

            var landMaskData = ScaleAndNormalizeArray(landMask, SilvaTerrain.TerrainTextureSize, SilvaTerrain.TerrainTextureSize);
            var grassMaskData = ScaleAndNormalizeArray(grassMask, SilvaTerrain.TerrainTextureSize, SilvaTerrain.TerrainTextureSize);
            var pathMaskData = ScaleAndNormalizeArray(pathMask, SilvaTerrain.TerrainTextureSize, SilvaTerrain.TerrainTextureSize);
            var waterTexture = ScaleTexture(tex, SilvaTerrain.TerrainTextureSize, SilvaTerrain.TerrainTextureSize);

            return new SilvaTerrainData
          {
              TerrainMinHeight = minHeight,
              TerrainSize = new Vector3(100, maxHeight, 100),
              TextureIds = new List<string> { "Grass", "Moss", "Soil", "DirtRoad" },
              TerrainHeightData = scaleHeightArray,
              TerrainGrassData = grassMaskData,
              TerrainPathData = pathMaskData,
              WaterMask =waterTexture,
              WaterHeight =  waterLevel,
              LandData = landMaskData,
          };
        }

        /// <summary>
        /// One pass over the grid; an empty grid returns float.MaxValue as x and float.MinValue as
        /// y.
        /// </summary>
        private Vector2 MaxMinHeight(float[,] source)
        {
            var heightMinMax = new Vector2(float.MaxValue, float.MinValue);
    
            for (var u = 0; u < source.GetLength(0); u++)
            {
                for (var v = 0; v < source.GetLength(1); v++)
                {
                    if (source[u, v] > heightMinMax.y)
                    {
                        heightMinMax.y = source[u, v];
                    }
                    if (source[u, v] < heightMinMax.x)
                    {
                        heightMinMax.x = source[u, v];
                    }
                }
            }

            return heightMinMax;
        }

        /// <summary>
        /// Resamples source to targetHeight rows by targetWidth columns and divides every value by
        /// the source maximum. The step comes from the row counts alone and is used on both axes.
        /// </summary>
        private float[,] ScaleAndNormalizeArray(float[,] source, int targetWidth, int targetHeight)
        {
            var max = MaxMinHeight(source).y;
            var targetArray = new float[targetHeight, targetWidth];
            
            // A zero maximum would make every division below infinite or NaN, so an all-zero grid,
            // such as a mask with no flagged cells, yields an all-zero result.
            if (max == 0)
            {
                for (var u = 0; u < targetHeight; u++)
                {
                    for (var v = 0; v < targetWidth; v++)
                    {
                        targetArray[u, v] = 0;
                    }
                }
                return targetArray;
            }
            
            // For a 200-cell source resampled to 257, the step is 200/257, about 0.778, so target
            // index 10 maps to source coordinate 7.78.
            var iStep = (float)source.GetLength(0) / targetArray.GetLength(0);
            
            // Interior cells use bilinear interpolation between the four surrounding source cells.
            // The last row and column are left out here and filled below with the nearest lower
            // source sample, without interpolation.
            for (var u = 0; u < targetHeight - 1; u++)
            {
                for (var v = 0; v < targetWidth - 1; v++)
                {
                    var x = u * iStep;
                    var y = v * iStep;
                    // The fractional parts are the blend weights: at x 7.78, mu is 0.78, so the
                    // result leans toward the ceiling column. On an exact integer, floor and
                    // ceiling are the same cell and the weight is zero.
                    var mu = x - Mathf.FloorToInt(x);
                    var mv = y - Mathf.FloorToInt(y);
                    
                    float interpolatedHeight;
                    var southWest = source[Mathf.FloorToInt(y), Mathf.FloorToInt(x)];
                    var southEast = source[Mathf.FloorToInt(y), Mathf.CeilToInt(x)];
                    var northEast = source[Mathf.CeilToInt(y), Mathf.CeilToInt(x)];
                    var northWest = source[Mathf.CeilToInt(y), Mathf.FloorToInt(x)];

                    var west = Mathf.Lerp(southWest, northWest, mv);
                    var east = Mathf.Lerp(southEast, northEast, mv);
                    interpolatedHeight = Mathf.Lerp(west, east, mu);
                    targetArray[u, v] = interpolatedHeight / max; ;
                }
            }
            
            // Line and collum at height/width size
            for (var i = 0; i < targetWidth ; i++)
            {
                targetArray[targetHeight - 1, i] = source[Mathf.FloorToInt(i * iStep), Mathf.FloorToInt((targetHeight - 1) * iStep)] / max;
            }
            
            for (var i = 0; i < targetHeight; i++)
            {
                targetArray[i, targetWidth - 1] = source[Mathf.FloorToInt((targetWidth - 1) * iStep), Mathf.FloorToInt(i * iStep)] / max;
            }
            
            return targetArray;
        }
        
        /// <summary>
        /// Samples the source with GetPixelBilinear at normalised coordinates j/width and i/height,
        /// so the output spans the source from 0 to just below 1 on each axis. Apply uploads the
        /// written pixels before the texture is returned.
        /// </summary>
        private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight) {
            var result = new Texture2D(targetWidth, targetHeight, source.format,false);
            for (var i = 0; i < result.height; ++i) {
                for (var j = 0; j < result.width; ++j) {
                    var newColor = source.GetPixelBilinear((float)j / result.width, (float)i / result.height);
                    result.SetPixel(j, i, newColor);
                }
            }

            result.Apply();
            return result;
        }
    }
}
