/*
 * Draws one instanced tree-trunk mesh per entry of `TreeDatas` through a `BatchRendererGroup`, and
 * lets callers tint or hide single trees by their `Id`. `Init` builds the renderer group on its
 * first call. On that call and on each later one, `PopulateInstanceDataBuffer` packs every tree's
 * transform and shader parameters into one raw GPU buffer, one section per property. It then
 * registers that buffer as a batch whose metadata points each shader property at its section. Each
 * frame `OnPerformCulling` runs a frustum-culling job over the stored positions and extents,
 * merges the result with the per-tree hidden flags and the `CullingType` setting, and emits a
 * single draw command listing the visible instance indices. `OnDisable` releases the renderer
 * group and all native and GPU storage.
 */
using System;
using System.Collections.Generic;
using BrivaTec.Framework;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Utilities;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class TreeTrunkBRG : MonoBehaviour, ICullingActivator
    {
        /// <summary>
        /// Must be filled before `Init` is called; its count fixes the number of instances and its
        /// order fixes each tree's instance index.
        /// </summary>
        public List<TreeData> TreeDatas { get; set; }

        [SerializeField]
        private Mesh _treeMesh;
        [SerializeField]
        private Material _treeMaterial;

        /// <summary>
        /// Instance count taken from `TreeDatas` at the last build; it sizes every per-tree array
        /// and the culling loop.
        /// </summary>
        private uint _treeCount;
        /// <summary>
        /// True marks a tree as hidden. The array is freshly allocated and zero-filled on each
        /// rebuild, so every tree starts visible.
        /// </summary>
        NativeArray<bool> _hiddenInstances;

        private BatchMaterialID _materialId;
        private BatchRendererGroup _brg;
        private GraphicsBuffer _instanceData;
        private BatchID _batchID;
        private BatchMeshID _treeMeshID;

        /// <summary>
        /// 3 * 4 * 4 * 4 = 192 bytes per instance, which covers the 188 bytes laid out below: two
        /// packed matrices, three float4 values and eleven floats.
        /// </summary>
        private const int BytesPerInstance = 3 * 4 * 4 * 4; // 4 matrices of 3x4 floats

        /// <summary>
        /// World positions and world-axis extents handed to the culling job; `_cullingResults`
        /// receives one visibility flag per index from that job.
        /// </summary>
        private NativeArray<float3> _treePositions;
        private NativeArray<float3> _treeScales;
        private NativeArray<bool> _cullingResults;

        private bool _isInitialized = false;
        /// <summary>
        /// Maps a tree `Id` to its instance index so `SetColorInstance` and `SetVisibility` can
        /// address one tree.
        /// </summary>
        private Dictionary<int, int> _idIndexDict;

        /// <summary>
        /// Kept as fields together with their byte addresses so one buffer section can be uploaded
        /// again later without recomputing the layout; `SetColorInstance` does this for emission
        /// colors.
        /// </summary>
        private uint _byteAddressColor;
        private uint _byteAddressEmissionColor;
        private Vector4[] _colors;
        private Vector4[] _emissionColors;
        private float[] _torsionCoefArray;
        private uint _byteAddressTorsionCoef;

        public CullingType CullingType { get; set; }

        /// <summary>
        /// The first call creates the renderer group with this object's culling callback and
        /// registers the mesh and material once. Later calls keep those registrations and only
        /// rebuild the batch and buffer from the current `TreeDatas`.
        /// </summary>
        public void Init()
        {
            if (_isInitialized)
            {
                ReinitBrg();
                return;
            }

            _brg = new(OnPerformCulling, IntPtr.Zero);

            _treeMeshID = _brg.RegisterMesh(_treeMesh);

            _materialId = _brg.RegisterMaterial(_treeMaterial);

            _treeCount = (uint)TreeDatas.Count;
            AllocateInstanceDateBuffer();

            PopulateInstanceDataBuffer(TreeDatas);

            _isInitialized = true;
        }

        /// <summary>
        /// The old batch is removed before `DestroyCullingArrays` disposes the GPU buffer it refers
        /// to. Then a new buffer sized for the new tree count is filled and registered.
        /// </summary>
        private void ReinitBrg()
        {
            _brg.RemoveBatch(_batchID);
            DestroyCullingArrays();

            _treeCount = (uint)TreeDatas.Count;
            AllocateInstanceDateBuffer();

            PopulateInstanceDataBuffer(TreeDatas);
        }

        private void AllocateInstanceDateBuffer()
        {
            // `BufferCountForInstances` returns a count of 4-byte elements, matching the stride of
            // `sizeof(int)`. For example, 10 trees give 192 * 10 + 128 = 2048 bytes, which is 512
            // elements.
            _instanceData = new(GraphicsBuffer.Target.Raw, BufferCountForInstances(BytesPerInstance, (int)_treeCount, 128), sizeof(int));
        }

        private void PopulateInstanceDataBuffer(List<TreeData> trees)
        {
            // The dictionary is reused across rebuilds and cleared, so ids from an earlier tree
            // list no longer resolve.
            _idIndexDict ??= new Dictionary<int, int>();
            _idIndexDict.Clear();

            _treePositions = new(Convert.ToInt32(_treeCount), Allocator.Persistent);
            _treeScales = new(Convert.ToInt32(_treeCount), Allocator.Persistent);
            _cullingResults = new(Convert.ToInt32(_treeCount), Allocator.Persistent);
            _hiddenInstances = new(Convert.ToInt32(_treeCount), Allocator.Persistent);

            Matrix4x4[] zeroMatrix = {Matrix4x4.zero};
            Matrix4x4[] objectToWorld = new Matrix4x4[_treeCount];
            PackedMatrix[] objectToWorld3x4 = new PackedMatrix[_treeCount];
            PackedMatrix[] worldToObject3x4 = new PackedMatrix[_treeCount];

            _colors = new Vector4[_treeCount];
            _emissionColors = new Vector4[_treeCount];

            Vector4[] textureAddOffset = new Vector4[_treeCount];
            float[] mossOpacity = new float[_treeCount];
            float[] hasIvy = new float[_treeCount];
            float[] hasBrogne = new float[_treeCount];

            float[] height = new float[_treeCount];
            float[] forkHeight = new float[_treeCount];
            float[] forkAngle = new float[_treeCount];
            float[] diameter = new float[_treeCount];
            _torsionCoefArray = new float[_treeCount];
            float[] torsionFrequency1 = new float[_treeCount];
            float[] torsionFrequency2 = new float[_treeCount];
            float[] torsionStep1 = new float[_treeCount];
            float[] torsionStep2 = new float[_treeCount];

            // Fills all per-tree arrays in list order. A duplicate `Id` makes `Add` throw, which
            // stops the build before anything is uploaded.
            for (int i = 0; i < _treeCount; i++)
            {
                _idIndexDict.Add(trees[i].Id, i);
                var treeData = trees[i];

                // Locates the top of the trunk at the origin.
                Quaternion rotation = Quaternion.identity;
                rotation *= Quaternion.AngleAxis(-treeData.AzimuthAngle, Vector3.up);
                rotation *= Quaternion.AngleAxis(-treeData.ZenitalAngle, Vector3.forward);
                // The final -90° turn about X maps the mesh's local Z axis to world up. That is
                // why the Z scale in the TRS below carries the height, before the zenith tilt
                // about forward and the azimuth turn about up are applied.
                rotation *= Quaternion.Euler(-90, 0, 0);
                var position = treeData.Position;
                float radius = treeData.Diameter * 0.5f;
                // The mesh is placed half a diameter below the tree's position; for a diameter of
                // 0.6 it moves down by 0.3.
                position -= Vector3.up * radius;

                float itemHeight = treeData.Species == TreeSpecies.Spruce ?
                    treeData.Height : treeData.TrunkHeight;
                // For example, a non-spruce trunk height of 10 becomes 10.2.
                itemHeight *= 1.02f; // Add a small percentage to avoid visual glitch on mesh for tree end

                objectToWorld[i] = Matrix4x4.TRS(position, rotation, new Vector3(treeData.Diameter, treeData.Diameter, itemHeight));

                _treePositions[i] = treeData.Position;
                // Culling uses the unshifted position and an axis-aligned extent of (diameter,
                // height, diameter) that ignores the tilt.
                _treeScales[i] = new Vector3(treeData.Diameter, itemHeight, treeData.Diameter);

                objectToWorld3x4[i] = new(objectToWorld[i]);
                // Each instance gets both the matrix and its inverse, packed, because the shader
                // reads both the object-to-world and world-to-object properties.
                worldToObject3x4[i] = new(objectToWorld[i].inverse);

                _colors[i] = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                // Zero emission is the untinted state; `SetColorInstance` overwrites one entry of
                // this array.
                _emissionColors[i] = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);

                // Setting the texture offset shift per trunk (to avoid the totality of tree to have an ivy from the same place)
                textureAddOffset[i] = new Vector4(treeData.Diameter * 4, treeData.TrunkHeight, 0.0f, 0.0f);
                // Drawn anew on every build, so moss coverage changes each time `Init` runs.
                mossOpacity[i] = UnityEngine.Random.Range(0.0f, 1.0f);
                // `_HasIvy` is written as 0 for every tree here.
                hasIvy[i] = 0;
                hasBrogne[i] = treeData.HasBrogne ? 1 : 0;

                height[i] = treeData.TrunkHeight;
                // Trees without fork parameters get 0 for both fork height and fork angle.
                forkHeight[i] = treeData.ForkParams?.ForkHeight ?? 0.0f;
                forkAngle[i] = treeData.ForkParams?.ForkAngle ?? 0.0f;
                diameter[i] = treeData.DiameterAt130;

                _torsionCoefArray[i] = treeData.TorsionParams.Coefficient;
                torsionFrequency1[i] = treeData.TorsionParams.Frequency1;
                torsionFrequency2[i] = treeData.TorsionParams.Frequency2;
                torsionStep1[i] = treeData.TorsionParams.Step1;
                torsionStep2[i] = treeData.TorsionParams.Step2;

            }
            // The buffer consists of these sections:
            // - a leading block of zeroes.
            // - (48 * num) bytes for unity_ObjectToWorld
            // - (48 * num) bytes for unity_WorldToObject
            // - (16 * num) bytes for colors
            // - (16 * num) bytes for emission colors
            // - (16 * num) for the texture scale and offset
            // - (4 * num) for _MossOpacity
            // - ...
            uint byteAddressObjectToWorld = BrgUtility.SizeOfPackedMatrix * 2;
            // Each section starts where the previous one ends. With 10 trees and P =
            // `SizeOfPackedMatrix`, object-to-world starts at 2P, world-to-object at 12P and
            // colors at 22P. Emission colors then start at 22P + 10 * `SizeOfFloat4`.
            uint byteAddressWorldToObject = byteAddressObjectToWorld + BrgUtility.SizeOfPackedMatrix * _treeCount;

            _byteAddressColor = byteAddressWorldToObject + BrgUtility.SizeOfPackedMatrix * _treeCount;
            _byteAddressEmissionColor = _byteAddressColor + BrgUtility.SizeOfFloat4 * _treeCount;
            uint byteAddressTextureScaleOffset = _byteAddressEmissionColor + BrgUtility.SizeOfFloat4 * _treeCount;
            uint byteAddressMossOpacity = byteAddressTextureScaleOffset + BrgUtility.SizeOfFloat4 * _treeCount;
            uint byteAddressHasIvy = byteAddressMossOpacity + BrgUtility.SizeOfFloat * _treeCount;
            uint byteAddressHasBrogne = byteAddressHasIvy + BrgUtility.SizeOfFloat * _treeCount;
            uint byteAddressTreeHeight = byteAddressHasBrogne + BrgUtility.SizeOfFloat * _treeCount;
            uint byteAddressForkHeight = byteAddressTreeHeight + BrgUtility.SizeOfFloat * _treeCount;
            uint byteAddressForkAngle = byteAddressForkHeight + BrgUtility.SizeOfFloat * _treeCount;
            uint byteAddressDiameter = byteAddressForkAngle + BrgUtility.SizeOfFloat * _treeCount;
            _byteAddressTorsionCoef = byteAddressDiameter + BrgUtility.SizeOfFloat * _treeCount;
            uint byteAddressTorsionFrequency1 = _byteAddressTorsionCoef + BrgUtility.SizeOfFloat * _treeCount;
            uint byteAddressTorsionFrequency2 = byteAddressTorsionFrequency1 + BrgUtility.SizeOfFloat * _treeCount;
            uint byteAddressTorsionStep1 = byteAddressTorsionFrequency2 + BrgUtility.SizeOfFloat * _treeCount;
            uint byteAddressTorsionStep2 = byteAddressTorsionStep1 + BrgUtility.SizeOfFloat * _treeCount;

            // Writes one all-zero matrix at the start of the leading block.
            _instanceData.SetData(zeroMatrix, 0, 0, 1);
            // `SetData` takes its start index in elements of the array's type, so each byte
            // address is divided by that type's size. This lands on the intended byte only when
            // the address is a multiple of the element size.
            _instanceData.SetData(objectToWorld3x4, 0, (int)(byteAddressObjectToWorld / BrgUtility.SizeOfPackedMatrix), objectToWorld3x4.Length);
            _instanceData.SetData(worldToObject3x4, 0, (int)(byteAddressWorldToObject / BrgUtility.SizeOfPackedMatrix), worldToObject3x4.Length);
            _instanceData.SetData(_colors, 0, (int)(_byteAddressColor / BrgUtility.SizeOfFloat4), _colors.Length);
            _instanceData.SetData(_emissionColors, 0, (int)(_byteAddressEmissionColor / BrgUtility.SizeOfFloat4), _emissionColors.Length);
            _instanceData.SetData(textureAddOffset, 0, (int)(byteAddressTextureScaleOffset / BrgUtility.SizeOfFloat4), textureAddOffset.Length);
            _instanceData.SetData(mossOpacity, 0, (int)(byteAddressMossOpacity / BrgUtility.SizeOfFloat), mossOpacity.Length);
            _instanceData.SetData(hasIvy, 0, (int)(byteAddressHasIvy / BrgUtility.SizeOfFloat), hasIvy.Length);
            _instanceData.SetData(hasBrogne, 0, (int)(byteAddressHasBrogne / BrgUtility.SizeOfFloat), hasBrogne.Length);
            _instanceData.SetData(height, 0, (int)(byteAddressTreeHeight / BrgUtility.SizeOfFloat), height.Length);
            _instanceData.SetData(forkHeight, 0, (int)(byteAddressForkHeight / BrgUtility.SizeOfFloat), forkHeight.Length);
            _instanceData.SetData(forkAngle, 0, (int)(byteAddressForkAngle / BrgUtility.SizeOfFloat), forkAngle.Length);
            _instanceData.SetData(diameter, 0, (int)(byteAddressDiameter / BrgUtility.SizeOfFloat), diameter.Length);
            _instanceData.SetData(_torsionCoefArray, 0, (int)(_byteAddressTorsionCoef / BrgUtility.SizeOfFloat), _torsionCoefArray.Length);
            _instanceData.SetData(torsionFrequency1, 0, (int)(byteAddressTorsionFrequency1 / BrgUtility.SizeOfFloat), torsionFrequency1.Length);
            _instanceData.SetData(torsionFrequency2, 0, (int)(byteAddressTorsionFrequency2 / BrgUtility.SizeOfFloat), torsionFrequency2.Length);
            _instanceData.SetData(torsionStep1, 0, (int)(byteAddressTorsionStep1 / BrgUtility.SizeOfFloat), torsionStep1.Length);
            _instanceData.SetData(torsionStep2, 0, (int)(byteAddressTorsionStep2 / BrgUtility.SizeOfFloat), torsionStep2.Length);

            // Set up metadata values to point to the instance data. Set the most significant bit 0x80000000 for each value.
            var metadata = new NativeArray<MetadataValue>(17, Allocator.Temp);
            // The high bit marks each property as a per-instance array starting at that byte
            // address; without it, every instance would read one shared value. The array size of
            // 17 must match the number of entries filled here.
            metadata[0] = new MetadataValue { NameID = Shader.PropertyToID("unity_ObjectToWorld"), Value = 0x80000000 | byteAddressObjectToWorld };
            metadata[1] = new MetadataValue { NameID = Shader.PropertyToID("unity_WorldToObject"), Value = 0x80000000 | byteAddressWorldToObject };
            metadata[2] = new MetadataValue { NameID = Shader.PropertyToID("_BaseColor"), Value = 0x80000000 | _byteAddressColor };
            metadata[3] = new MetadataValue { NameID = Shader.PropertyToID("_EmissionColor"), Value = 0x80000000 | _byteAddressEmissionColor };
            metadata[4] = new MetadataValue { NameID = Shader.PropertyToID("_BaseMap_ST"), Value = 0x80000000 | byteAddressTextureScaleOffset };
            metadata[5] = new MetadataValue { NameID = Shader.PropertyToID("_MossOpacity"), Value = 0x80000000 | byteAddressMossOpacity };
            metadata[6] = new MetadataValue { NameID = Shader.PropertyToID("_HasIvy"), Value = 0x80000000 | byteAddressHasIvy };
            metadata[7] = new MetadataValue { NameID = Shader.PropertyToID("_HasBrogne"), Value = 0x80000000 | byteAddressHasBrogne };
            metadata[8] = new MetadataValue { NameID = Shader.PropertyToID("_Height"), Value = 0x80000000 | byteAddressTreeHeight };
            metadata[9] = new MetadataValue { NameID = Shader.PropertyToID("_ForkHeight"), Value = 0x80000000 | byteAddressForkHeight };
            metadata[10] = new MetadataValue { NameID = Shader.PropertyToID("_ForkAngle"), Value = 0x80000000 | byteAddressForkAngle };
            metadata[11] = new MetadataValue { NameID = Shader.PropertyToID("_Diameter"), Value = 0x80000000 | byteAddressDiameter };
            metadata[12] = new MetadataValue { NameID = Shader.PropertyToID("_TorsionCoefficient"), Value = 0x80000000 | _byteAddressTorsionCoef };
            metadata[13] = new MetadataValue { NameID = Shader.PropertyToID("_TorsionFrequency1"), Value = 0x80000000 | byteAddressTorsionFrequency1 };
            metadata[14] = new MetadataValue { NameID = Shader.PropertyToID("_TorsionFrequency2"), Value = 0x80000000 | byteAddressTorsionFrequency2 };
            metadata[15] = new MetadataValue { NameID = Shader.PropertyToID("_TorsionStep1"), Value = 0x80000000 | byteAddressTorsionStep1 };
            metadata[16] = new MetadataValue { NameID = Shader.PropertyToID("_TorsionStep2"), Value = 0x80000000 | byteAddressTorsionStep2 };
            // The batch ID is kept for the culling callback and for `RemoveBatch` on the next
            // rebuild.
            _batchID = _brg.AddBatch(metadata, _instanceData.bufferHandle);
        }

        /// <summary>
        /// Changes the emission color, not `_BaseColor`. An unknown id throws
        /// `KeyNotFoundException`. Each call uploads the whole emission section again, one float4
        /// per tree.
        /// </summary>
        public void SetColorInstance(int instanceID, Color color)
        {
            var index = _idIndexDict[instanceID];
            _emissionColors[index] = color;
            _instanceData.SetData(_emissionColors, 0, (int)(_byteAddressEmissionColor / BrgUtility.SizeOfFloat4), _emissionColors.Length);
        }

        /// <summary>
        /// Only updates the CPU-side flag; the change takes effect at the next culling callback. An
        /// unknown id throws.
        /// </summary>
        public void SetVisibility(int instanceID, bool isVisible)
        {
            var index = _idIndexDict[instanceID];
            _hiddenInstances[index] = !isVisible;
        }

        /// <summary>
        /// Rounds both byte counts up to whole ints, then returns the buffer length in ints. For
        /// example, 190 bytes per instance would round up to 192.
        /// </summary>
        private int BufferCountForInstances(int bytesPerInstance, int numInstances, int extraBytes = 0)
        {
            // Round byte counts to int multiples
            bytesPerInstance = (bytesPerInstance + sizeof(int) - 1) / sizeof(int) * sizeof(int);
            extraBytes = (extraBytes + sizeof(int) - 1) / sizeof(int) * sizeof(int);
            int totalBytes = bytesPerInstance * numInstances + extraBytes;
            return totalBytes / sizeof(int);
        }

        /// <summary>
        /// Called by the renderer group for each culling pass. It emits one draw command covering
        /// only the visible instances and finishes its job before returning.
        /// </summary>
        public unsafe JobHandle OnPerformCulling(BatchRendererGroup rendererGroup, BatchCullingContext cullingContext, BatchCullingOutput cullingOutput, IntPtr userContext)
        {
            // UnsafeUtility.Malloc() requires an alignment, so use the largest integer type's alignment
            // which is a reasonable default.
            int alignment = UnsafeUtility.AlignOf<long>();

            // Acquire a pointer to the BatchCullingOutputDrawCommands struct so you can easily
            // modify it directly.
            var drawCommands = (BatchCullingOutputDrawCommands*)cullingOutput.drawCommands.GetUnsafePtr();

            // Picking instance ids are not generated, so the array of picking ids doesn't need allocating.
            drawCommands->drawCommandPickingInstanceIDs = null;

            // Exactly one draw command and one draw range are allocated, matching the counts of 1
            // set just below.
            drawCommands->drawCommands = (BatchDrawCommand*)UnsafeUtility.Malloc(UnsafeUtility.SizeOf<BatchDrawCommand>(), alignment, Allocator.TempJob);
            drawCommands->drawRanges = (BatchDrawRange*)UnsafeUtility.Malloc(UnsafeUtility.SizeOf<BatchDrawRange>(), alignment, Allocator.TempJob);

            // Enough space is allocated for all instances, although only the visible ones are written.
            drawCommands->visibleInstances = (int*)UnsafeUtility.Malloc(_treeCount * sizeof(int), alignment, Allocator.TempJob);
            drawCommands->drawCommandCount = 1;
            drawCommands->drawRangeCount = 1;

            // No depth sorting is used.
            drawCommands->instanceSortingPositions = null;
            drawCommands->instanceSortingPositionFloatCount = 0;

            // Configure the single draw command to draw the visible instances starting from offset 0 in the array.
            drawCommands->drawCommands[0].visibleOffset = 0;
            drawCommands->drawCommands[0].batchID = _batchID;
            drawCommands->drawCommands[0].materialID = _materialId;
            drawCommands->drawCommands[0].meshID = _treeMeshID;
            drawCommands->drawCommands[0].submeshIndex = 0;
            // 0xff makes the command visible in every split.
            drawCommands->drawCommands[0].splitVisibilityMask = 0xff;
            drawCommands->drawCommands[0].flags = 0;
            drawCommands->drawCommands[0].sortingPosition = 0;

            // Configure the single draw range to cover the single draw command which is at offset 0.
            drawCommands->drawRanges[0].drawCommandsBegin = 0;
            drawCommands->drawRanges[0].drawCommandsCount = 1;

            // The rendering layer mask is used by the Universal Render Pipeline (URP) to figure out
            // which lights must be taken in account for the lighting of this object
            drawCommands->drawRanges[0].filterSettings = new BatchFilterSettings { renderingLayerMask = uint.MaxValue, layer = 0, shadowCastingMode = ShadowCastingMode.On, receiveShadows = true, staticShadowCaster = false, allDepthSorted = false };

            // The job fills `_cullingResults` with one flag per instance index, using the main
            // camera's frustum planes and the stored extents.
            CullingJob job = new()
            {
                frustumPlanes = BrgUtility.MainCameraFrustumPlanes,
                positions = _treePositions,
                extents = _treeScales,
                results = _cullingResults
            };
            JobHandle cullingJobHandle = job.Schedule((int)_treeCount, 32);
            // Completed at once so the results can be read on this thread; this is also why an
            // empty `JobHandle` is returned below.
            cullingJobHandle.Complete();
            int count = 0;
            // With `CullingType.All`, `count` stays 0 and nothing is drawn. With
            // `CullingType.None`, every instance is listed, whatever its hidden flag or frustum
            // result.
            if(CullingType != CullingType.All)
            {
                for (int i = 0; i < _treeCount; i++)
                {
                    // Because `&&` binds tighter than `||`, an instance is drawn when it is both
                    // not hidden and inside the frustum, or whenever the culling type is `None`.
                    if (!_hiddenInstances[i] && _cullingResults[i] || CullingType == CullingType.None)
                    {
                        drawCommands->visibleInstances[count++] = i;
                    }
                }
            }
        
            drawCommands->visibleInstanceCount = count;
            // The visible indices are written from offset 0 in ascending order, so the draw
            // command's count equals the number written.
            drawCommands->drawCommands[0].visibleCount = (uint)count;

            return new JobHandle();
        }

        /// <summary>
        /// Clearing `_isInitialized` makes the next `Init` create a new renderer group and register
        /// the mesh and material again.
        /// </summary>
        void OnDisable()
        {
            _brg?.Dispose();
            _instanceData?.Dispose();
            _treePositions.Dispose();
            _treeScales.Dispose();
            _cullingResults.Dispose();
            _hiddenInstances.Dispose();
            _isInitialized = false;
        }

        /// <summary>
        /// Disposes the GPU buffer and all native per-tree arrays, but leaves the renderer group
        /// and the id dictionary in place for reuse.
        /// </summary>
        private void DestroyCullingArrays()
        {
            _instanceData.Dispose();
            _treePositions.Dispose();
            _treeScales.Dispose();
            _cullingResults.Dispose();
            _hiddenInstances.Dispose();
        }
    }
}
