using UnityEngine;

namespace BrivaTec.MisaRia.Utilities
{
    /// <summary>
    /// Reads textures as arrays of floats, indexed [y, x] as Unity's terrain maps are.
    /// </summary>
    public static class ImageFloatArrayConvertor
    {
        /// <summary>
        /// The grey level of each pixel.
        /// </summary>
        public static float[,] TextureToArray(Texture2D texture)
        {
            // GetPixel needs a texture readable from script, and Unity throws otherwise. Row y = 0
            // is the bottom row of the texture.
            var array = new float[texture.height, texture.width];
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    array[y, x] = texture.GetPixel(x, y).grayscale;
                }
            }
            return array;
        }

        /// <summary>
        /// The four channels (red, green, blue, alpha) of each pixel as the weights of four terrain layers.
        /// </summary>
        public static float[,,] GetSplatData(Texture2D texture)
        {
            // Channels are copied as they are, not normalised, so the four weights need not sum to
            // one. Readability and row order are as in TextureToArray.
            var splatData = new float[texture.height, texture.width, 4];
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    Color color = texture.GetPixel(x, y);
                    splatData[y, x, 0] = color.r;
                    splatData[y, x, 1] = color.g;
                    splatData[y, x, 2] = color.b;
                    splatData[y, x, 3] = color.a;
                }
            }
            return splatData;
        }
    }
}
