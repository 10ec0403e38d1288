// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer,
// LineRenderer), MeshFilter, LODGroup and ShadowCastingMode: they keep their meshes, materials,
// positions and switches, hand out per-object copies of materials and meshes as Unity does, and
// give world bounds from the mesh and the transform; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each renderer setting as a plain stored value. On the first read of material,
    /// materials or mesh, it swaps the shared asset for a copy and remembers it, so later reads
    /// give that same copy. Bounds are the mesh's box carried through localToWorldMatrix, or the
    /// box around a line's points.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material[] _materials = new Material[0];
        [SerializeField] private ShadowCastingMode _shadowCastingMode = ShadowCastingMode.On;
        private readonly HashSet<Material> _instances = new HashSet<Material>();

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public ShadowCastingMode shadowCastingMode
        {
            get => _shadowCastingMode;
            set => _shadowCastingMode = value;
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // Reading material(s) replaces each shared material by a copy owned by this renderer, once.
        public Material material
        {
            get => _materials.Length == 0 ? null : Instance(0);
            set
            {
                if (_materials.Length == 0)
                {
                    _materials = new Material[1];
                }
                _materials[0] = value;
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                {
                    Instance(i);
                }
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        public Bounds bounds => WorldBounds();

        internal virtual Mesh SourceMesh => null;

        // The world axis-aligned box around the mesh's bounds moved by the transform.
        internal virtual Bounds WorldBounds()
        {
            var mesh = SourceMesh;
            if (mesh == null)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            var m = transform.localToWorldMatrix;
            var e = mesh.bounds.extents;
            var size = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z) * 2f;
            return new Bounds(m.MultiplyPoint3x4(mesh.bounds.center), size);
        }

        private Material Instance(int index)
        {
            var shared = _materials[index];
            if (shared != null && !_instances.Contains(shared))
            {
                shared = shared.Copy();
                _instances.Add(shared);
                _materials[index] = shared;
            }
            return shared;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh SourceMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh _sharedMesh;

        public Mesh sharedMesh
        {
            get => _sharedMesh;
            set => _sharedMesh = value;
        }

        /// <summary>
        /// Bounds here are the shared mesh's box moved by this object's transform, whereas Unity's
        /// SkinnedMeshRenderer takes them from its own localBounds around the root bone.
        /// </summary>
        internal override Mesh SourceMesh => _sharedMesh;
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh _mesh;
        private bool _instanced;

        public Mesh sharedMesh
        {
            get => _mesh;
            set
            {
                _mesh = value;
                _instanced = false;
            }
        }

        // The first read replaces the shared mesh by a copy owned by this filter.
        public Mesh mesh
        {
            get
            {
                if (!_instanced && _mesh != null)
                {
                    _mesh = _mesh.Copy();
                    _instanced = true;
                }
                return _mesh;
            }
            set
            {
                _mesh = value;
                _instanced = true;
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = { Vector3.zero, Vector3.forward };
        [SerializeField] private float _widthMultiplier = 1f;

        public float widthMultiplier
        {
            get => _widthMultiplier;
            set => _widthMultiplier = value;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return _positions[index];
        }

        // The points are in world space.
        internal override Bounds WorldBounds()
        {
            var b = new Bounds(_positions[0], Vector3.zero);
            foreach (var p in _positions)
            {
                b.Encapsulate(p);
            }
            return b;
        }
    }

    public class LODGroup : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}
