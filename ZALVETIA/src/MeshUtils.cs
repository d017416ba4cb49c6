/*
 * Splits a Unity mesh into several meshes that each stay at or under a vertex limit, using an
 * octree over the mesh's bounds. Octree.CreateFromMesh copies submesh 0's vertex data into a cubic
 * root node, which keeps only the triangles whose centroid lies inside its box. SliceNode then
 * calls Divide on any node over the limit, and each child takes its triangles from the parent's
 * already compacted lists rather than from the source mesh. A vertex used by triangles in
 * different boxes is copied into each box. Every node keeps its attribute lists parallel to its
 * own vertex list, so CreateMesh can pass them straight to Unity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALVETIA.Essentials.Math;

public class MeshUtils
{
    /// <summary>
    /// The returned meshes are new objects built only from submesh 0 of the input, in octree
    /// traversal order.
    /// </summary>
    public static List<Mesh> SliceMesh(Mesh mesh, int maxVertexCountPerMesh)
    {
        var octree = Octree.CreateFromMesh(mesh);
        return SliceNode(octree, maxVertexCountPerMesh);
    }

    /// <summary>
    /// Depth-first: a node at or under the limit becomes one mesh; otherwise its eight children are
    /// visited in Divide's index order, over-limit children recurse further and empty ones, for
    /// which CreateMesh returns null, are dropped.
    /// </summary>
    private static List<Mesh> SliceNode(OctreeNode node, int maxVertexCountPerMesh)
    {
        // The limit is compared with the node's deduplicated local vertices, not triangle corners;
        // e.g. two triangles sharing an edge count 4 vertices, not 6.
        if (node.VertexCount <= maxVertexCountPerMesh)
        {
            return new List<Mesh> { node.CreateMesh() };
        }

        var meshList = new List<Mesh>();
        // Divide creates and fills all eight children at once, so each child's VertexCount is
        // already final when the loop checks it.
        var children = node.Divide();
        foreach (var child in children)
        {
            if (child.VertexCount > maxVertexCountPerMesh)
            {
                meshList.AddRange(SliceNode(child, maxVertexCountPerMesh));
            }
            else
            {
                var childMesh = child.CreateMesh();
                if (childMesh != null)
                {
                    meshList.Add(childMesh);
                }
            }
        }
        return meshList;
    }

    /// <summary>
    /// One axis-aligned box of the octree, holding the triangles of its source whose centroids fall
    /// inside it, re-indexed into compact local lists.
    /// </summary>
    public class OctreeNode
    {
        Bounds bounds;

        /// <summary>
        /// Maps an index in the source vertex list to this node's local index, so a vertex shared
        /// by several accepted triangles is stored once.
        /// </summary>
        Dictionary<int, int> vertexIndexMapping = new Dictionary<int, int>();

        List<Vector3> vertices = new List<Vector3>();

        List<int> triangles = new List<int>();

        /// <summary>
        /// Each attribute list is either empty, when the source had no such data, or exactly
        /// parallel to vertices with one entry per local vertex.
        /// </summary>
        List<Vector3> normals = new List<Vector3>();

        List<Vector4> tangents = new List<Vector4>();

        List<Color> colors = new List<Color>();

        /// <summary>
        /// UV channels are always stored as Vector4 whatever the source dimension; GetUV narrows
        /// them again when the mesh is built.
        /// </summary>
        List<Vector4> uv0 = new List<Vector4>();

        List<Vector4> uv1 = new List<Vector4>();

        List<Vector4> uv2 = new List<Vector4>();

        List<Vector4> uv3 = new List<Vector4>();

        List<Vector4> uv4 = new List<Vector4>();

        List<Vector4> uv5 = new List<Vector4>();

        List<Vector4> uv6 = new List<Vector4>();

        List<Vector4> uv7 = new List<Vector4>();

        List<Vector3> GetVertices() => vertices;

        List<int> GetTriangles() => triangles;

        List<Vector3> GetNormals() => normals;

        List<Vector4> GetTangents() => tangents;

        List<Color> GetColors() => colors;

        /// <summary>
        /// Component count per UV channel as read from the source mesh; set by ProcessTriangles and
        /// passed unchanged to every child, so GetUV works only after ProcessTriangles has run.
        /// </summary>
        int[] uvDepths;

        (object uv, Type uvType) GetUV(int idx)
        {
            // Any index outside 0 to 7 yields a tuple of two nulls.
            return idx switch
            {
                0 => FixUV(uv0),
                1 => FixUV(uv1),
                2 => FixUV(uv2),
                3 => FixUV(uv3),
                4 => FixUV(uv4),
                5 => FixUV(uv5),
                6 => FixUV(uv6),
                7 => FixUV(uv7),
                _ => default
            };

            (object, Type) FixUV(List<Vector4> uvs)
            {
                // FixUV captures idx from the enclosing method to look up the channel's depth: 2
                // or 3 produce a new list of that narrower vector type, and any other value,
                // including 0 for an absent channel, keeps the Vector4 data.
                return uvDepths[idx] switch
                {
                    2 => ((object)uvs.Select(x => x.XY()).ToList(), typeof(Vector2)),
                    3 => ((object)uvs.Select(x => x.XYZ()).ToList(), typeof(Vector3)),
                    _ => ((object)uvs.ToList(), typeof(Vector4))
                };
            }
        }

        public OctreeNode(Bounds bounds)
        {
            this.bounds = bounds;
        }

        /// <summary>
        /// Only vertices referenced by accepted triangles are counted, because vertices are added
        /// lazily as triangles are accepted.
        /// </summary>
        public int VertexCount => vertices.Count;

        /// <summary>
        /// Source attribute lists are indexed with the entries of meshTriangles, so each must be
        /// empty or at least as long as meshVertices. The index mapping persists, so a second call
        /// would append to this node and reuse earlier indices.
        /// </summary>
        public void ProcessTriangles(List<Vector3> meshVertices, List<int> meshTriangles, List<Vector3> meshNormals, List<Vector4> meshTangents, List<Color> meshColors,
            List<Vector4> meshUV0, List<Vector4> meshUV1, List<Vector4> meshUV2, List<Vector4> meshUV3,
            List<Vector4> meshUV4, List<Vector4> meshUV5, List<Vector4> meshUV6, List<Vector4> meshUV7, int[] uvDepths)
        {
            this.uvDepths = uvDepths;
            for (var i = 0; i < meshTriangles.Count; i += 3)
            {
                var vertexIndex1 = meshTriangles[i];
                var vertexIndex2 = meshTriangles[i + 1];
                var vertexIndex3 = meshTriangles[i + 2];

                var vertex1 = meshVertices[vertexIndex1];
                var vertex2 = meshVertices[vertexIndex2];
                var vertex3 = meshVertices[vertexIndex3];

                // A triangle is taken whole by the one sibling box that holds its centroid;
                // triangles crossing a box face are never cut.
                if (ContainsTriangleCenter(vertex1, vertex2, vertex3))
                {
                    // 如果这些顶点已经被添加，则使用已有的索引
                    if (!vertexIndexMapping.TryGetValue(vertexIndex1, out var newVertexIndex1))
                    {
                        // Reading vertices.Count before the Add gives the slot the vertex is about
                        // to occupy, e.g. 0 for the node's first vertex.
                        newVertexIndex1 = vertices.Count;
                        vertexIndexMapping.Add(vertexIndex1, vertices.Count);
                        vertices.Add(vertex1);
                        // The check is on whether the source has the attribute at all, not per
                        // vertex, which keeps this list either empty or the same length as
                        // vertices.
                        if (meshNormals.Count > 0) normals.Add(meshNormals[vertexIndex1]);
                        if (meshTangents.Count > 0) tangents.Add(meshTangents[vertexIndex1]);
                        if (meshColors.Count > 0) colors.Add(meshColors[vertexIndex1]);
                        WriteTriangleUVs(meshUV0, uv0, vertexIndex1);
                        WriteTriangleUVs(meshUV1, uv1, vertexIndex1);
                        WriteTriangleUVs(meshUV2, uv2, vertexIndex1);
                        WriteTriangleUVs(meshUV3, uv3, vertexIndex1);
                        WriteTriangleUVs(meshUV4, uv4, vertexIndex1);
                        WriteTriangleUVs(meshUV5, uv5, vertexIndex1);
                        WriteTriangleUVs(meshUV6, uv6, vertexIndex1);
                        WriteTriangleUVs(meshUV7, uv7, vertexIndex1);
                    }

                    if (!vertexIndexMapping.TryGetValue(vertexIndex2, out var newVertexIndex2))
                    {
                        newVertexIndex2 = vertices.Count;
                        vertexIndexMapping.Add(vertexIndex2, vertices.Count);
                        vertices.Add(vertex2);
                        if (meshNormals.Count > 0) normals.Add(meshNormals[vertexIndex2]);
                        if (meshTangents.Count > 0) tangents.Add(meshTangents[vertexIndex2]);
                        if (meshColors.Count > 0) colors.Add(meshColors[vertexIndex2]);
                        WriteTriangleUVs(meshUV0, uv0, vertexIndex2);
                        WriteTriangleUVs(meshUV1, uv1, vertexIndex2);
                        WriteTriangleUVs(meshUV2, uv2, vertexIndex2);
                        WriteTriangleUVs(meshUV3, uv3, vertexIndex2);
                        WriteTriangleUVs(meshUV4, uv4, vertexIndex2);
                        WriteTriangleUVs(meshUV5, uv5, vertexIndex2);
                        WriteTriangleUVs(meshUV6, uv6, vertexIndex2);
                        WriteTriangleUVs(meshUV7, uv7, vertexIndex2);
                    }

                    if (!vertexIndexMapping.TryGetValue(vertexIndex3, out var newVertexIndex3))
                    {
                        newVertexIndex3 = vertices.Count;
                        vertexIndexMapping.Add(vertexIndex3, vertices.Count);
                        vertices.Add(vertex3);
                        if (meshNormals.Count > 0) normals.Add(meshNormals[vertexIndex3]);
                        if (meshTangents.Count > 0) tangents.Add(meshTangents[vertexIndex3]);
                        if (meshColors.Count > 0) colors.Add(meshColors[vertexIndex3]);
                        WriteTriangleUVs(meshUV0, uv0, vertexIndex3);
                        WriteTriangleUVs(meshUV1, uv1, vertexIndex3);
                        WriteTriangleUVs(meshUV2, uv2, vertexIndex3);
                        WriteTriangleUVs(meshUV3, uv3, vertexIndex3);
                        WriteTriangleUVs(meshUV4, uv4, vertexIndex3);
                        WriteTriangleUVs(meshUV5, uv5, vertexIndex3);
                        WriteTriangleUVs(meshUV6, uv6, vertexIndex3);
                        WriteTriangleUVs(meshUV7, uv7, vertexIndex3);
                    }

                    // The three local indices are appended in source order, so the triangle keeps
                    // its winding.
                    triangles.Add(newVertexIndex1);
                    triangles.Add(newVertexIndex2);
                    triangles.Add(newVertexIndex3);
                }
            }
        }

        void WriteTriangleUVs(List<Vector4> source, List<Vector4> dest, int idx)
        {
            // An absent channel leaves dest empty instead of padding it, the same rule as for
            // normals, tangents and colours.
            if (source.Count == 0) return;

            dest.Add(source[idx]);
        }

        bool ContainsTriangleCenter(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            var center = (v1 + v2 + v3) / 3;
            var min = bounds.min;
            var max = bounds.max;
            // Min is inclusive and max exclusive, so a centroid on a face shared by two sibling
            // boxes lands in exactly one; e.g. with x ranges [-2,0) and [0,2), a centroid at x = 0
            // goes to the second.
            return center.x >= min.x && center.x < max.x
                && center.y >= min.y && center.y < max.y
                && center.z >= min.z && center.z < max.z;
        }

        /// <summary>
        /// Child index bit 0 chooses the +x half, bit 1 the +y half and bit 2 the +z half, so child
        /// 0 is the all-negative octant and child 7 the all-positive one.
        /// </summary>
        public OctreeNode[] Divide()
        {
            // Only size.x is read, so the box must be a cube; CreateFromMesh makes the root cubic
            // and halving keeps children cubic. Example: size 4 centred at the origin gives
            // halfSize 2, child centres at plus or minus 1 on each axis, and child size 2.
            var halfSize = bounds.size.x / 2;
            var center = bounds.center;

            var childBounds = new Bounds[8];
            childBounds[0] = new Bounds(center + new Vector3(-halfSize / 2, -halfSize / 2, -halfSize / 2), new Vector3(halfSize, halfSize, halfSize));
            childBounds[1] = new Bounds(center + new Vector3(halfSize / 2, -halfSize / 2, -halfSize / 2), new Vector3(halfSize, halfSize, halfSize));
            childBounds[2] = new Bounds(center + new Vector3(-halfSize / 2, halfSize / 2, -halfSize / 2), new Vector3(halfSize, halfSize, halfSize));
            childBounds[3] = new Bounds(center + new Vector3(halfSize / 2, halfSize / 2, -halfSize / 2), new Vector3(halfSize, halfSize, halfSize));
            childBounds[4] = new Bounds(center + new Vector3(-halfSize / 2, -halfSize / 2, halfSize / 2), new Vector3(halfSize, halfSize, halfSize));
            childBounds[5] = new Bounds(center + new Vector3(halfSize / 2, -halfSize / 2, halfSize / 2), new Vector3(halfSize, halfSize, halfSize));
            childBounds[6] = new Bounds(center + new Vector3(-halfSize / 2, halfSize / 2, halfSize / 2), new Vector3(halfSize, halfSize, halfSize));
            childBounds[7] = new Bounds(center + new Vector3(halfSize / 2, halfSize / 2, halfSize / 2), new Vector3(halfSize, halfSize, halfSize));

            var children = new OctreeNode[8];
            for (var i = 0; i < 8; i++)
            {
                var child = new OctreeNode(childBounds[i]);
                children[i] = child;
                // Children read this node's compacted lists, so their index mappings translate
                // this node's local indices, not the original mesh's.
                child.ProcessTriangles(vertices, triangles, normals, tangents, colors, uv0, uv1, uv2, uv3, uv4, uv5, uv6, uv7, uvDepths);
            }

            return children;
        }

        /// <summary>
        /// Returns null for a node with no vertices; otherwise a new Mesh built from this node's
        /// local lists.
        /// </summary>
        public Mesh CreateMesh()
        {
            void SetTargetUV(Mesh mesh, int idx)
            {
                var uv = GetUV(idx);
                // The cast must match the type GetUV reports, since the tuple carries the list
                // only as object.
                if (uv.uvType == typeof(Vector2))
                    mesh.SetUVs(idx, (List<Vector2>)uv.uv);
                else if (uv.uvType == typeof(Vector3))
                    mesh.SetUVs(idx, (List<Vector3>)uv.uv);
                else
                    mesh.SetUVs(idx, (List<Vector4>)uv.uv);
            }

            if (VertexCount == 0) return null;

            var mesh = new Mesh
            {
                indexFormat = VertexCount > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16,
            };
            // Vertices are set before triangles because Unity rejects triangle indices beyond the
            // current vertex count.
            mesh.SetVertices(GetVertices());
            mesh.SetTriangles(GetTriangles(), 0);
            mesh.SetNormals(GetNormals());
            mesh.SetTangents(GetTangents());
            mesh.SetColors(GetColors());
            // All eight channels are written; a channel without data receives an empty list.
            for (var i = 0; i < 8; i++)
            {
                SetTargetUV(mesh, i);
            }
            return mesh;
        }
    }



    public static class Octree
    {
        /// <summary>
        /// Builds and fills only the root; subdivision happens later in SliceNode.
        /// </summary>
        public static OctreeNode CreateFromMesh(Mesh mesh)
        {
            var bounds = mesh.bounds;
            // The bounds become a cube of the largest extent around the same centre, e.g. size (2,
            // 1, 0.5) becomes (2, 2, 2) and then 2.01 on each axis after the margin, reaching
            // 0.005 past each original face.
            bounds.size = Vector3.one * Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
            bounds.size += Vector3.one * 0.01f; // add a small margin to include all triangles on the edges
            var root = new OctreeNode(bounds);

            var meshVertices = new List<Vector3>();
            var meshTriangles = new List<int>();
            mesh.GetVertices(meshVertices);
            var verticeCount = meshVertices.Count;
            var meshNormals = new List<Vector3>(verticeCount);
            var meshTangents = new List<Vector4>(verticeCount);
            var meshColors = new List<Color>(verticeCount);

            var meshUVs = new List<Vector4>[8];
            var meshUVDepths = new int[8];

            // Only submesh 0's triangles are read, so triangles in other submeshes appear in no
            // slice.
            mesh.GetTriangles(meshTriangles, 0);
            mesh.GetNormals(meshNormals);
            mesh.GetTangents(meshTangents);
            mesh.GetColors(meshColors);
            for (var i = 0; i < 8; i++)
            {
                meshUVs[i] = new List<Vector4>(verticeCount);
                // TexCoord0 + i selects channel i's vertex attribute; the component count stored
                // here later decides which vector type the channel is rebuilt with.
                meshUVDepths[i] = mesh.GetVertexAttributeDimension(UnityEngine.Rendering.VertexAttribute.TexCoord0 + i);
                mesh.GetUVs(i, meshUVs[i]);
            }
            root.ProcessTriangles(meshVertices, meshTriangles, meshNormals, meshTangents, meshColors, meshUVs[0], meshUVs[1], meshUVs[2], meshUVs[3], 
                meshUVs[4], meshUVs[5], meshUVs[6], meshUVs[7], meshUVDepths);

            return root;
        }


    }
}
