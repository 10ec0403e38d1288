// Stand-in for Unity's GPU-side resources (RenderTexture, Graphics.Blit, ComputeShader,
// GraphicsBuffer): they keep what is set on them, a graphics buffer its bytes; nothing is drawn
// and no shader runs.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public bool enableRandomWrite { get; set; }

        /// <summary>
        /// This reports success without allocating anything, whereas Unity's Create makes the
        /// texture on the GPU.
        /// </summary>
        public bool Create() => true;
    }

    public static class Graphics
    {
        /// <summary>
        /// This does nothing, so dest keeps what it had, whereas Unity's Blit copies source into
        /// dest through a shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public sealed class ComputeShader : Object
    {
        private readonly List<string> _kernels = new List<string>();
        private readonly Dictionary<int, Vector4[]> _vectorArrays = new Dictionary<int, Vector4[]>();
        private readonly Dictionary<(int, int), Texture> _textures = new Dictionary<(int, int), Texture>();

        // Kernels are numbered in the order they are first asked for.
        public int FindKernel(string name)
        {
            if (!_kernels.Contains(name))
            {
                _kernels.Add(name);
            }
            return _kernels.IndexOf(name);
        }

        public void SetVectorArray(int nameID, Vector4[] values) => _vectorArrays[nameID] = (Vector4[])values.Clone();

        public void SetTexture(int kernelIndex, int nameID, Texture texture) => _textures[(kernelIndex, nameID)] = texture;

        // Unity's compute shader template declares [numthreads(8,8,1)].
        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
        {
            x = 8;
            y = 8;
            z = 1;
        }

        /// <summary>
        /// This runs nothing, so no texture or buffer changes, whereas Unity's Dispatch runs the
        /// kernel on the GPU.
        /// </summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
        }
    }

    public struct GraphicsBufferHandle
    {
        public uint value;
    }

    public sealed class GraphicsBuffer : IDisposable
    {
        private static uint _nextHandle = 1;
        private byte[] _data;

        public enum Target
        {
            Vertex = 1,
            Index = 2,
            CopySource = 4,
            CopyDestination = 8,
            Structured = 16,
            Raw = 32,
            Append = 64,
            Counter = 128,
            IndirectArguments = 256,
            Constant = 512
        }

        public GraphicsBuffer(Target target, int count, int stride)
        {
            _data = new byte[(long)count * stride];
            bufferHandle = new GraphicsBufferHandle { value = _nextHandle++ };
        }

        public GraphicsBufferHandle bufferHandle { get; }

        // Indices count in elements of the array's type, as in Unity; writes past the end are refused
        // with Unity's error.
        public void SetData(Array data, int managedBufferStartIndex, int graphicsBufferStartIndex, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (managedBufferStartIndex < 0 || graphicsBufferStartIndex < 0 || count < 0 || managedBufferStartIndex + count > data.Length)
            {
                throw new ArgumentOutOfRangeException(
                    $"Bad indices/count arguments (managedBufferStartIndex:{managedBufferStartIndex} graphicsBufferStartIndex:{graphicsBufferStartIndex} count:{count})");
            }
            int elementSize = Marshal.SizeOf(data.GetType().GetElementType());
            long offset = (long)graphicsBufferStartIndex * elementSize;
            int bytes = count * elementSize;
            if (offset + bytes > _data.Length)
            {
                Debug.LogError($"GraphicsBuffer.SetData() : Accessing {bytes} bytes at offset {offset} for GraphicsBuffer of size {_data.Length} bytes is not possible.");
                return;
            }
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject() + managedBufferStartIndex * elementSize, _data, (int)offset, bytes);
            }
            finally
            {
                handle.Free();
            }
        }

        public void Dispose() => _data = new byte[0];
    }
}
