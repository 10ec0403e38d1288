// Stand-in for UnityEngine.Terrain, TerrainData and TerrainLayer: the heightmap and alphamaps are
// kept, and heights and normals are interpolated from the heightmap as Unity does; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        [SerializeField] private TerrainData _terrainData;

        public TerrainData terrainData
        {
            get => _terrainData;
            set => _terrainData = value;
        }

        // The height of the surface under a world point, relative to the terrain's position.
        public float SampleHeight(Vector3 worldPosition)
        {
            var local = worldPosition - transform.position;
            var size = _terrainData.size;
            return _terrainData.GetInterpolatedHeight(local.x / size.x, local.z / size.z);
        }
    }

    public sealed class TerrainData : Object
    {
        private float[,] _heights = new float[33, 33];
        private Vector3 _size = new Vector3(1000f, 600f, 1000f);
        private int _alphamapResolution = 512;
        private float[,,] _alphamaps;
        private TerrainLayer[] _terrainLayers = new TerrainLayer[0];

        // Unity keeps 2^n + 1 samples a side (33 to 4097) and clears the heights on a change.
        public int heightmapResolution
        {
            get => _heights.GetLength(0);
            set
            {
                int resolution = Mathf.Clamp(ClosestPowerOfTwo(value - 1), 32, 4096) + 1;
                _heights = new float[resolution, resolution];
            }
        }

        public Vector3 size
        {
            get => _size;
            set => _size = value;
        }

        // Unity keeps 16 to 2048 samples a side and clears the alphamaps on a change.
        public int alphamapResolution
        {
            get => _alphamapResolution;
            set
            {
                _alphamapResolution = Mathf.Clamp(value, 16, 2048);
                _alphamaps = null;
            }
        }

        public int alphamapLayers => _terrainLayers.Length;

        public TerrainLayer[] terrainLayers
        {
            get => (TerrainLayer[])_terrainLayers.Clone();
            set
            {
                _terrainLayers = value == null ? new TerrainLayer[0] : (TerrainLayer[])value.Clone();
                _alphamaps = null;
            }
        }

        // heights[z, x], values 0..1 of size.y.
        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            int rows = heights.GetLength(0);
            int columns = heights.GetLength(1);
            int resolution = heightmapResolution;
            if (xBase < 0 || yBase < 0 || xBase + columns > resolution || yBase + rows > resolution)
            {
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + columns) + "x" + (yBase + rows)
                    + " while map size is " + resolution + "x" + resolution);
            }
            for (int z = 0; z < rows; z++)
            {
                for (int x = 0; x < columns; x++)
                {
                    // Heights are kept as unrounded floats here, whereas Unity stores them as
                    // 16-bit samples, so values read back there are slightly rounded.
                    _heights[yBase + z, xBase + x] = Mathf.Clamp01(heights[z, x]);
                }
            }
        }

        // Bilinear height at normalized coordinates (clamped to 0..1), in world units above the terrain.
        public float GetInterpolatedHeight(float x, float y)
        {
            var (x0, z0, tx, tz) = Cell(x, y);
            float bottom = _heights[z0, x0] + (_heights[z0, x0 + 1] - _heights[z0, x0]) * tx;
            float top = _heights[z0 + 1, x0] + (_heights[z0 + 1, x0 + 1] - _heights[z0 + 1, x0]) * tx;
            return (bottom + (top - bottom) * tz) * _size.y;
        }

        // The sample cell holding normalized coordinates (clamped to 0..1), and the position inside it.
        private (int x0, int z0, float tx, float tz) Cell(float x, float y)
        {
            int last = heightmapResolution - 1;
            float fx = Mathf.Clamp01(x) * last;
            float fz = Mathf.Clamp01(y) * last;
            int x0 = Math.Min((int)fx, last - 1);
            int z0 = Math.Min((int)fz, last - 1);
            return (x0, z0, fx - x0, fz - z0);
        }

        // The surface normal at normalized coordinates: the sample normals (from the slopes to the
        // neighbouring samples) interpolated bilinearly.
        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            var (x0, z0, tx, tz) = Cell(x, y);
            var bottom = Vector3.LerpUnclamped(SampleNormal(x0, z0), SampleNormal(x0 + 1, z0), tx);
            var top = Vector3.LerpUnclamped(SampleNormal(x0, z0 + 1), SampleNormal(x0 + 1, z0 + 1), tx);
            return Vector3.LerpUnclamped(bottom, top, tz).normalized;
        }

        private Vector3 SampleNormal(int x, int z)
        {
            int last = heightmapResolution - 1;
            int left = Math.Max(x - 1, 0);
            int right = Math.Min(x + 1, last);
            int back = Math.Max(z - 1, 0);
            int front = Math.Min(z + 1, last);
            float cellX = _size.x / last;
            float cellZ = _size.z / last;
            float slopeX = (_heights[z, right] - _heights[z, left]) * _size.y / ((right - left) * cellX);
            float slopeZ = (_heights[front, x] - _heights[back, x]) * _size.y / ((front - back) * cellZ);
            return new Vector3(-slopeX, 1f, -slopeZ).normalized;
        }

        // map[z, x, layer], one weight a terrain layer.
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            if (map.GetLength(2) != alphamapLayers)
            {
                throw new ArgumentException("Float array size wrong (layers should be " + alphamapLayers + ")");
            }
            var alphamaps = Alphamaps();
            int rows = map.GetLength(0);
            int columns = map.GetLength(1);
            if (x < 0 || y < 0 || x + columns > _alphamapResolution || y + rows > _alphamapResolution)
            {
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (x + columns) + "x" + (y + rows)
                    + " while map size is " + _alphamapResolution + "x" + _alphamapResolution);
            }
            for (int z = 0; z < rows; z++)
            {
                for (int i = 0; i < columns; i++)
                {
                    for (int layer = 0; layer < alphamapLayers; layer++)
                    {
                        alphamaps[y + z, x + i, layer] = map[z, i, layer];
                    }
                }
            }
        }

        private static int ClosestPowerOfTwo(int value)
        {
            int next = 1;
            while (next < value)
            {
                next <<= 1;
            }
            int previous = Math.Max(next >> 1, 1);
            return next - value > value - previous ? previous : next;
        }

        // A fresh alphamap is all first layer, as in Unity.
        private float[,,] Alphamaps()
        {
            if (_alphamaps == null)
            {
                _alphamaps = new float[_alphamapResolution, _alphamapResolution, alphamapLayers];
                if (alphamapLayers > 0)
                {
                    for (int z = 0; z < _alphamapResolution; z++)
                    {
                        for (int x = 0; x < _alphamapResolution; x++)
                        {
                            _alphamaps[z, x, 0] = 1f;
                        }
                    }
                }
            }
            return _alphamaps;
        }
    }

    public sealed class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }

        public Texture2D normalMapTexture { get; set; }

        public float normalScale { get; set; } = 1f;

        public Texture2D maskMapTexture { get; set; }

        public float metallic { get; set; }

        public float smoothness { get; set; }
    }
}
