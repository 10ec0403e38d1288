// Stand-in for the BatchRendererGroup API of Unity 2022.3 (UnityEngine.Rendering): a group keeps
// its registered meshes and materials and its batches' metadata; with nothing drawn, no camera
// asks it to cull, so its culling callback is kept and not called.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine.Rendering
{
    public struct BatchID
    {
        public uint value;
    }

    public struct BatchMeshID
    {
        public uint value;
    }

    public struct BatchMaterialID
    {
        public uint value;
    }

    public struct MetadataValue
    {
        public int NameID;
        public uint Value;
    }

    [Flags]
    public enum BatchDrawCommandFlags
    {
        None = 0,
        FlipWinding = 1,
        HasMotion = 2,
        IsLightMapped = 4,
        HasSortingPosition = 8,
        LODCrossFade = 16
    }

    public struct BatchFilterSettings
    {
        public uint renderingLayerMask;
        public byte layer;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public bool staticShadowCaster;
        public bool allDepthSorted;
    }

    public struct BatchDrawRange
    {
        public uint drawCommandsBegin;
        public uint drawCommandsCount;
        public BatchFilterSettings filterSettings;
    }

    public struct BatchDrawCommand
    {
        public uint visibleOffset;
        public uint visibleCount;
        public BatchID batchID;
        public BatchMaterialID materialID;
        public BatchMeshID meshID;
        public ushort submeshIndex;
        public ushort splitVisibilityMask;
        public BatchDrawCommandFlags flags;
        public int sortingPosition;
    }

    public unsafe struct BatchCullingOutputDrawCommands
    {
        public BatchDrawCommand* drawCommands;
        public int* visibleInstances;
        public BatchDrawRange* drawRanges;
        public float* instanceSortingPositions;
        public int* drawCommandPickingInstanceIDs;
        public int drawCommandCount;
        public int visibleInstanceCount;
        public int drawRangeCount;
        public int instanceSortingPositionFloatCount;
    }

    /// <summary>
    /// This is empty here, whereas Unity's context carries the view type, culling planes and LOD
    /// parameters; the callback is never called, so nothing reads it.
    /// </summary>
    public struct BatchCullingContext
    {
    }

    public struct BatchCullingOutput
    {
        public NativeArray<BatchCullingOutputDrawCommands> drawCommands;
    }

    public class BatchRendererGroup : IDisposable
    {
        private readonly OnPerformCulling _cullingCallback;
        private readonly List<Mesh> _meshes = new List<Mesh>();
        private readonly List<Material> _materials = new List<Material>();
        private readonly Dictionary<uint, (MetadataValue[] metadata, GraphicsBufferHandle buffer)> _batches = new Dictionary<uint, (MetadataValue[], GraphicsBufferHandle)>();
        private uint _lastBatchId;

        public delegate JobHandle OnPerformCulling(BatchRendererGroup rendererGroup, BatchCullingContext cullingContext,
            BatchCullingOutput cullingOutput, IntPtr userContext);

        /// <summary>
        /// The userContext argument is ignored. Unity passes it back to the culling callback on
        /// every cull, but this group only stores the callback and never calls it.
        /// </summary>
        public BatchRendererGroup(OnPerformCulling cullingCallback, IntPtr userContext)
        {
            _cullingCallback = cullingCallback;
        }

        // Ids start at 1 (0 is Unity's null id); registering an object again gives its id again.
        public BatchMeshID RegisterMesh(Mesh mesh) => new BatchMeshID { value = Register(_meshes, mesh) };

        public BatchMaterialID RegisterMaterial(Material material) => new BatchMaterialID { value = Register(_materials, material) };

        public BatchID AddBatch(NativeArray<MetadataValue> batchMetadata, GraphicsBufferHandle buffer)
        {
            var metadata = new MetadataValue[batchMetadata.Length];
            for (int i = 0; i < metadata.Length; i++)
            {
                metadata[i] = batchMetadata[i];
            }
            _batches.Add(++_lastBatchId, (metadata, buffer));
            return new BatchID { value = _lastBatchId };
        }

        public void RemoveBatch(BatchID batchID) => _batches.Remove(batchID.value);

        /// <summary>
        /// This only empties the stub's lists of meshes, materials and batches. Unity's Dispose
        /// also releases the group's engine-side resources.
        /// </summary>
        public void Dispose()
        {
            _meshes.Clear();
            _materials.Clear();
            _batches.Clear();
        }

        private static uint Register<T>(List<T> list, T item) where T : Object
        {
            int index = list.IndexOf(item);
            if (index < 0)
            {
                list.Add(item);
                index = list.Count - 1;
            }
            return (uint)index + 1;
        }
    }
}
