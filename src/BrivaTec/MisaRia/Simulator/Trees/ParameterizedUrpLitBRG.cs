/*
 * Draws every instance of one mesh through a BatchRendererGroup, taking each instance's transform
 * from a list of Transforms. Init registers the mesh and materials, allocates a raw GraphicsBuffer
 * and fills it with object-to-world and world-to-object matrices, colours and UV transforms, then
 * adds a batch whose metadata points at those blocks. Unity then calls OnPerformCulling for each
 * culling pass; it frustum-culls the cached positions and extents and writes one draw command per
 * material over the visible instances. ReInit rebuilds the buffer and batch after the transform
 * list changes, and Destroy releases the group and the native arrays.
 */
using System;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using BrivaTec.Framework;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    [Serializable]
    public class ParameterizedUrpLitBRG
    {
        [field: SerializeField] public Mesh Mesh { get; set; }
        [field: SerializeField] public List<Material> Materials { get; set; }
        [field: SerializeField] public Dictionary<ParameterType, string> Parameters { get; set; }
        
        /// <summary>
        /// One value list per configured parameter name, keyed by that name. Init creates the lists
        /// and PopulateInstanceDataBuffer appends one default value per instance to each.
        /// </summary>
        private Dictionary<string, List<PackedMatrix>> _packedMatrixParameters = new Dictionary<string, List<PackedMatrix>>();
        private Dictionary<string, List<float4>> _float4Parameters = new Dictionary<string, List<float4>>();
        private Dictionary<string, List<float>> _floatParameters = new Dictionary<string, List<float>>();
        private Dictionary<string, List<int>> _intParameters = new Dictionary<string, List<int>>();
        private Dictionary<string, List<bool>> _boolParameters = new Dictionary<string, List<bool>>();

        /// <summary>
        /// Source of every instance's world matrix, position and renderer bounds. Init(List) keeps
        /// the caller's list itself, so later edits to that list are picked up by ReInit.
        /// </summary>
        private List<Transform> _transforms = new List<Transform>();

        /// <summary>
        /// Fixed at Init or ReInit from _transforms.Count. The buffer size, the culling arrays and
        /// the culling loops all use it, so transforms added afterwards stay undrawn until ReInit.
        /// </summary>
        private uint _instanceCount;
        private BatchRendererGroup _brg;
        private GraphicsBuffer _instanceData;
        private BatchID _batchID;
        private BatchMeshID _meshID;
        private List<BatchMaterialID> _materialIds = new List<BatchMaterialID>();
        /// <summary>
        /// Used both as the per-instance size and as the extra header space; the extra 128 bytes
        /// cover the 96 bytes that come before the first matrix block.
        /// </summary>
        const int BytesPerInstance = 128;
        /// <summary>
        /// Parallel per-instance arrays for the culling job, filled in PopulateInstanceDataBuffer
        /// and disposed by DestroyCullingArrays or Destroy.
        /// </summary>
        private NativeArray<float3> _positions;
        public NativeArray<float3> _extents;
        private NativeArray<bool> _cullingResults;

        /// <summary>
        /// Set once Init has built the group; any later Init call runs ReInit instead.
        /// </summary>
        private bool _isInitialized = false;
        
        public enum ParameterType
        {
            PackedMatrix,
            Float4,
            Float,
            Int,
            Bool
        }
        /// <summary>
        /// Only edits the list; nothing on the GPU changes until Init or ReInit runs.
        /// </summary>
        public void AddTransform(Transform t)
        {
            if (_transforms == null)
            {
                _transforms = new List<Transform>();
            }
            _transforms.Add(t);
        }
        
        public void AddTransforms(List<Transform> t)
        {
            if (_transforms == null)
            {
                _transforms = new List<Transform>();
            }
            _transforms.AddRange(t);
        }
        
        public void ClearTransforms()
        {
            if (_transforms == null)
            {
                return;
            }
            _transforms.Clear();
        }
        
        /// <summary>
        /// Replaces the list reference without copying it, then builds or rebuilds the batch.
        /// </summary>
        public void Init(List<Transform> transforms)
        {
            _transforms = transforms;
            Init();
        }
        
        public void Init()
        {
            if (_isInitialized)
            {
                ReInit();
                return;
            }
            
            // Parameters maps each type to a single name, so at most one list per type is created
            // here.
            foreach (var parameter in Parameters)
            {
                switch (parameter.Key)
                {
                    case ParameterType.PackedMatrix:
                        _packedMatrixParameters.Add(parameter.Value, new List<PackedMatrix>());
                        break;
                    case ParameterType.Float4:
                        _float4Parameters.Add(parameter.Value, new List<float4>());
                        break;
                    case ParameterType.Float:
                        _floatParameters.Add(parameter.Value, new List<float>());
                        break;
                    case ParameterType.Int:
                        _intParameters.Add(parameter.Value, new List<int>());
                        break;
                    case ParameterType.Bool:
                        _boolParameters.Add(parameter.Value, new List<bool>());
                        break;
                }
            }

            
            // A null list returns before the group is created, which leaves _isInitialized false.
            if (_transforms == null)
            {
                return;
            }
            _instanceCount = (uint)_transforms.Count;

            // Unity calls OnPerformCulling with this group for each culling pass; no user context
            // is passed.
            _brg = new BatchRendererGroup(OnPerformCulling, IntPtr.Zero);
            _meshID = _brg.RegisterMesh(Mesh);
            _materialIds = new List<BatchMaterialID>();
            // Material order matters: the draw command for material i renders submesh i of Mesh.
            foreach (var material in Materials)
            {
                _materialIds.Add(_brg.RegisterMaterial(material));
            }
            
            // The buffer must exist before PopulateInstanceDataBuffer writes into it and adds the
            // batch.
            AllocateInstanceDateBuffer();
            PopulateInstanceDataBuffer(_transforms);

            _isInitialized = true;
        }

        /// <summary>
        /// Rebuilds the buffer, the culling arrays and the batch for the current transform list,
        /// while reusing the group and its mesh and material registrations. It needs a completed
        /// Init because it uses _brg and _batchID.
        /// </summary>
        public void ReInit()
        {
            _brg.RemoveBatch(_batchID);
            DestroyCullingArrays();
            _instanceCount = (uint)_transforms.Count;
            AllocateInstanceDateBuffer();
            PopulateInstanceDataBuffer(_transforms);
        }

        /// <summary>
        /// Raw buffer of 4-byte elements. For 10 instances, BufferCountForInstances(128, 10, 128)
        /// gives (1280 + 128) / 4 = 352 elements.
        /// </summary>
        private void AllocateInstanceDateBuffer()
        {
            _instanceData = new GraphicsBuffer(
                GraphicsBuffer.Target.Raw,
                BufferCountForInstances(BytesPerInstance, (int)_instanceCount, BytesPerInstance),
                sizeof(int));
        }

        /// <summary>
        /// Each transform's object must have a Renderer, because its world bounds extents feed
        /// culling; the position used for culling is the transform's own position.
        /// </summary>
        private void PopulateInstanceDataBuffer(List<Transform> transforms)
        {
            _positions = new NativeArray<float3>((int)_instanceCount, Allocator.Persistent);
            _extents = new NativeArray<float3>((int)_instanceCount, Allocator.Persistent);
            _cullingResults = new NativeArray<bool>((int)_instanceCount, Allocator.Persistent);
            
            // A zero matrix is written at the start of the buffer so that reads from address 0
            // return zeros.
            var zero = new Matrix4x4[] { Matrix4x4.zero };
            var matrices = new Matrix4x4[_instanceCount];
            var packedMatrices = new PackedMatrix[_instanceCount];
            var inverseMatrices = new PackedMatrix[_instanceCount];
            var colors = new Vector4[_instanceCount];            
            var uvTransform = new Vector4[_instanceCount];
            
            for (int i = 0; i < _instanceCount; i++)
            {
                var t = transforms[i];
                matrices[i] = t.localToWorldMatrix;
                _positions[i] = t.position;
                _extents[i] = t.GetComponent<Renderer>().bounds.extents;
                packedMatrices[i] = new PackedMatrix(matrices[i]);
                inverseMatrices[i] = new PackedMatrix(matrices[i].inverse);
                // A white colour and a UV transform with scale 1 and offset 0, so every instance
                // shows the base map unchanged.
                colors[i] = new Vector4(1, 1, 1, 1);
                uvTransform[i] = new Vector4(1, 1, 0, 0);
                // Each configured parameter list gets this instance's world matrix, or a default
                // of 1, (1,1,1,1) or true.
                foreach (var parameter in _packedMatrixParameters)
                {
                    parameter.Value.Add(new PackedMatrix(matrices[i]));
                }
                foreach (var parameter in _float4Parameters)
                {
                    parameter.Value.Add(new Vector4(1, 1, 1, 1));
                }
                foreach (var parameter in _floatParameters)
                {
                    parameter.Value.Add(1);
                }
                foreach (var parameter in _intParameters)
                {
                    parameter.Value.Add(1);
                }
                foreach (var parameter in _boolParameters)
                {
                    parameter.Value.Add(true);
                }
            }
            
            // Blocks are laid out one property at a time, with N values in each. With N instances,
            // world-to-object starts N packed matrices after byte 96, the colours start N packed
            // matrices after that, and the UV transforms start N float4 values after the colours.
            uint objectToWorldOffset = 96;
            uint worldToObjectOffset = (objectToWorldOffset + BrgUtility.SizeOfPackedMatrix * _instanceCount);
            uint colorOffset = (worldToObjectOffset + BrgUtility.SizeOfPackedMatrix * _instanceCount);
            uint uvTransformOffset = (colorOffset + BrgUtility.SizeOfFloat4 * _instanceCount);
            uint previousOffset = uvTransformOffset;
            List<uint> parameterOffsets = new List<uint>();
            if (_packedMatrixParameters.Count > 0)
            {
                parameterOffsets.Add(previousOffset + BrgUtility.SizeOfFloat4 * _instanceCount);
            }
            for (int i = 1; i < _packedMatrixParameters.Count; i++)
            {
                parameterOffsets.Add(parameterOffsets[parameterOffsets.Count - 1] + BrgUtility.SizeOfPackedMatrix * _instanceCount);
            }
            if (parameterOffsets.Count > 0) {previousOffset = parameterOffsets[parameterOffsets.Count - 1];}
            if (_float4Parameters.Count > 0)
            {
                parameterOffsets.Add(previousOffset + BrgUtility.SizeOfPackedMatrix * _instanceCount);
            }
            for (int i = 1; i < _float4Parameters.Count; i++)
            {
                parameterOffsets.Add(parameterOffsets[parameterOffsets.Count - 1] + BrgUtility.SizeOfFloat4 * _instanceCount);
            }
            if (parameterOffsets.Count > 0) {previousOffset = parameterOffsets[parameterOffsets.Count - 1];}

            if (_floatParameters.Count > 0)
            {
                parameterOffsets.Add(previousOffset + BrgUtility.SizeOfFloat4 * _instanceCount);
            }
            for (int i = 1; i < _floatParameters.Count; i++)
            {
                parameterOffsets.Add(parameterOffsets[parameterOffsets.Count - 1] + BrgUtility.SizeOfFloat * _instanceCount);
            }
            if (parameterOffsets.Count > 0) {previousOffset = parameterOffsets[parameterOffsets.Count - 1];}
            
            if (_intParameters.Count > 0)
            {
                parameterOffsets.Add(previousOffset + BrgUtility.SizeOfFloat * _instanceCount);
            }
            for (int i = 1; i < _intParameters.Count; i++)
            {
                parameterOffsets.Add(parameterOffsets[parameterOffsets.Count - 1] + 4 * _instanceCount);
            }

            // SetData's destination index is the byte offset divided by the element size, so each
            // offset must be a multiple of its element size for the data to land where the
            // metadata points.
            _instanceData.SetData(zero, 0, 0, 1);
            _instanceData.SetData(packedMatrices, 0, (int)(objectToWorldOffset / BrgUtility.SizeOfPackedMatrix), packedMatrices.Length);
            _instanceData.SetData(inverseMatrices, 0,(int)(worldToObjectOffset / BrgUtility.SizeOfPackedMatrix), inverseMatrices.Length);
            _instanceData.SetData(colors, 0, (int)(colorOffset / BrgUtility.SizeOfFloat4), colors.Length);
            _instanceData.SetData(uvTransform, 0, (int)( uvTransformOffset / BrgUtility.SizeOfFloat4), uvTransform.Length);

            // Setting the top bit marks each property as a per-instance array starting at the
            // given byte offset, rather than one value shared by all instances.
            var metadata = new NativeArray<MetadataValue>(4, Allocator.Temp);
            metadata[0] = new MetadataValue
            {
                NameID = Shader.PropertyToID("unity_ObjectToWorld"),
                Value = 0x80000000 | objectToWorldOffset
            };
            metadata[1] = new MetadataValue
            {
                NameID = Shader.PropertyToID("unity_WorldToObject"),
                Value = 0x80000000 | (worldToObjectOffset)
            };
            metadata[2] = new MetadataValue
            {
                NameID = Shader.PropertyToID("_BaseColor"),
                Value = 0x80000000 | colorOffset
            }; 
            metadata[3] = new MetadataValue
            {
                NameID = Shader.PropertyToID("_BaseMap_ST"),
                Value = 0x80000000 | uvTransformOffset
            };
            
            // The returned ID is used in every draw command, and ReInit removes it again.
            _batchID = _brg.AddBatch(metadata, _instanceData.bufferHandle);
        }

        // Raw buffers are allocated in ints. This is a utility method that calculates
        // the required number of ints for the data.
        int BufferCountForInstances(int bytesPerInstance, int numInstances, int extraBytes = 0)
        {
            // Round to nearest multiple of 4
            bytesPerInstance = (bytesPerInstance + sizeof(int) - 1) / sizeof(int) * sizeof(int);
            extraBytes = (extraBytes + sizeof(int) - 1) / sizeof(int) * sizeof(int);
            // Example: a bytesPerInstance of 130 rounds up to 132, so 10 instances with no extra
            // bytes give 1320 / 4 = 330 ints.
            return (bytesPerInstance * numInstances + extraBytes) / sizeof(int);
        }
        
        /// <summary>
        /// Runs culling synchronously and fills cullingOutput with one draw range and one command
        /// per material, all sharing the same list of visible instances.
        /// </summary>
        public unsafe JobHandle OnPerformCulling(
            BatchRendererGroup rendererGroup,
            BatchCullingContext cullingContext,
            BatchCullingOutput cullingOutput,
            IntPtr userContext)
        {
            // Until BrgUtility.MainCameraFrustumPlanes exists, nothing is written to the output,
            // so this pass draws nothing.
            if (!BrgUtility.MainCameraFrustumPlanes.IsCreated)
            {
                //return simple job
                return new JobHandle();
            }
            var alignment = UnsafeUtility.AlignOf<long>();
            var drawCommands = (BatchCullingOutputDrawCommands*)NativeArrayUnsafeUtility.GetUnsafePtr(
                cullingOutput.drawCommands);
            
            CullingJob job = new CullingJob()
            {
                frustumPlanes = BrgUtility.MainCameraFrustumPlanes,
                positions = _positions,
                extents = _extents,
                results = _cullingResults,
            };
            // Completing the job at once makes _cullingResults readable below, which is why a
            // default handle is returned at the end.
            JobHandle handle = job.Schedule((int)_instanceCount, 32);
            handle.Complete();
            
            // Counting first lets the visibleInstances allocation be sized exactly.
            int visibleCount = 0;
            for (int i = 0; i < _instanceCount; i++)
            {
                if(_cullingResults[i])
                {
                    visibleCount++;
                }
            }

            // These arrays use Allocator.TempJob because Unity frees culling output memory itself
            // after rendering.
            drawCommands->drawCommands =
                (BatchDrawCommand*)UnsafeUtility.Malloc(
                    _materialIds.Count * UnsafeUtility.SizeOf<BatchDrawCommand>(),
                    alignment,
                    Allocator.TempJob);
            
            drawCommands->drawRanges =
                (BatchDrawRange*)UnsafeUtility.Malloc(
                    1 * UnsafeUtility.SizeOf<BatchDrawRange>(),
                    alignment,
                    Allocator.TempJob);
            
            drawCommands->visibleInstances =
                (int*)UnsafeUtility.Malloc(
                    visibleCount*sizeof(int),
                    alignment,
                    Allocator.TempJob);

            drawCommands->drawCommandPickingInstanceIDs = null;
            int j = 0;
            // Visible indices are written in ascending order; with results [true, false, true] the
            // list is [0, 2] and visibleCount is 2.
            for (int i = 0; i < _instanceCount; i++)
            {
                if (_cullingResults[i])
                {
                    (*drawCommands).visibleInstances[j] = i;
                    ++j;
                }
            }
            drawCommands->visibleInstanceCount = visibleCount;
            drawCommands->drawCommandCount = _materialIds.Count;
            drawCommands->drawRangeCount = 1;
            drawCommands->instanceSortingPositions = null;
            drawCommands->instanceSortingPositionFloatCount = 0;

            // Configure the single draw range to cover all draw commands
            BatchDrawRange drawRange = new BatchDrawRange();
            drawRange.drawCommandsBegin = 0;
            drawRange.drawCommandsCount = (uint)_materialIds.Count;

            // configure rendering layer and shadowing settings
            drawRange.filterSettings = new BatchFilterSettings
            {
                renderingLayerMask = 0xFFFFFFFF,
                layer = 0,
                shadowCastingMode = ShadowCastingMode.On,
                receiveShadows = true,
                staticShadowCaster = true,
                allDepthSorted = false
            };
            drawCommands->drawRanges[0] = drawRange;
            
            // Each command has a visibleOffset of 0, so every material draws the same instances;
            // with 2 materials and 5 visible instances, two commands each draw 5.
            for (int i = 0; i < _materialIds.Count; i++)
            {
                var drawCommand = new BatchDrawCommand();
                drawCommand.visibleOffset = 0;
                drawCommand.batchID = _batchID;
                drawCommand.materialID = _materialIds[i];
                drawCommand.meshID = _meshID;
                drawCommand.submeshIndex = (ushort)i;
                drawCommand.splitVisibilityMask = 0xff;
                drawCommand.flags = BatchDrawCommandFlags.None;
                drawCommand.sortingPosition = 0;
                drawCommand.visibleCount = (uint)visibleCount;
                drawCommands->drawCommands[i] = drawCommand;
            }
            return new JobHandle();
        }

        /// <summary>
        /// Call this when the renderer is no longer needed; the IsCreated and null checks let it
        /// run even after a partial Init.
        /// </summary>
        public void Destroy()
        {
            if (_brg != null)
            {
                _brg.Dispose();
            }
            if (_cullingResults.IsCreated)
            {
                _cullingResults.Dispose();
            }
            if (_positions.IsCreated)
            {
                _positions.Dispose();
            }
            if (_extents.IsCreated)
            {
                _extents.Dispose();
            }
        }

        /// <summary>
        /// Frees the GPU buffer and the culling arrays before ReInit allocates replacements; the
        /// checks skip anything that was never created.
        /// </summary>
        private void DestroyCullingArrays()
        {
            if (_instanceData != null)
            {
                _instanceData.Dispose();
            }
            if (_positions.IsCreated)
            {
                _positions.Dispose();
            }
            if (_extents.IsCreated)
            {
                _extents.Dispose();
            }

            if (_cullingResults.IsCreated)
            {
                _cullingResults.Dispose();
            }
        }
    }
}
