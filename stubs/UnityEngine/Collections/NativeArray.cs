// Stand-in for Unity.Collections (NativeArray<T>, Allocator) and its LowLevel.Unsafe helpers: the
// elements live in unmanaged memory that stays put, so the pointers the code takes stay valid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }

    public unsafe struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal void* _buffer;
        private int _length;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            }
            // The allocator and options are ignored: memory is zeroed even for
            // UninitializedMemory, which Unity leaves as it finds it, and a length of 0 still
            // takes one byte.
            _buffer = NativeMemory.AllocZeroed((nuint)Math.Max(1, length * Unsafe.SizeOf<T>()));
            _length = length;
        }

        public bool IsCreated => _buffer != null;

        public int Length => _length;

        public T this[int index]
        {
            get => Unsafe.Read<T>(Element(index));
            set => Unsafe.Write(Element(index), value);
        }

        private void* Element(int index)
        {
            if (_buffer == null)
            {
                throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
            }
            if ((uint)index >= (uint)_length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{_length}' Length.");
            }
            return (byte*)_buffer + (long)index * Unsafe.SizeOf<T>();
        }

        public void Dispose()
        {
            if (_buffer == null)
            {
                return;
            }
            NativeMemory.Free(_buffer);
            _buffer = null;
            _length = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _length; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    using SystemUnsafe = System.Runtime.CompilerServices.Unsafe;

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute
    {
    }

    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray._buffer;
    }

    public static unsafe class UnsafeUtility
    {
        /// <summary>
        /// The allocator is ignored here; the block comes from NativeMemory.AlignedAlloc, with a
        /// size of at least one byte.
        /// </summary>
        public static void* Malloc(long size, int alignment, Allocator allocator)
            => NativeMemory.AlignedAlloc((nuint)Math.Max(1L, size), (nuint)alignment);

        public static int SizeOf<T>() where T : struct => SystemUnsafe.SizeOf<T>();

        // The padding that a byte placed before T gets is T's alignment.
        public static int AlignOf<T>() where T : struct => SystemUnsafe.SizeOf<AlignOfHelper<T>>() - SystemUnsafe.SizeOf<T>();

        private struct AlignOfHelper<T> where T : struct
        {
            public byte dummy;
            public T data;
        }
    }
}
