using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Generation
{
    /// <summary>
    /// Spawner class used to generate an X amount of points onto a valid surface in a specific shape
    /// This is the main class that needs to be instanced.
    /// </summary>
    [Serializable]
    public class Spawner
    {
        [field: SerializeField]
        public Vector2 Size { get; set; }

        [SerializeField] private LayerMask _layerMask;
        [SerializeField] private int _instanceNumber;
        [SerializeField] private float _distanceFromBorders;
        [SerializeField] private bool _forceUpNormals;
        [SerializeField] private float _heightOffset;
        [SerializeField] private float _projectionHeight = 1000;
        [SerializeField] private UnityEngine.Terrain _terrain;

        public List<IDensityProvider> DensityProviders { get; set; } = new List<IDensityProvider>();

        /// <summary>
        /// Main method to generate the desired number spawn points on the specified terrains.
        /// </summary>
        public (List<Vector3> positions, List<Vector3> normals) Spawn(Vector3 center)
        {
            // Capacity is reserved for the full count, but fewer points come back if the attempt
            // cap is reached.
            var spawnPositions = new List<Vector3>(_instanceNumber);
            var normals = new List<Vector3>(_instanceNumber);
            var loopNumber = 0;
            for (int i = 0; i < _instanceNumber; i++)
            {
                loopNumber++;
                // Counts every attempt, rejected ones included. After 1,000,000 attempts the
                // method stops and returns fewer than _instanceNumber points.
                if (loopNumber > 1000000) break;

                Vector3 originPoint = center;
                originPoint.y = _projectionHeight;
                // The origin is uniform over a Size rectangle centred on center, raised to
                // _projectionHeight.
                originPoint.x += Size.x * UnityEngine.Random.Range(-0.5f, 0.5f);
                originPoint.z += Size.y * UnityEngine.Random.Range(-0.5f, 0.5f);

                var invalidPoint = false;
                // Every density provider must accept the point; one rejection discards it.
                foreach (var densityProvider in DensityProviders)
                {
                    var gridSize = densityProvider.GetSize();
                    // Each provider receives the point in its own grid coordinates.
                    var gridPosition = CalculatePositionOnGrid(center, originPoint, gridSize.x, gridSize.y);
                    if (!densityProvider.IsValidPosition(gridPosition))
                    {
                        invalidPoint = true;
                        break;
                    }
                }
                if (invalidPoint)
                {
                    // Decrementing i retries the same slot with a new random point.
                    i--;
                    continue;
                }
                
                // The ground must lie within 1000 units below the projection height.
                var hasHit = Physics.Raycast(new Ray(originPoint, Vector3.down), out var hitInfo, 1000f, _layerMask);
                if (!hasHit) // no ground was found
                {
                    i--;
                    continue;
                }

                // The four corners, offset by _distanceFromBorders on both axes, must all hit the
                // layer. This keeps points away from surface edges and holes.
                var testRays = new List<Ray>();
                testRays.Add(new Ray(originPoint + new Vector3(_distanceFromBorders, 0, _distanceFromBorders), Vector3.down));
                testRays.Add(new Ray(originPoint + new Vector3(_distanceFromBorders, 0, -_distanceFromBorders), Vector3.down));
                testRays.Add(new Ray(originPoint + new Vector3(-_distanceFromBorders, 0, -_distanceFromBorders), Vector3.down));
                testRays.Add(new Ray(originPoint + new Vector3(-_distanceFromBorders, 0, _distanceFromBorders), Vector3.down));

                var validPoint = true;
                for (var j = 0; j < testRays.Count; j++)
                {
                    var rayValid = Physics.Raycast(testRays[j], 1000f, _layerMask);

                    if (!rayValid)
                    {
                        validPoint = false;
                        break;
                    }
                }

                if (!validPoint)
                {
                    i--;
                }
                else
                {
                    var position = hitInfo.point;
                    position.y += _heightOffset;
                    spawnPositions.Add(position);

                    var normal = Vector3.up;
                    // use forceUpNormal var to get only facing up surfaces
                    if (!_forceUpNormals && _terrain)
                    {
                        // Converts to 0..1 across the terrain, e.g. a terrain at x = 0 with size
                        // 500 maps x = 250 to 0.5.
                        var normalizedX = (position.x - _terrain.transform.position.x) / _terrain.terrainData.size.x;
                        var normalizedZ = (position.z - _terrain.transform.position.z) / _terrain.terrainData.size.z;
                        normal = _terrain.terrainData.GetInterpolatedNormal(normalizedX, normalizedZ);
                    }

                    normals.Add(normal);
                }
            }

            return (spawnPositions, normals);
        }

        /// <summary>
        /// Compute the point's location on the specified grid.
        /// </summary>
        /// <param name="center">center of the spawn area in world coordinates</param>
        /// <param name="point">point coordinates on the world grid</param>
        /// <param name="width">x value of the grid's size</param>
        /// <param name="height">y value of the grid's size</param>
        /// <returns>point coordinates on the selected grid</returns>
        private Vector3 CalculatePositionOnGrid(Vector3 center, Vector3 point, float width, float height)
        {
            // Example: Size 100×100, a 10×10 grid and an offset of (25, _, -50) give x = (25 + 50)
            // × 0.1 = 7.5 and z = 0.
            var gridPos = point - center;
            gridPos.x += Size.x / 2;
            gridPos.z += Size.y / 2;
            gridPos.x *= width / Size.x;
            gridPos.z *= height / Size.y;
            return gridPos;
        }
    }
}
