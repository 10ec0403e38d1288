namespace BrivaTec.MisaRia.Simulator.Terrain
{
    public partial class SilvaTerrain
    {
        private const int GrassLayer = 0;
        private const int MossLayer = 1;
        private const int SoilLayer = 2;
        private const int DirtRoadLayer = 3;

        /// <summary>
        /// The terrain's alphamap over its four layers (Grass, Moss, Soil, DirtRoad): dirt road on the
        /// paths, else moss on wetland, soil on mountain land and grass on lowland.
        /// </summary>
        private float[,,] CreateSplatMap(float[,] pathMap, float[,] landMap)
        {
            int height = pathMap.GetLength(0);
            int width = pathMap.GetLength(1);
            // Indexed [y, x, layer] as SetAlphamaps expects. Each cell gets exactly one layer at
            // weight 1, so the weights always sum to 1.
            var splatMap = new float[height, width, 4];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int layer;
                    // Paths override land, so pathMap 0.6 with landMap 0.9 still paints dirt road.
                    // The tests are strict, so landMap exactly 0.75 paints moss.
                    if (pathMap[y, x] > 0.5f)
                    {
                        layer = DirtRoadLayer;
                    }
                    else if (landMap[y, x] > 0.75f)
                    {
                        layer = SoilLayer;
                    }
                    else if (landMap[y, x] > 0.25f)
                    {
                        layer = MossLayer;
                    }
                    else
                    {
                        layer = GrassLayer;
                    }
                    splatMap[y, x, layer] = 1f;
                }
            }
            return splatMap;
        }
    }
}
