// Stand-in for UnityEngine.ComputeShader and ComputeBuffer: a compute shader holds the textures and
// buffers set on it and Dispatch runs nothing (no GPU); a buffer holds the data set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        private readonly List<string> _kernels = new List<string>();

        /// <summary>Kernels are numbered in the order they are first asked for.</summary>
        public int FindKernel(string name)
        {
            if (!_kernels.Contains(name))
                _kernels.Add(name);
            return _kernels.IndexOf(name);
        }

        public void SetTexture(int kernelIndex, string name, Texture texture) { }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public sealed class ComputeBuffer : IDisposable
    {
        private Array _data;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
        }

        public int count { get; }
        public int stride { get; }

        public void SetData(Array data) => _data = (Array)data.Clone();

        /// <summary>Copies back what was set (as much as fits).</summary>
        public void GetData(Array data)
        {
            if (_data != null)
                Array.Copy(_data, data, Math.Min(_data.Length, data.Length));
        }

        public void Release() => _data = null;
        public void Dispose() => Release();
    }
}
