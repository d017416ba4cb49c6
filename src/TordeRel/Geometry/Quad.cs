/*
 * Builds a flat rectangle from a corner, a tangent space, a size and a color as two triangles over
 * four vertices that share normal, tangent and color, then forwards triangle access and mesh
 * writing to the resulting TriangleMesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class Quad : ITriangleMesh
    {
        private readonly TriangleMesh triangleMesh;

        public Quad(Vector3 corner, ITangentSpace tangentSpace, Vector2 size, Color color)
        {
            // Edges run along the tangent and bitangent, so with tangent (1,0,0), bitangent
            // (0,1,0), corner at the origin and size (2,3), the corners are (0,0,0), (2,0,0),
            // (2,3,0) and (0,3,0).
            Vector3 x = tangentSpace.Tangent();
            Vector3 y = tangentSpace.Bitangent();
            NormalAttribute normal = tangentSpace.NormalAttribute();
            TangentAttribute tangent = tangentSpace.TangentAttribute();
            // Texture coordinates go on UV channel 1 and span 0 to 1 across the quad, so channel 0
            // gets nothing from a quad.
            int channel = 1;
            ColorAttribute colorAttribute = new ColorAttribute(color);

            Vertex a = new Vertex(new AVertexAttribute[] { new PositionAttribute(corner), normal, tangent, new Uv2Attribute(channel, new Vector2(0, 0)), colorAttribute });
            Vertex b = new Vertex(new AVertexAttribute[] { new PositionAttribute(corner + x * size.x), normal, tangent, new Uv2Attribute(channel, new Vector2(1, 0)), colorAttribute });
            Vertex c = new Vertex(new AVertexAttribute[] { new PositionAttribute(corner + x * size.x + y * size.y), normal, tangent, new Uv2Attribute(channel, new Vector2(1, 1)), colorAttribute });
            Vertex d = new Vertex(new AVertexAttribute[] { new PositionAttribute(corner + y * size.y), normal, tangent, new Uv2Attribute(channel, new Vector2(0, 1)), colorAttribute });
            Triangle[] subTriangles = new Triangle[]{
                new Triangle(new Vertex[] { a, c, b }),
                new Triangle(new Vertex[] { a, d, c }),
            };

            triangleMesh = new TriangleMesh(subTriangles);
        }

        public IEnumerable<Triangle> Triangles() => triangleMesh.Triangles();
        public bool IsEmpty() => triangleMesh.IsEmpty();
        public void Write(Mesh mesh) => triangleMesh.Write(mesh);
    }
}
