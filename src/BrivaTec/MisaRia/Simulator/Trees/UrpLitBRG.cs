#if ENABLE_ALTERNATIVE_BRG
using System.Collections.Generic;
using BrivaTec.Framework;
using BrivaTec.MisaRia.Utilities;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace BrivaTec.MisaRia.Simulator.Trees
{
	[System.Serializable]
	public class UrpLitBRG : ICullingActivator
	{
		[field: SerializeField]
		public Mesh Mesh { get; set; }
		[field: SerializeField]
		public List<Material> Materials { get; set; }
		private List<Transform> _transforms = new List<Transform>();
		private List<BatchMaterialID> _materialIds = new List<BatchMaterialID>();
		private int BytesPerInstance = 145;
		private const uint kMetadataSize = 96;
		private const uint kMat4Size = 48;
		private const uint kFloat4NoPadSize = 16;
		private const int kSzInt = 4;
		private uint _instanceCount = 0;
		private NativeArray<bool> _hiddenInstances;
		private BatchRendererGroup _brg;
		private GraphicsBuffer _instanceData;
		private Dictionary<int, List<int>> _instanceIds = new Dictionary<int, List<int>>();
		private BatchID _batchID;
		private BatchMeshID _meshID;
		private NativeArray<float3> _positions; // the positions of idividual instances
		
		public NativeArray<float3> _extents; // the extents of individual instances
		private NativeArray<bool> _cullingResults; // whether the ith instance is culled or not
		[field: SerializeField]
		public bool ApplyScaleToTiling { get; set; }
		
		public CullingType CullingType { get; set; }

		private bool _isInitialized;
		
		public void AddTransform(Transform t, int id)
		{
			if (_transforms == null)
			{
				_transforms = new List<Transform>();
				_instanceIds = new Dictionary<int, List<int>>();
			}

			if (!_instanceIds.ContainsKey(id))
			{
				_instanceIds[id] = new List<int>();
			}
			_transforms.Add(t);
			
			_instanceIds[id].Add(_transforms.Count-1);
			
		}
		
		public void AddTransforms(List<UnityEngine.Transform> t, int id)
		{
			if (_transforms == null)
			{
				_transforms = new List<Transform>();
				_instanceIds = new Dictionary<int, List<int>>();
			}

			if (!_instanceIds.ContainsKey(id))
			{
				_instanceIds[id] = new List<int>();
			}

			for (int i = 0; i < t.Count; i++)
			{
				_instanceIds[id].Add(_transforms.Count + i);
			}
			
			_transforms.AddRange(t);
		}

		public void ClearTransforms()
		{
			if (_transforms == null)
				return;
			_transforms.Clear();
			_instanceIds.Clear();
		}

		
		
		public void Init(List<Transform> transforms)
		{
			_transforms = transforms;
			Init();
		}
		
		private Vector4[] _emissionColors;
		private uint _byteAddressEmissionColor;
		private Vector4[] _colors;
		private uint _byteAddressColor;
		private float[] _cutOffs;
		private uint _byteAddressCutOff;
		
		public void Init()
		{
			BytesPerInstance = 145;
			if (_isInitialized)
			{
				ReInit();
				return;
			}

			if (_transforms == null)
			{
				return;
			}
			_instanceCount = (uint)_transforms.Count;
			_brg = new BatchRendererGroup(OnPerformCulling, System.IntPtr.Zero);

			_meshID = _brg.RegisterMesh(Mesh);
			_materialIds = new List<BatchMaterialID>();

			foreach (Material mat in Materials)
			{
				_materialIds.Add(_brg.RegisterMaterial(mat));
			}
		
			// Allocate instance data buffer
			AllocateInstanceDateBuffer();

			// populate instance buffer
			PopulateInstanceDataBuffer(_transforms);

			_isInitialized = true;
		}
        
		
		
		public void ReInit()
		{
			_brg.RemoveBatch(_batchID);
			DestroyCullingArrays();

			_instanceCount = (uint)_transforms.Count;
			AllocateInstanceDateBuffer();

			// populate instance buffer
			PopulateInstanceDataBuffer(_transforms);
		}

		private void AllocateInstanceDateBuffer()
		{
			_instanceData = new GraphicsBuffer(GraphicsBuffer.Target.Raw,
				BufferCountForInstances(BytesPerInstance, (int)_instanceCount, 128),
				4);
		}

		private void PopulateInstanceDataBuffer(List<Transform> transforms)
		{
			_positions = new NativeArray<float3>((int)_instanceCount, Allocator.Persistent, NativeArrayOptions.ClearMemory);
			_extents = new NativeArray<float3>((int)_instanceCount, Allocator.Persistent, NativeArrayOptions.ClearMemory);
			_cullingResults = new NativeArray<bool>((int)_instanceCount, Allocator.Persistent);
			_hiddenInstances = new NativeArray<bool>((int)_instanceCount, Allocator.Persistent);
			
		 	Matrix4x4[] zero = { Matrix4x4.zero };

			var localToWorlds = new Matrix4x4[_instanceCount];
			var packedLocalToWorlds = new PackedMatrix[_instanceCount];
			var packedWorldToLocals = new PackedMatrix[_instanceCount];
			_colors = new Vector4[_instanceCount];
			_emissionColors = new Vector4[_instanceCount];
			_cutOffs = new float[_instanceCount];
			
			var tiling = new Vector4[_instanceCount];
			
			for(int i = 0; i < _instanceCount; i++)
			{
				var t = transforms[i];
				localToWorlds[i] = t.localToWorldMatrix;
				_positions[i] = t.position;
				_extents[i] = t.GetComponent<Renderer>().bounds.extents;

				packedLocalToWorlds[i] = new PackedMatrix(localToWorlds[i]);
				packedWorldToLocals[i] = new PackedMatrix(localToWorlds[i].inverse);

				_colors[i] = new Vector4(1,1,1,1);
				if (ApplyScaleToTiling)
				{
					tiling[i] = new Vector4(transforms[i].localScale.x, transforms[i].localScale.y, 0, 0);
				}
				else
				{
					tiling[i] = new Vector4(1f, 1f, 0, 0);
				}
				_emissionColors[i] = Vector4.zero;
				
				_cutOffs[i] = 0.3f;
			}

			uint byteAddressObjectToWorld = kMetadataSize;
			uint byteAddressWorldToObject = byteAddressObjectToWorld + kMat4Size * _instanceCount;
			_byteAddressColor = byteAddressWorldToObject + kMat4Size * _instanceCount;
			uint byteAddressTiling = _byteAddressColor + kFloat4NoPadSize * _instanceCount;
			_byteAddressEmissionColor = byteAddressTiling + kFloat4NoPadSize * _instanceCount;
			_byteAddressCutOff = _byteAddressEmissionColor + kFloat4NoPadSize * _instanceCount;
			 
			_instanceData.SetData(zero,          0,0,1);
			_instanceData.SetData(packedLocalToWorlds,  0, (int)(byteAddressObjectToWorld / kMat4Size), packedLocalToWorlds.Length);
			_instanceData.SetData(packedWorldToLocals,  0, (int)(byteAddressWorldToObject / kMat4Size), packedWorldToLocals.Length);
			_instanceData.SetData(_colors,       0, (int)(_byteAddressColor / kFloat4NoPadSize), _colors.Length);
			_instanceData.SetData(tiling,        0, (int)(byteAddressTiling / kFloat4NoPadSize), tiling.Length);
			_instanceData.SetData(_emissionColors, 0, (int)(_byteAddressEmissionColor / kFloat4NoPadSize), _emissionColors.Length);
			_instanceData.SetData(_cutOffs,            0, (int)_byteAddressCutOff/4, _cutOffs.Length);
			
			
			var metadata = new NativeArray<MetadataValue>(6, Allocator.Temp, NativeArrayOptions.ClearMemory);
			// object to world
			metadata[0] = new MetadataValue { NameID = Shader.PropertyToID("unity_ObjectToWorld"), Value = 0x80000000 | byteAddressObjectToWorld };
			// world to object
			metadata[1] = new MetadataValue { NameID = Shader.PropertyToID("unity_WorldToObject"), Value = 0x80000000 | byteAddressWorldToObject };
			// color
			metadata[2] = new MetadataValue { NameID = Shader.PropertyToID("_BaseColor"), Value = 0x80000000 | _byteAddressColor};
			// tiling
			metadata[3] = new MetadataValue { NameID = Shader.PropertyToID("_BaseMap_ST"), Value = 0x80000000 | byteAddressTiling};
			// Emisson color
			metadata[4] = new MetadataValue { NameID = Shader.PropertyToID("_EmissionColor"), Value = 0x80000000 | _byteAddressEmissionColor };
			metadata[5] = new MetadataValue { NameID = Shader.PropertyToID("_Cutoff"), Value = 0x80000000 | _byteAddressCutOff};
			
			_batchID = _brg.AddBatch(metadata, _instanceData.bufferHandle);

		}

		public void SetEmissionColorInstance(int instanceID, Color color)
		{
			var indices = GetIndices(instanceID);
			if (indices == null)
				return;
			for (int i = 0; i < indices.Count; i++)
			{
				_emissionColors[indices[i]] = color;
			}
			
			_instanceData.SetData(_emissionColors, 0, (int)(_byteAddressEmissionColor / kFloat4NoPadSize), _emissionColors.Length);
		}

		public void SetAlphaCutThreshold(int instanceID, float threshold)
		{
			var indices = GetIndices(instanceID);
			if (indices == null)
				return;
			for (int i = 0; i < indices.Count; i++)
			{
				_cutOffs[indices[i]] = threshold;
			}
			
			_instanceData.SetData(_cutOffs, 0, (int)_byteAddressCutOff/4, _cutOffs.Length);
		}

		private List<int> GetIndices(int instanceID)
		{
			if (_transforms == null || _transforms.Count == 0)
				return null;
			_instanceIds.TryGetValue(instanceID, out List<int> indices);
			return indices;
		}

		public void SetVisibility(int instanceId, bool value)
		{
			var indices = GetIndices(instanceId);
			if (indices == null)
				return;
			for (int i = 0; i < indices.Count; i++)
			{
				_hiddenInstances[indices[i]] = !value;
			}
		}

		private int BufferCountForInstances(int bytesPerInstance, int numInstances, int extraBytes = 0)
		{
			// Round byte counts to int multiples
			bytesPerInstance = (bytesPerInstance + kSzInt - 1) / kSzInt * kSzInt;
			extraBytes = (extraBytes + kSzInt - 1) / kSzInt * kSzInt;
			return (bytesPerInstance * numInstances + extraBytes) / kSzInt;
		}
		
		public unsafe JobHandle OnPerformCulling(BatchRendererGroup rendererGroup,
		    BatchCullingContext cullingContext,
		    BatchCullingOutput cullingOutput,
		    System.IntPtr userContext)
		{
			if(!BrgUtility.MainCameraFrustumPlanes.IsCreated)
				return new JobHandle();
			
			int alignment = UnsafeUtility.AlignOf<long>();

			BatchCullingOutputDrawCommands* drawCommands = (BatchCullingOutputDrawCommands*)cullingOutput.drawCommands.GetUnsafePtr();
			CullingJob cullingJob = new CullingJob
			{
				frustumPlanes = BrgUtility.MainCameraFrustumPlanes,
				positions = _positions,
				extents = _extents,
				results = _cullingResults,
			};

			var jobHandle = cullingJob.Schedule((int)_instanceCount, 32, new JobHandle());

			// Wait for the job to complete before accessing it's results and writing to memory.
			jobHandle.Complete();
			
			int visibleCount = 0;
			if (CullingType != CullingType.All)
			{
				for (int i = 0; i < _instanceCount; i++)
				{
					if ((!_hiddenInstances[i] && _cullingResults[i]) || CullingType == CullingType.None)
					{
						visibleCount+=1;
					}
				}
			}

			int totalCount = _materialIds.Count;
			
			drawCommands->drawCommands = (BatchDrawCommand*)UnsafeUtility.Malloc(
				totalCount * UnsafeUtility.SizeOf<BatchDrawCommand>(),
				alignment, Allocator.TempJob);
			drawCommands->drawRanges = (BatchDrawRange*)UnsafeUtility.Malloc(
				UnsafeUtility.SizeOf<BatchDrawRange>(),
				alignment, Allocator.TempJob);
			drawCommands->visibleInstances = (int*)UnsafeUtility.Malloc(
				visibleCount * sizeof(int),
				alignment, Allocator.TempJob);

			drawCommands->drawCommandPickingInstanceIDs = null;
			int visibleIndex = 0;
			if (CullingType != CullingType.All)
			{
				for (int i = 0; i < _instanceCount; i++)
				{
					if ((!_hiddenInstances[i] && _cullingResults[i]) || CullingType == CullingType.None)
					{
						drawCommands->visibleInstances[visibleIndex] = i;
						visibleIndex++;
					}
				}
			}

			drawCommands->visibleInstanceCount = visibleCount;
			drawCommands->drawCommandCount = totalCount;
			drawCommands->drawRangeCount = 1;
			drawCommands->instanceSortingPositions = null;
			drawCommands->instanceSortingPositionFloatCount = 0;

			drawCommands->drawRanges[0].drawCommandsBegin = 0;
			drawCommands->drawRanges[0].drawCommandsCount = (uint) totalCount;

			// Configure rendering settings over the draw range
			drawCommands->drawRanges[0].filterSettings = new BatchFilterSettings
			{
				renderingLayerMask = 0xffffffff,
				layer = 0,
				shadowCastingMode = ShadowCastingMode.On,
				receiveShadows = true,
				staticShadowCaster = true,
				allDepthSorted = false
			};
			
			// Make a draw command
			for(int i = 0; i < totalCount; i++)
			{
				drawCommands->drawCommands[i].visibleOffset = 0;

				drawCommands->drawCommands[i].batchID = _batchID;
				drawCommands->drawCommands[i].materialID = _materialIds[i];
				drawCommands->drawCommands[i].meshID = _meshID;
				drawCommands->drawCommands[i].submeshIndex = (ushort)i;
				// Make it visible to all split state bit masks
				drawCommands->drawCommands[i].splitVisibilityMask = 0xff;
				// Assign flags if necessary
				drawCommands->drawCommands[i].flags = 0;
				drawCommands->drawCommands[i].sortingPosition = 0;
				drawCommands->drawCommands[i].visibleCount = (uint) visibleCount;
			}

			return new JobHandle();
		}

		public void Destroy()
		{
			_brg?.Dispose();
			_instanceData?.Dispose();
			if(_cullingResults.IsCreated)
				_cullingResults.Dispose();

			if (_positions.IsCreated)
			{
				_positions.Dispose();
			}

			if (_extents.IsCreated)
			{
				_extents.Dispose();
			}

			if (_hiddenInstances.IsCreated)
			{
				_hiddenInstances.Dispose();
			}
		}
		
		private void DestroyCullingArrays()
		{
			_instanceData?.Dispose();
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

			if (_hiddenInstances.IsCreated)
			{
				_hiddenInstances.Dispose();
			}
		}
	}
}
#endif
