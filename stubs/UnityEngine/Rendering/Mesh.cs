// Stand-in for UnityEngine.Mesh (with MeshTopology and IndexFormat): it keeps its vertices, normals,
// colours, uvs and indices, and its bounds follow the vertices as in Unity; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Color[] _colors = new Color[0];
        private Dictionary<int, Vector2[]> _uvs = new Dictionary<int, Vector2[]>();
        private int[] _indices = new int[0];
        private MeshTopology _topology;

        public IndexFormat indexFormat { get; set; }

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        /// <summary>
        /// Here bounds is internal and cannot be set from outside, while Unity's Mesh.bounds is
        /// public and settable.
        /// </summary>
        internal Bounds bounds { get; private set; }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();

        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();

        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs) => _uvs[channel] = uvs.ToArray();

        /// <summary>
        /// The submesh argument is ignored and one index list is kept, whereas Unity sets the
        /// indices of the given submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            _indices = (int[])indices.Clone();
            _topology = topology;
        }

        private void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        // The copy that MeshFilter.mesh hands out.
        internal Mesh Copy() => new Mesh
        {
            name = name + " Instance",
            indexFormat = indexFormat,
            _vertices = _vertices,
            _normals = _normals,
            _colors = _colors,
            _uvs = new Dictionary<int, Vector2[]>(_uvs),
            _indices = _indices,
            _topology = _topology,
            bounds = bounds
        };
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
