/*
 * Turns spawned points into a single point-topology mesh, with one vertex per point stored
 * relative to this object. Vertex colors carry per-blade values: red and green hold a random unit
 * vector, and blue holds height, taken at random or from a noise texture. The first UV set selects
 * one quadrant of a 2x2 grass atlas, either at random or from whichever channel dominates
 * _uvOffsetTexture at that point. GetColorFromTexture maps a spawner-relative position onto a
 * texture laid over the Spawner's area.
 */
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Generation
{
    public class GrassPointCloudRenderer : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] private bool _useRandomUVOffset;
        [Tooltip("Used to offset grass texture uvs to select one of the 4 types")]
        [SerializeField] private Texture2D _uvOffsetTexture;

        [SerializeField] private MeshFilter _meshFilter;
        [SerializeField] public Texture2D _heightNoiseTexture;

        #endregion Serialized Fields

        #region Private Fields and Properties

        private Mesh _mesh;

        #endregion Private Fields and Properties

        #region Public Fields and Properties

        [field: SerializeField] public Spawner Spawner { get; set; }

        #endregion Public Fields and Properties

        #region Public Methods

        public void CreateGrass()
        {
            // The previous mesh is destroyed so that each CreateGrass call replaces the grass
            // without leaving orphaned meshes; DestroyImmediate also works in edit mode.
            if (_meshFilter.sharedMesh)
            {
                DestroyImmediate(_meshFilter.sharedMesh);
            }

            (System.Collections.Generic.List<Vector3> positions, System.Collections.Generic.List<Vector3> normals) = Spawner.Spawn(transform.position);

            var pointCount = positions.Count;
            var indices = new int[pointCount];

            var colors = new System.Collections.Generic.List<Color>(pointCount);
            var uvCoords = new System.Collections.Generic.List<Vector2>(pointCount);

            for (int i = 0; i < pointCount; i++)
            {
                //relative to the spawner
                positions[i] -= transform.position;

                // Point topology needs one index per vertex, here in vertex order.
                indices[i] = i;

                //set the height in the blue channel
                var textureHeight = _heightNoiseTexture == null ? Random.Range(0f, 0.5f) : (GetColorFromTexture(positions[i], _heightNoiseTexture).r * 0.3f);

                //set the thickness and rotation in the red and green channel (values between 0 and 1)
                var x = Random.Range(0, 1f);
                // y = sqrt(1 - x²) makes (x, y) a unit vector; for example, x = 0.6 gives y = 0.8.
                var y = Mathf.Sqrt(1 - Mathf.Pow(x, 2));
                // Blue is height: a random value from 0 to 0.5 when there is no height texture,
                // otherwise the texture's red value times 0.3.
                colors.Add(new Color(x, y, textureHeight, 1f));

                // Integer Random.Range excludes its upper bound, so each axis is 0 or 0.5, which
                // picks one of the four atlas quadrants at random.
                var uvCoord = new Vector2(Random.Range(0, 2) * 0.5f, Random.Range(0, 2) * 0.5f);

                // The channel that is strictly greatest picks the quadrant; if two channels tie
                // for the top, no branch matches and the random pick from above is kept.
                if (!_useRandomUVOffset)
                {
                    var textureColor = GetColorFromTexture(positions[i], _uvOffsetTexture);

                    if (textureColor.r > textureColor.g && textureColor.r > textureColor.b && textureColor.r > textureColor.a) // Red is the highest
                        uvCoord = new Vector2(0, 0.5f);
                    else if (textureColor.g > textureColor.r && textureColor.g > textureColor.b && textureColor.g > textureColor.a) // Green is the highest
                        uvCoord = new Vector2(0.5f, 0.5f);
                    else if (textureColor.b > textureColor.r && textureColor.b > textureColor.g && textureColor.b > textureColor.a) // Blue is the highest
                        uvCoord = new Vector2(0, 0f);
                    else if (textureColor.a > textureColor.r && textureColor.a > textureColor.g && textureColor.a > textureColor.b) // Alpha is the highest
                        uvCoord = new Vector2(0.5f, 0f);
                }
                uvCoords.Add(uvCoord); //select one of the four grass textures
            }

            // 32-bit indices allow more than 65535 points, which the default 16-bit index format
            // cannot address.
            _mesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };

            _mesh.SetVertices(positions);
            _mesh.SetIndices(indices, MeshTopology.Points, 0);
            _mesh.SetColors(colors);
            _mesh.SetUVs(0, uvCoords);
            _mesh.SetNormals(normals);
            _meshFilter.mesh = _mesh;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Shifts the position by half of Spawner.Size to move the origin to the area's corner,
        /// scales it by pixels per unit, and rounds. With a size of 100 and a 512-pixel texture, x
        /// = 10 becomes (10 + 50) × 5.12 = 307.2, which rounds to pixel 307.
        /// </summary>
        private Color GetColorFromTexture(Vector3 position, Texture2D texture)
        {
            //position is already relative to the spawner
            var pos = position;

            var size = Spawner.Size;

            //center the texture on the spawner
            pos.x += (size.x / 2f);
            pos.z += (size.y / 2f);

            //adjust the ratio to fit the texture
            pos.x *= texture.width / size.x;
            pos.z *= texture.height / size.y;

            var x = Mathf.RoundToInt(pos.x);
            var y = Mathf.RoundToInt(pos.z);

            return texture.GetPixel(x, y);
        }

        #endregion Private Methods
    }
}
