/*
 * Groups triangle meshes as submeshes and can rebuild them from a Unity mesh or write them back
 * into one. Reading a mesh walks each submesh's index range three indices at a time, builds a
 * fresh vertex for each index from whichever attribute arrays are filled, and collects the
 * triangles into one TriangleMesh per submesh. Writing goes through MeshWrite and then sealing.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class TriangleMeshCollection
    {
        /// <summary>
        /// Set only through Initialize, which every constructor reaches.
        /// </summary>
        private ITriangleMesh[] triangleMeshes;

        public TriangleMeshCollection(TriangleMeshCollection triangleMeshCollection) : this(triangleMeshCollection.TriangleMeshes()) { }
        public TriangleMeshCollection(IEnumerable<Triangle> triangles) : this(new TriangleMesh(triangles).Yield()) { }
        public TriangleMeshCollection(IEnumerable<ITriangleMesh> subMeshes)
        {
            Initialize(subMeshes.ToArray());
        }

        public TriangleMeshCollection(Mesh mesh)
        {
            Vector3[] positions = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector4[] tangents = mesh.tangents;
            Color[] colors = mesh.colors;
            List<Vector2>[] uvs = Uvs(mesh);

            TriangleMesh[] triangleMeshes = new TriangleMesh[mesh.subMeshCount];
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                int[] indices = mesh.triangles;
                UnityEngine.Rendering.SubMeshDescriptor subMesh = mesh.GetSubMesh(i);
                int startIndex = subMesh.indexStart;
                // Example: a submesh with indexStart 6 and indexCount 6 reads indices 6 to 11 as j
                // = 6 and j = 9, filling triangles[0] and triangles[1].
                int endIndex = subMesh.indexStart + subMesh.indexCount;

                Triangle[] triangles = new Triangle[subMesh.indexCount / 3];
                for (int j = startIndex; j < endIndex; j += 3)
                {
                    Vertex[] vertices = new Vertex[3];
                    for (int k = 0; k < 3; k++)
                    {
                        int index = indices[j + k];
                        // A vertex index shared by several triangles yields a separate Vertex
                        // object for each use, built from the same attribute values.
                        List<AVertexAttribute> attributes = VertexAttributes(positions, normals, tangents, colors, uvs, index);
                        vertices[k] = new Vertex(attributes.ToArray());
                    }
                    triangles[(j - startIndex) / 3] = new Triangle(vertices);
                }
                triangleMeshes[i] = new TriangleMesh(triangles);
            }

            Initialize(triangleMeshes);
        }

        private List<AVertexAttribute> VertexAttributes(Vector3[] positions, Vector3[] normals, Vector4[] tangents, Color[] colors, List<Vector2>[] uvs, int index)
        {
            List<AVertexAttribute> vertexAttributes = new List<AVertexAttribute>();
            // An attribute is added only when the mesh has that array at all, so a mesh without
            // colors produces vertices with no ColorAttribute.
            if (positions.Length > 0)
                vertexAttributes.Add(new PositionAttribute(positions[index]));
            if (normals.Length > 0)
                vertexAttributes.Add(new NormalAttribute(normals[index]));
            if (tangents.Length > 0)
                vertexAttributes.Add(new TangentAttribute(tangents[index]));
            if (colors.Length > 0)
                vertexAttributes.Add(new ColorAttribute(colors[index]));
            // Every UV channel was read as Vector2, so all UV data comes back as Uv2Attribute on
            // its original channel index.
            for (int i = 0; i < 8; i++)
            {
                if (uvs[i].Count > 0)
                    vertexAttributes.Add(new Uv2Attribute(i, uvs[i][index]));
            }
            return vertexAttributes;
        }

        private void Initialize(ITriangleMesh[] subMeshes)
        {
            this.triangleMeshes = subMeshes;
        }

        public IEnumerable<ITriangleMesh> TriangleMeshes()
        {
            return triangleMeshes;
        }

        public IEnumerable<Triangle> Triangles()
        {
            return triangleMeshes.SelectMany(s => s.Triangles());
        }

        /// <summary>
        /// Reads all eight UV channels; an empty list marks a channel the mesh does not use.
        /// </summary>
        private List<Vector2>[] Uvs(Mesh mesh)
        {
            int uvCount = 8;
            List<Vector2>[] uvs = new List<Vector2>[uvCount];
            for (int i = 0; i < uvCount; i++)
            {
                uvs[i] = new List<Vector2>();
                mesh.GetUVs(i, uvs[i]);
            }

            return uvs;
        }

        public void Write(Mesh mesh)
        {
            new SealedMeshWrite(new MeshWrite(triangleMeshes)).Write(mesh);
        }

        /// <summary>
        /// Empty when there are no submeshes or when every submesh has no triangles.
        /// </summary>
        public bool IsEmpty()
        {
            if (triangleMeshes.Length == 0) return true;
            return triangleMeshes.All(s => s.IsEmpty());
        }
    }
}
