// Stands in for Unity's UnityEngine.Mesh: vertex channels with their formats, one packed index buffer
// split into sub-meshes, bounds. Nothing is uploaded or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        // One vertex attribute: its declared format/dimension/stream and the decoded values (xyzw).
        sealed class Channel
        {
            public VertexAttributeFormat format;
            public int dimension;
            public int stream;
            public Vector4[] data;

            public Channel Copy() => new Channel { format = format, dimension = dimension, stream = stream, data = (Vector4[])data.Clone() };
        }

        readonly SortedDictionary<VertexAttribute, Channel> _channels = new SortedDictionary<VertexAttribute, Channel>();
        int _vertexCount;
        List<int> _indices = new List<int>();
        List<SubMeshDescriptor> _subMeshes = new List<SubMeshDescriptor> { new SubMeshDescriptor(0, 0) };
        Bounds _bounds;
        BoneWeight[] _boneWeights = new BoneWeight[0];
        Matrix4x4[] _bindposes = new Matrix4x4[0];
        bool _readable = true;

        public Mesh()
        {
        }

        // Deep copy of all mesh data, for Object.Instantiate.
        internal Mesh CloneMesh()
        {
            var m = new Mesh();
            m.CopyFrom(this);
            m.name = name;
            return m;
        }

        internal void CopyFrom(Mesh source)
        {
            _channels.Clear();
            foreach (var kv in source._channels) _channels[kv.Key] = kv.Value.Copy();
            _vertexCount = source._vertexCount;
            _indices = new List<int>(source._indices);
            _subMeshes = new List<SubMeshDescriptor>(source._subMeshes);
            _bounds = source._bounds;
            _boneWeights = (BoneWeight[])source._boneWeights.Clone();
            _bindposes = (Matrix4x4[])source._bindposes.Clone();
            indexFormat = source.indexFormat;
            _readable = true;
        }

        #region General

        public bool isReadable => _readable;
        public int vertexCount => _vertexCount;
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        /// <summary>
        /// This stub holds no blend shapes, so the count is always 0. Unity returns the number of
        /// blend shapes stored on the mesh.
        /// </summary>
        public int blendShapeCount => 0;

        public Bounds bounds
        {
            get => _bounds;
            set => _bounds = value;
        }

        public BoneWeight[] boneWeights
        {
            get => (BoneWeight[])_boneWeights.Clone();
            set => _boneWeights = value == null ? new BoneWeight[0] : (BoneWeight[])value.Clone();
        }

        public void Clear() => Clear(true);
        // Removes all vertex data, attributes and indices (the GPU-side layout kept by keepVertexLayout has
        // no counterpart here).
        public void Clear(bool keepVertexLayout)
        {
            _vertexCount = 0;
            _channels.Clear();
            _indices.Clear();
            _subMeshes = new List<SubMeshDescriptor> { new SubMeshDescriptor(0, 0) };
            _bounds = default;
            _boneWeights = new BoneWeight[0];
            _bindposes = new Matrix4x4[0];
        }

        /// <summary>
        /// Optimize does nothing here. Unity's Optimize reorders the index and vertex data for the
        /// GPU, so index values and vertex order can change after the call there, but never in this
        /// stub.
        /// </summary>
        public void Optimize() { }
        public void UploadMeshData(bool markNoLongerReadable)
        {
            // This only clears isReadable, and the data getters keep returning the data. Unity
            // also uploads the data to the GPU, and with markNoLongerReadable it frees the CPU
            // copy, after which its getters log an error instead of returning data.
            if (markNoLongerReadable) _readable = false;
        }

        #endregion

        #region Vertex channels

        void SetVertexCount(int count)
        {
            if (count == _vertexCount) return;
            foreach (var ch in _channels.Values)
            {
                var data = ch.data;
                Array.Resize(ref data, count);
                ch.data = data;
            }
            _vertexCount = count;
        }

        Vector4[] Read(VertexAttribute attr) => _channels.TryGetValue(attr, out var ch) ? ch.data : new Vector4[0];

        bool Write(VertexAttribute attr, Vector4[] data, VertexAttributeFormat format, int dimension, string what)
        {
            if (data == null || data.Length == 0)
            {
                _channels.Remove(attr);
                return true;
            }
            if (attr != VertexAttribute.Position && data.Length != _vertexCount)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return false;
            }
            if (attr == VertexAttribute.Position) SetVertexCount(data.Length);
            _channels[attr] = new Channel { format = format, dimension = dimension, stream = 0, data = data };
            return true;
        }

        static Vector4[] From(Vector3[] a) => a?.Select(v => new Vector4(v.x, v.y, v.z, 0F)).ToArray();
        static Vector4[] From(Vector2[] a) => a?.Select(v => new Vector4(v.x, v.y, 0F, 0F)).ToArray();
        static Vector4[] From(Vector4[] a) => a == null ? null : (Vector4[])a.Clone();
        static Vector4[] From(Color[] a) => a?.Select(c => new Vector4(c.r, c.g, c.b, c.a)).ToArray();
        static Vector4[] From(Color32[] a) => a?.Select(c => new Vector4(c.r / 255F, c.g / 255F, c.b / 255F, c.a / 255F)).ToArray();

        public Vector3[] vertices
        {
            get => Read(VertexAttribute.Position).Select(v => (Vector3)v).ToArray();
            set
            {
                if (value == null || value.Length == 0)
                {
                    // No vertices leave no vertex attributes.
                    _channels.Clear();
                    _vertexCount = 0;
                    return;
                }
                Write(VertexAttribute.Position, From(value), VertexAttributeFormat.Float32, 3, "vertices");
            }
        }

        public Vector3[] normals
        {
            get => Read(VertexAttribute.Normal).Select(v => (Vector3)v).ToArray();
            set => Write(VertexAttribute.Normal, From(value), VertexAttributeFormat.Float32, 3, "normals");
        }

        public Vector4[] tangents
        {
            get => (Vector4[])Read(VertexAttribute.Tangent).Clone();
            set => Write(VertexAttribute.Tangent, From(value), VertexAttributeFormat.Float32, 4, "tangents");
        }

        public Color[] colors
        {
            get => Read(VertexAttribute.Color).Select(v => (Color)v).ToArray();
            set => Write(VertexAttribute.Color, From(value), VertexAttributeFormat.Float32, 4, "colors");
        }

        public Color32[] colors32
        {
            get => Read(VertexAttribute.Color).Select(v => (Color32)(Color)v).ToArray();
            set => Write(VertexAttribute.Color, From(value), VertexAttributeFormat.UNorm8, 4, "colors32");
        }

        Vector2[] GetUV2(int channel) => Read(VertexAttribute.TexCoord0 + channel).Select(v => (Vector2)v).ToArray();
        void SetUV(int channel, Vector4[] data, int dimension) => Write(VertexAttribute.TexCoord0 + channel, data, VertexAttributeFormat.Float32, dimension, channel == 0 ? "uv" : "uv" + (channel + 1));

        public Vector2[] uv { get => GetUV2(0); set => SetUV(0, From(value), 2); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUV(1, From(value), 2); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUV(2, From(value), 2); }
        public Vector2[] uv4 { get => GetUV2(3); set => SetUV(3, From(value), 2); }
        public Vector2[] uv5 { get => GetUV2(4); set => SetUV(4, From(value), 2); }
        public Vector2[] uv6 { get => GetUV2(5); set => SetUV(5, From(value), 2); }
        public Vector2[] uv7 { get => GetUV2(6); set => SetUV(6, From(value), 2); }
        public Vector2[] uv8 { get => GetUV2(7); set => SetUV(7, From(value), 2); }

        static void CheckUVChannel(int channel)
        {
            if (channel < 0 || channel > 7) throw new ArgumentOutOfRangeException(nameof(channel), channel, "The uv index is invalid. Must be in the range 0 to 7.");
        }

        public void GetUVs(int channel, List<Vector2> uvs)
        {
            CheckUVChannel(channel);
            if (uvs == null) throw new ArgumentNullException(nameof(uvs));
            uvs.Clear();
            uvs.AddRange(Read(VertexAttribute.TexCoord0 + channel).Select(v => (Vector2)v));
        }
        public void GetUVs(int channel, List<Vector3> uvs)
        {
            CheckUVChannel(channel);
            if (uvs == null) throw new ArgumentNullException(nameof(uvs));
            uvs.Clear();
            uvs.AddRange(Read(VertexAttribute.TexCoord0 + channel).Select(v => (Vector3)v));
        }
        public void GetUVs(int channel, List<Vector4> uvs)
        {
            CheckUVChannel(channel);
            if (uvs == null) throw new ArgumentNullException(nameof(uvs));
            uvs.Clear();
            uvs.AddRange(Read(VertexAttribute.TexCoord0 + channel));
        }

        public void SetUVs(int channel, List<Vector2> uvs) { CheckUVChannel(channel); SetUV(channel, From(uvs?.ToArray()), 2); }
        public void SetUVs(int channel, List<Vector3> uvs) { CheckUVChannel(channel); SetUV(channel, From(uvs?.ToArray()), 3); }
        public void SetUVs(int channel, List<Vector4> uvs) { CheckUVChannel(channel); SetUV(channel, From(uvs?.ToArray()), 4); }
        public void SetUVs(int channel, Vector2[] uvs) { CheckUVChannel(channel); SetUV(channel, From(uvs), 2); }
        public void SetUVs(int channel, Vector3[] uvs) { CheckUVChannel(channel); SetUV(channel, From(uvs), 3); }
        public void SetUVs(int channel, Vector4[] uvs) { CheckUVChannel(channel); SetUV(channel, From(uvs), 4); }

        /// <summary>
        /// In these list getters a null list throws NullReferenceException from Clear. Unity checks
        /// the argument and throws ArgumentNullException.
        /// </summary>
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(this.vertices); }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(this.normals); }
        public void GetTangents(List<Vector4> tangents) { tangents.Clear(); tangents.AddRange(this.tangents); }
        public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(this.colors); }
        public void GetColors(List<Color32> colors) { colors.Clear(); colors.AddRange(colors32); }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void SetTangents(List<Vector4> inTangents) => tangents = inTangents?.ToArray();
        public void SetTangents(Vector4[] inTangents) => tangents = inTangents;
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();
        public void SetColors(Color32[] inColors) => colors32 = inColors;

        #endregion

        #region Vertex layout

        public int vertexAttributeCount => _channels.Count;

        public VertexAttributeDescriptor[] GetVertexAttributes()
            => _channels.Select(kv => new VertexAttributeDescriptor(kv.Key, kv.Value.format, kv.Value.dimension, kv.Value.stream)).ToArray();

        public int GetVertexAttributes(List<VertexAttributeDescriptor> attributes)
        {
            attributes.Clear();
            attributes.AddRange(GetVertexAttributes());
            return attributes.Count;
        }

        public VertexAttributeDescriptor GetVertexAttribute(int index)
        {
            if (index < 0 || index >= _channels.Count) throw new IndexOutOfRangeException("Specified vertex attribute index (" + index + ") is out of range (count " + _channels.Count + ")");
            return GetVertexAttributes()[index];
        }

        public bool HasVertexAttribute(VertexAttribute attr) => _channels.ContainsKey(attr);
        public int GetVertexAttributeDimension(VertexAttribute attr) => _channels.TryGetValue(attr, out var ch) ? ch.dimension : 0;

        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
        {
            _channels.Clear();
            _vertexCount = vertexCount;
            foreach (var a in attributes ?? new VertexAttributeDescriptor[0])
            {
                if (_channels.ContainsKey(a.attribute)) throw new ArgumentException("Vertex attribute " + a.attribute + " is specified more than once");
                _channels[a.attribute] = new Channel { format = a.format, dimension = a.dimension, stream = a.stream, data = new Vector4[vertexCount] };
            }
        }
        public void SetVertexBufferParams(int vertexCount, NativeArray<VertexAttributeDescriptor> attributes)
            => SetVertexBufferParams(vertexCount, attributes.ToArray());

        public void SetVertexBufferData<T>(NativeArray<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
            => SetVertexBufferData(data.m_Array, dataStart, meshBufferStart, count, stream, flags);
        public void SetVertexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
            => SetVertexBufferData(data.ToArray(), dataStart, meshBufferStart, count, stream, flags);

        // Decodes the raw vertex structs through the layout given to SetVertexBufferParams, so the
        // per-attribute getters see the written values.
        public void SetVertexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (dataStart < 0 || meshBufferStart < 0 || count < 0 || dataStart + count > data.Length)
                throw new ArgumentOutOfRangeException(nameof(count), "Bad start/count arguments");
            var layout = _channels.Where(kv => kv.Value.stream == stream).ToList();
            int stride = layout.Sum(kv => FormatSize(kv.Value.format) * kv.Value.dimension);
            int elementSize = Marshal.SizeOf<T>();
            if (stride == 0) throw new InvalidOperationException("Mesh has no vertex attributes in stream " + stream);
            if (meshBufferStart * stride + count * elementSize > _vertexCount * stride)
                throw new ArgumentOutOfRangeException(nameof(count), "Bad start/count arguments: data would overrun the vertex buffer");
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, dataStart, count));
            int vertices = bytes.Length / stride;
            for (int v = 0; v < vertices; v++)
            {
                int offset = v * stride;
                foreach (var kv in layout)
                {
                    var ch = kv.Value;
                    int size = FormatSize(ch.format);
                    Vector4 value = default;
                    for (int c = 0; c < ch.dimension; c++)
                        value[c] = Decode(bytes.Slice(offset + c * size, size), ch.format);
                    ch.data[meshBufferStart + v] = value;
                    offset += size * ch.dimension;
                }
            }
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        static int FormatSize(VertexAttributeFormat format)
        {
            switch (format)
            {
                case VertexAttributeFormat.Float32:
                case VertexAttributeFormat.UInt32:
                case VertexAttributeFormat.SInt32:
                    return 4;
                case VertexAttributeFormat.Float16:
                case VertexAttributeFormat.UNorm16:
                case VertexAttributeFormat.SNorm16:
                case VertexAttributeFormat.UInt16:
                case VertexAttributeFormat.SInt16:
                    return 2;
                default:
                    return 1;
            }
        }

        static float Decode(ReadOnlySpan<byte> b, VertexAttributeFormat format)
        {
            switch (format)
            {
                case VertexAttributeFormat.Float32: return BitConverter.ToSingle(b);
                case VertexAttributeFormat.Float16: return Mathf.HalfToFloat(BitConverter.ToUInt16(b));
                case VertexAttributeFormat.UNorm8: return b[0] / 255F;
                case VertexAttributeFormat.SNorm8: return Math.Max((sbyte)b[0] / 127F, -1F);
                case VertexAttributeFormat.UNorm16: return BitConverter.ToUInt16(b) / 65535F;
                case VertexAttributeFormat.SNorm16: return Math.Max(BitConverter.ToInt16(b) / 32767F, -1F);
                case VertexAttributeFormat.UInt8: return b[0];
                case VertexAttributeFormat.SInt8: return (sbyte)b[0];
                case VertexAttributeFormat.UInt16: return BitConverter.ToUInt16(b);
                case VertexAttributeFormat.SInt16: return BitConverter.ToInt16(b);
                case VertexAttributeFormat.UInt32: return BitConverter.ToUInt32(b);
                default: return BitConverter.ToInt32(b);
            }
        }

        #endregion

        #region Indices and sub-meshes

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                if (value < 0)
                {
                    Debug.LogError("Mesh.subMeshCount can't be negative");
                    return;
                }
                while (_subMeshes.Count > value) _subMeshes.RemoveAt(_subMeshes.Count - 1);
                int end = _subMeshes.Count == 0 ? 0 : _subMeshes.Max(s => s.indexStart + s.indexCount);
                if (end < _indices.Count) _indices.RemoveRange(end, _indices.Count - end);
                while (_subMeshes.Count < value) _subMeshes.Add(new SubMeshDescriptor(_indices.Count, 0));
            }
        }

        bool CheckSubMesh(int submesh, string what)
        {
            if (submesh < 0 || submesh >= _subMeshes.Count)
            {
                Debug.LogError("Failed " + what + ". Submesh index is out of bounds.");
                return false;
            }
            return true;
        }

        IEnumerable<int> RawIndices(SubMeshDescriptor s, bool applyBaseVertex)
        {
            int add = applyBaseVertex ? s.baseVertex : 0;
            for (int i = 0; i < s.indexCount; i++) yield return _indices[s.indexStart + i] + add;
        }

        // All triangle sub-meshes' indices, one after another.
        public int[] triangles
        {
            get => _subMeshes.Where(s => s.topology == MeshTopology.Triangles).SelectMany(s => RawIndices(s, true)).ToArray();
            set
            {
                var tris = value ?? new int[0];
                if (!ValidIndices(tris, MeshTopology.Triangles, 0, "setting triangles")) return;
                _indices = new List<int>(tris);
                var s = new SubMeshDescriptor(0, tris.Length);
                _subMeshes = new List<SubMeshDescriptor> { WithVertexRange(s) };
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh) => GetTriangles(submesh, true);
        public int[] GetTriangles(int submesh, bool applyBaseVertex)
        {
            if (!CheckSubMesh(submesh, "getting triangles")) return new int[0];
            var s = _subMeshes[submesh];
            return s.topology == MeshTopology.Triangles ? RawIndices(s, applyBaseVertex).ToArray() : new int[0];
        }
        public void GetTriangles(List<int> triangles, int submesh, bool applyBaseVertex = true)
        {
            triangles.Clear();
            triangles.AddRange(GetTriangles(submesh, applyBaseVertex));
        }

        public void SetTriangles(int[] triangles, int submesh) => SetTriangles(triangles, submesh, true, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => SetTriangles(triangles, submesh, calculateBounds, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex)
            => SetIndicesImpl(triangles ?? new int[0], MeshTopology.Triangles, submesh, calculateBounds, baseVertex, "setting triangles");
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetTriangles(triangles?.ToArray(), submesh, calculateBounds, baseVertex);

        public int[] GetIndices(int submesh) => GetIndices(submesh, true);
        public int[] GetIndices(int submesh, bool applyBaseVertex)
        {
            if (!CheckSubMesh(submesh, "getting indices")) return new int[0];
            return RawIndices(_subMeshes[submesh], applyBaseVertex).ToArray();
        }
        public void GetIndices(List<int> indices, int submesh, bool applyBaseVertex = true)
        {
            indices.Clear();
            indices.AddRange(GetIndices(submesh, applyBaseVertex));
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true, 0);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices, topology, submesh, calculateBounds, 0);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex)
            => SetIndicesImpl(indices ?? new int[0], topology, submesh, calculateBounds, baseVertex, "setting indices");
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetIndices(indices?.ToArray(), topology, submesh, calculateBounds, baseVertex);

        public MeshTopology GetTopology(int submesh)
        {
            if (!CheckSubMesh(submesh, "getting topology")) return MeshTopology.Triangles;
            return _subMeshes[submesh].topology;
        }

        static int IndicesPerPrimitive(MeshTopology topology)
        {
            switch (topology)
            {
                case MeshTopology.Triangles: return 3;
                case MeshTopology.Quads: return 4;
                case MeshTopology.Lines: return 2;
                default: return 1;
            }
        }

        bool ValidIndices(int[] indices, MeshTopology topology, int baseVertex, string what)
        {
            if (indices.Length % IndicesPerPrimitive(topology) != 0)
            {
                Debug.LogError("Failed " + what + ". The number of supplied indices must be a multiple of " + IndicesPerPrimitive(topology) + ".");
                return false;
            }
            foreach (int i in indices)
            {
                if (i + baseVertex < 0 || i + baseVertex >= _vertexCount)
                {
                    Debug.LogError("Failed " + what + ". Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + _vertexCount);
                    return false;
                }
            }
            return true;
        }

        // Replaces the sub-mesh's range of the packed index buffer and moves the ranges behind it.
        void SetIndicesImpl(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex, string what)
        {
            if (!CheckSubMesh(submesh, what)) return;
            if (!ValidIndices(indices, topology, baseVertex, what)) return;
            var old = _subMeshes[submesh];
            int oldEnd = old.indexStart + old.indexCount;
            int delta = indices.Length - old.indexCount;
            _indices.RemoveRange(old.indexStart, old.indexCount);
            _indices.InsertRange(old.indexStart, indices);
            for (int j = 0; j < _subMeshes.Count; j++)
            {
                if (j == submesh) continue;
                var s = _subMeshes[j];
                bool behind = s.indexStart > oldEnd || (s.indexStart == oldEnd && !(j < submesh && s.indexCount == 0 && old.indexCount == 0));
                if (behind)
                {
                    s.indexStart += delta;
                    _subMeshes[j] = s;
                }
            }
            var d = new SubMeshDescriptor(old.indexStart, indices.Length, topology) { baseVertex = baseVertex };
            _subMeshes[submesh] = WithVertexRange(d);
            if (calculateBounds) RecalculateBounds();
        }

        SubMeshDescriptor WithVertexRange(SubMeshDescriptor s)
        {
            if (s.indexCount == 0)
            {
                s.firstVertex = 0;
                s.vertexCount = 0;
                s.bounds = default;
                return s;
            }
            int min = int.MaxValue, max = int.MinValue;
            foreach (int i in RawIndices(s, true))
            {
                if (i < min) min = i;
                if (i > max) max = i;
            }
            s.firstVertex = min;
            s.vertexCount = max - min + 1;
            var positions = Read(VertexAttribute.Position);
            if (min >= 0 && max < positions.Length)
            {
                var b = new Bounds(positions[min], Vector3.zero);
                foreach (int i in RawIndices(s, true)) b.Encapsulate(positions[i]);
                s.bounds = b;
            }
            return s;
        }

        public SubMeshDescriptor GetSubMesh(int index)
        {
            if (index < 0 || index >= _subMeshes.Count) throw new IndexOutOfRangeException("Specified sub mesh index (" + index + ") is out of range. Must be greater or equal to 0 and less than subMeshCount (" + _subMeshes.Count + ").");
            return _subMeshes[index];
        }

        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (index < 0 || index >= _subMeshes.Count) throw new IndexOutOfRangeException("Specified sub mesh index (" + index + ") is out of range. Must be greater or equal to 0 and less than subMeshCount (" + _subMeshes.Count + ").");
            if (desc.indexStart < 0 || desc.indexCount < 0 || desc.indexStart + desc.indexCount > _indices.Count)
                throw new ArgumentException("Bad submesh index count: index start " + desc.indexStart + " count " + desc.indexCount + " is out of the index buffer (" + _indices.Count + ")");
            _subMeshes[index] = (flags & MeshUpdateFlags.DontRecalculateBounds) == 0 ? WithVertexRange(desc) : desc;
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        public void SetSubMeshes(SubMeshDescriptor[] desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) => SetSubMeshes(desc, 0, desc?.Length ?? 0, flags);
        public void SetSubMeshes(SubMeshDescriptor[] desc, int start, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            subMeshCount = count;
            for (int i = 0; i < count; i++) SetSubMesh(i, desc[start + i], flags);
        }
        public void SetSubMeshes(List<SubMeshDescriptor> desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) => SetSubMeshes(desc?.ToArray(), flags);
        public void SetSubMeshes(List<SubMeshDescriptor> desc, int start, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) => SetSubMeshes(desc?.ToArray(), start, count, flags);
        public void SetSubMeshes(NativeArray<SubMeshDescriptor> desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) => SetSubMeshes(desc.ToArray(), flags);

        #endregion

        #region Recalculation

        public void RecalculateBounds() => RecalculateBounds(MeshUpdateFlags.Default);
        public void RecalculateBounds(MeshUpdateFlags flags)
        {
            // flags is ignored, and only the whole-mesh bounds are rebuilt from every position.
            // Unity's RecalculateBounds also recomputes each sub-mesh's bounds; here those keep
            // whatever WithVertexRange last stored.
            var positions = Read(VertexAttribute.Position);
            if (positions.Length == 0)
            {
                _bounds = default;
                return;
            }
            var b = new Bounds(positions[0], Vector3.zero);
            for (int i = 1; i < positions.Length; i++) b.Encapsulate(positions[i]);
            _bounds = b;
        }

        IEnumerable<int[]> Triangles()
        {
            foreach (var s in _subMeshes)
            {
                if (s.topology != MeshTopology.Triangles) continue;
                var idx = RawIndices(s, true).ToArray();
                for (int i = 0; i + 2 < idx.Length; i += 3) yield return new[] { idx[i], idx[i + 1], idx[i + 2] };
            }
        }

        // Tangents from UV channel 0 and the normals (w = handedness), Gram-Schmidt orthogonalised.
        public void RecalculateTangents() => RecalculateTangents(MeshUpdateFlags.Default);
        public void RecalculateTangents(MeshUpdateFlags flags)
        {
            if (_vertexCount == 0) return;
            var p = vertices;
            var uvs = uv;
            var nrm = normals;
            if (uvs.Length != _vertexCount || nrm.Length != _vertexCount)
            {
                Debug.LogError("Mesh.RecalculateTangents needs normals and UVs in channel 0");
                return;
            }
            var tan1 = new Vector3[_vertexCount];
            var tan2 = new Vector3[_vertexCount];
            foreach (var t in Triangles())
            {
                Vector3 e1 = p[t[1]] - p[t[0]], e2 = p[t[2]] - p[t[0]];
                Vector2 d1 = uvs[t[1]] - uvs[t[0]], d2 = uvs[t[2]] - uvs[t[0]];
                float det = d1.x * d2.y - d2.x * d1.y;
                if (Mathf.Abs(det) < 1e-12F) continue;
                float r = 1F / det;
                Vector3 sdir = (e1 * d2.y - e2 * d1.y) * r;
                Vector3 tdir = (e2 * d1.x - e1 * d2.x) * r;
                foreach (int v in t) { tan1[v] += sdir; tan2[v] += tdir; }
            }
            var result = new Vector4[_vertexCount];
            for (int i = 0; i < _vertexCount; i++)
            {
                Vector3 nn = nrm[i];
                Vector3 tt = (tan1[i] - nn * Vector3.Dot(nn, tan1[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(nn, tt), tan2[i]) < 0F ? -1F : 1F;
                result[i] = new Vector4(tt.x, tt.y, tt.z, w);
            }
            tangents = result;
        }

        #endregion

        #region CombineMeshes

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) => CombineMeshes(combine, mergeSubMeshes, useMatrices, false);
        // Appends every instance's vertices (transformed when useMatrices) and the indices of its chosen
        // sub-mesh; one sub-mesh in all, or one per instance. Instances without a mesh are skipped.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            // hasLightmapData is never read here. When it is true, Unity transforms each
            // instance's lightmap UVs by that CombineInstance's lightmap scale and offset, so
            // combined lightmap UVs come out differently in the two.
            var parts = combine.Where(c => !ReferenceEquals(c.mesh, null) && c.mesh != null).ToArray();
            var attrs = new SortedDictionary<VertexAttribute, Channel>();
            foreach (var c in parts)
                foreach (var kv in c.mesh._channels)
                    if (!attrs.ContainsKey(kv.Key))
                        attrs[kv.Key] = new Channel { format = kv.Value.format, dimension = kv.Value.dimension, stream = 0 };
            int total = parts.Sum(c => c.mesh._vertexCount);
            var datas = attrs.ToDictionary(kv => kv.Key, kv => new Vector4[total]);
            var subs = new List<(MeshTopology topology, List<int> indices)>();
            int offset = 0;
            foreach (var c in parts)
            {
                var m = c.mesh;
                Matrix4x4 mat = useMatrices ? c.transform : Matrix4x4.identity;
                Matrix4x4 normalMat = mat.inverse.transpose;
                foreach (var kv in attrs)
                {
                    var dst = datas[kv.Key];
                    bool has = m._channels.TryGetValue(kv.Key, out var src);
                    for (int i = 0; i < m._vertexCount; i++)
                    {
                        Vector4 v = has ? src.data[i] : (kv.Key == VertexAttribute.Color ? new Vector4(1, 1, 1, 1) : Vector4.zero);
                        if (has && kv.Key == VertexAttribute.Position) v = mat.MultiplyPoint3x4(v);
                        else if (has && kv.Key == VertexAttribute.Normal) v = normalMat.MultiplyVector(v).normalized;
                        else if (has && kv.Key == VertexAttribute.Tangent)
                        {
                            Vector3 t = mat.MultiplyVector(v).normalized;
                            v = new Vector4(t.x, t.y, t.z, v.w);
                        }
                        dst[offset + i] = v;
                    }
                }
                int sub = c.subMeshIndex;
                if (sub >= 0 && sub < m._subMeshes.Count)
                {
                    var s = m._subMeshes[sub];
                    var idx = m.RawIndices(s, true).Select(i => i + offset).ToList();
                    if (mergeSubMeshes && subs.Count > 0) subs[0].indices.AddRange(idx);
                    else subs.Add((s.topology, idx));
                }
                offset += m._vertexCount;
            }
            Clear(false);
            _vertexCount = total;
            foreach (var kv in attrs)
            {
                kv.Value.data = datas[kv.Key];
                _channels[kv.Key] = kv.Value;
            }
            if (total > ushort.MaxValue + 1) indexFormat = IndexFormat.UInt32;
            subMeshCount = Math.Max(1, subs.Count);
            for (int i = 0; i < subs.Count; i++) SetIndices(subs[i].indices.ToArray(), subs[i].topology, i, false);
            RecalculateBounds();
        }

        #endregion
    }
}
