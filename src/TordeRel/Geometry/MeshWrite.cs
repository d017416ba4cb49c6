/*
 * Turns triangle meshes into a Unity mesh with one submesh per triangle mesh. Vertices of all
 * triangles are gathered into one shared array, and each appends its attributes to parallel
 * buffers that are copied onto the mesh. Each triangle vertex is then mapped back to its buffer
 * position to build the submesh index lists.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class MeshWrite : IMeshWrite
    {
        /// <summary>
        /// Copied to an array at construction, so later changes to the source sequence do not reach
        /// the write.
        /// </summary>
        private readonly ITriangleMesh[] triangleMeshes;

        public MeshWrite(TriangleMeshCollection triangleMeshCollection) : this(triangleMeshCollection.TriangleMeshes()) { }

        public MeshWrite(IEnumerable<ITriangleMesh> triangleMeshes)
        {
            this.triangleMeshes = triangleMeshes.ToArray();
        }

        public void Write(Mesh mesh)
        {
            // All submeshes share this array, and a vertex's position in it is its index in every
            // buffer.
            Vertex[] vertices = triangleMeshes.SelectMany(s => s.Triangles().SelectMany(t => t.Vertices())).OrderedDistinct().ToArray();

            List<Vector3> positions = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector4> tangents = new List<Vector4>();
            List<Color> colors = new List<Color>();
            List<List<Vector2>> uv2s = new List<List<Vector2>>();
            List<List<Vector3>> uv3s = new List<List<Vector3>>();
            List<List<Vector4>> uv4s = new List<List<Vector4>>();

            // Covers UV channels 0 to 7; an attribute with a higher channel would index past these
            // lists.
            for (int i = 0; i < 8; i++)
            {
                uv2s.Add(new List<Vector2>());
                uv3s.Add(new List<Vector3>());
                uv4s.Add(new List<Vector4>());
            }

            foreach (Vertex vertex in vertices)
            {
                vertex.Write(positions, normals, tangents, colors, uv2s, uv3s, uv4s);
            }

            // Clearing first drops old index data that could point past a shorter vertex array;
            // the buffers line up only if every vertex carried the same kinds of attributes.
            mesh.Clear();
            mesh.vertices = positions.ToArray();
            mesh.normals = normals.ToArray();
            mesh.tangents = tangents.ToArray();
            mesh.colors = colors.ToArray();
            // Applied 2D, then 3D, then 4D, so a channel filled in more than one list ends up with
            // the later data.
            WriteUvs(mesh.SetUVs, uv2s.ToArray());
            WriteUvs(mesh.SetUVs, uv3s.ToArray());
            WriteUvs(mesh.SetUVs, uv4s.ToArray());

            mesh.subMeshCount = triangleMeshes.Length;

            Dictionary<Vertex, int> indices = Indices(vertices);


            for (int i = 0; i < triangleMeshes.Length; i++)
            {
                ITriangleMesh subMesh = triangleMeshes[i];
                mesh.SetTriangles(subMesh.Triangles().SelectMany(t => t.Vertices()).Select(v => indices[v]).ToArray(), i);
            }
        }

        /// <summary>
        /// Calls SetUVs only for channels that received data, leaving the rest unset on the mesh.
        /// </summary>
        private void WriteUvs<T>(System.Action<int, List<T>> action, List<T>[] lists)
        {
            if (lists != null)
            {
                for (int i = 0; i < lists.Length; i++)
                {
                    if (lists[i] != null && lists[i].Count > 0)
                    {
                        action(i, lists[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Numbers vertices by first appearance, which matches the order they were written in only
        /// while the array has no repeats.
        /// </summary>
        private Dictionary<Vertex, int> Indices(IEnumerable<Vertex> vertices)
        {
            Dictionary<Vertex, int> indices = new Dictionary<Vertex, int>();
            int index = 0;
            foreach (Vertex vertex in vertices)
            {
                if (!indices.ContainsKey(vertex))
                {
                    indices[vertex] = index;
                    index++;
                }
            }

            return indices;
        }
    }
}
