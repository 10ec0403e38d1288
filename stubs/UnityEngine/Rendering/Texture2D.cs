// Stand-in for UnityEngine.Texture, Texture2D and ImageConversion: pixels are kept (rows from the
// bottom, as Unity stores them); PNG and JPEG are decoded and encoded with ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RFloat = 18
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Colours are kept as unrounded floats whatever the format, whereas an RGBA32 texture in
        /// Unity keeps 8 bits a channel, so its values come back rounded.
        /// </summary>
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            _pixels = new Color[w * h];
        }

        /// <summary>
        /// Coordinates outside the texture are always clamped here, whereas Unity clamps or repeats
        /// them by the texture's wrap mode, and that mode repeats by default.
        /// </summary>
        public Color GetPixel(int x, int y)
            => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                _pixels[y * width + x] = color;
            }
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f;
            float y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            var bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public void Apply()
        {
        }

        internal bool Load(byte[] data)
        {
            try
            {
                using var image = Image.Load<Rgba32>(data);
                Resize(image.Width, image.Height);
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        var p = image[x, y];
                        _pixels[(image.Height - 1 - y) * width + x] = new Color32(p.R, p.G, p.B, p.A);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal byte[] Encode()
        {
            using var image = new Image<Rgba32>(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = _pixels[(height - 1 - y) * width + x];
                    image[x, y] = new Rgba32(c.r, c.g, c.b, c.a);
                }
            }
            using var stream = new MemoryStream();
            image.SaveAsPng(stream);
            return stream.ToArray();
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Load(data);

        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Encode();
    }
}
