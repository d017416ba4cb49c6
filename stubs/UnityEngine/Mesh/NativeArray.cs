// Stands in for Unity.Collections' NativeArray<T>, Allocator and NativeArrayOptions (a managed array behind it).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
        AudioKernel = 5,
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1,
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        internal T[] m_Array;

        /// <summary>
        /// This stub ignores the allocator and options, so the managed array always starts zeroed
        /// and any allocator is accepted. Unity's NativeArray leaves the contents undefined under
        /// UninitializedMemory and throws for Allocator.Invalid or Allocator.None.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            m_Array = new T[length];
        }
        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            m_Array = (T[])array.Clone();
        }
        public NativeArray(NativeArray<T> array, Allocator allocator)
        {
            m_Array = (T[])array.m_Array.Clone();
        }

        public int Length => m_Array == null ? 0 : m_Array.Length;

        public T this[int index]
        {
            get => m_Array[index];
            set => m_Array[index] = value;
        }

        // Memory is managed; disposing only forgets the array.
        public void Dispose() => m_Array = null;

        public T[] ToArray() => m_Array == null ? new T[0] : (T[])m_Array.Clone();
        public void CopyFrom(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(array, m_Array, array.Length);
        }
        public void CopyFrom(NativeArray<T> array) => CopyFrom(array.m_Array);
        public void CopyTo(T[] array)
        {
            if (array.Length != Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(m_Array, array, array.Length);
        }
        public void CopyTo(NativeArray<T> array) => CopyTo(array.m_Array);

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(m_Array ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(NativeArray<T> other) => ReferenceEquals(m_Array, other.m_Array);
        public override bool Equals(object obj) => obj is NativeArray<T> other && Equals(other);
        public override int GetHashCode() => m_Array == null ? 0 : m_Array.GetHashCode();
        public static bool operator ==(NativeArray<T> left, NativeArray<T> right) => left.Equals(right);
        public static bool operator !=(NativeArray<T> left, NativeArray<T> right) => !left.Equals(right);
    }
}
