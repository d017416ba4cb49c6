/*
 * Exercises the geometry libraries on small hand-built inputs: lossless mesh simplification,
 * vertex-buffer repacking, outline extraction from a cell grid, per-submesh triangle meshes, a
 * combination counter and path normalization. Grid supplies the meshes for the simplifier and
 * packing tests, Outlines turns rows of text into polygons, and TwoSubmeshQuad feeds the
 * triangle-mesh tests. Each test builds its own input.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRel.DigitalCounter;
using TordeRel.Geometry;
using TordeRel.Paths;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using ZALVETIA.LosslessMeshSimplifier;
using ZALVETIA.OrthogonalPseudomanifolds;

namespace Tests
{
    /// <summary>
    /// Tests in the xUnit collection "Unity" do not run in parallel with other classes placed in
    /// that same collection.
    /// </summary>
    [Collection("Unity")]
    public class GeometryTests
    {
        // n×n vertices on the XZ plane, vertex (i,0,j) at index j*n+i, normal +Y, uv (i,j)/(n-1).
        static Mesh Grid(int n, float centreHeight = 0f, float centreUvShift = 0f)
        {
            var vertices = new Vector3[n * n];
            var normals = new Vector3[n * n];
            var uvs = new Vector2[n * n];
            for (int j = 0; j < n; j++) {
                for (int i = 0; i < n; i++) {
                    vertices[j * n + i] = new Vector3(i, 0, j);
                    normals[j * n + i] = Vector3.up;
                    // Dividing by n - 1 puts the grid's corners at uv 0 and 1: for n = 3, vertex
                    // (1,0,2) gets uv (0.5, 1).
                    uvs[j * n + i] = new Vector2(i, j) / (n - 1);
                }
            }
            // For n = 3 this is 1*3 + 1 = 4, the middle vertex (1,0,1); only this vertex is raised
            // or uv-shifted, so a single vertex decides whether the grid stays flat and linearly
            // mapped.
            int centre = (n / 2) * n + n / 2;
            vertices[centre].y = centreHeight;
            uvs[centre].x += centreUvShift;
            var triangles = new List<int>();
            for (int j = 0; j < n - 1; j++) {
                for (int i = 0; i < n - 1; i++) {
                    // Cell corners are a at (i,j), b one row up, c diagonally opposite and d one
                    // column over; splitting each cell along a–c gives 4 cells and 8 triangles for
                    // n = 3.
                    int a = j * n + i, b = (j + 1) * n + i, c = (j + 1) * n + i + 1, d = j * n + i + 1;
                    triangles.AddRange(new[] { a, b, c, a, c, d });
                }
            }
            return new Mesh { vertices = vertices, normals = normals, uv = uvs, triangles = triangles.ToArray() };
        }

        [Fact]
        public void FlatGridSimplifiesToTwoTrianglesAndBentGridStays()
        {
            // The flat grid's 9 vertices and 8 triangles become the 4 corners and 2 triangles,
            // which reduces 5 vertices and 6 triangles.
            var flat = new LosslessMeshSimplifier(Grid(3));
            Assert.True(flat.Simplify(out Mesh result));
            Assert.Equal(4, result.vertexCount);
            Assert.Equal(6, result.triangles.Length);
            Assert.Equal(5, flat.Stats.totalVerticesReduced);
            Assert.Equal(6, flat.Stats.totalTrianglesReduced);
            Assert.All(result.vertices, v => Assert.True(v.x == 0 || v.x == 2));

            var bentMesh = Grid(3, centreHeight: 0.5f);
            // With the centre raised by 0.5 the surface is bent, so Simplify returns false and
            // hands back the very mesh it was given.
            Assert.False(new LosslessMeshSimplifier(bentMesh).Simplify(out Mesh same));
            Assert.Same(bentMesh, same);
            Assert.Equal(9, same.vertexCount);
        }

        [Fact]
        public void GridWithDistortedUvOrAnUnsupportedMeshIsLeftAsItIs()
        {
            // The geometry stays flat, so the uv shift of 0.3 on its own is what blocks the merge.
            var mesh = Grid(3, centreUvShift: 0.3f);
            Assert.False(new LosslessMeshSimplifier(mesh).Simplify(out Mesh result));
            Assert.Equal(9, result.vertexCount);

            var skinned = Grid(3);
            // Bone weights make the mesh skinned, and UploadMeshData(true) marks the mesh as no
            // longer readable; the simplifier refuses both.
            skinned.boneWeights = new BoneWeight[9];
            Assert.False(new LosslessMeshSimplifier(skinned).Simplify(out _));
            var unreadable = Grid(3);
            unreadable.UploadMeshData(true);
            Assert.False(new LosslessMeshSimplifier(unreadable).Simplify());
        }

        [Fact]
        public void VertexBufferIsRepackedIntoSmallerFormats()
        {
            var mesh = Grid(2);
            mesh.tangents = Enumerable.Repeat(new Vector4(1, 0, 0, 1), 4).ToArray();
            mesh.colors = Enumerable.Repeat(new Color(1f, 0.5f, 0f, 1f), 4).ToArray();
            var format = VertexBufferSimplifier.VertexBufferFormat.Pos32_Normal8_Tangent8_Color8_1UV16;
            Assert.True(VertexBufferSimplifier.CanSimplify(mesh, format));

            var packed = VertexBufferSimplifier.Simplify(mesh, format);
            // Attributes come back in Unity's stream order: position, normal, tangent, colour,
            // then uv.
            Assert.Equal(new[] { VertexAttributeFormat.Float32, VertexAttributeFormat.SNorm8, VertexAttributeFormat.SNorm8, VertexAttributeFormat.UNorm8, VertexAttributeFormat.Float16 },
                packed.GetVertexAttributes().Select(a => a.format));
            Assert.Equal(mesh.triangles, packed.triangles);
            // Exact equality holds because every value here is 0, 1 or a unit axis, which the
            // smaller formats store without error.
            Assert.Equal(mesh.vertices, packed.vertices);
            Assert.Equal(mesh.normals, packed.normals);
            Assert.Equal(mesh.uv, packed.uv);
            // Colour 0.5 becomes 0.5 × 255 = 127.5, stored as 128.
            Assert.Equal(new Color32(255, 128, 0, 255), packed.colors32[0]);
        }

        static List<Polygon> Outlines(string[] rowsTopDown, out Dictionary<int, List<int>> holesOfFace)
        {
            int h = rowsTopDown.Length, w = rowsTopDown[0].Length;
            var vertices = new List<ZALVETIA.OrthogonalPseudomanifolds.Vertex>();
            // Rows are listed top-down while y counts up from the bottom, so row h − 1 − y is
            // read; cells outside the grid count as empty.
            GridVertexExtractor.GetVertices(w, h, (x, y) => x >= 0 && y >= 0 && x < w && y < h && rowsTopDown[h - 1 - y][x] == '#', vertices);
            var polygons = new List<Polygon>();
            holesOfFace = new Dictionary<int, List<int>>();
            BoundaryExtractor2D.GetBoundary(h, vertices, polygons, holesOfFace);
            return polygons;
        }

        [Fact]
        public void LShapeGivesOneOutlineAndRingAlsoItsHole()
        {
            // The filled cells are (0,0), (1,0) and (0,1), so the outline runs up to (0,2), steps
            // in at (1,1) and comes back along y = 0.
            var l = Outlines(new[] { "#.", "##" }, out var lHoles);
            Assert.Single(l);
            Assert.False(l[0].isHole);
            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, 2), new Vector2(1, 2), new Vector2(1, 1), new Vector2(2, 1), new Vector2(2, 0) }, l[0].vertices);
            Assert.Empty(lHoles[0]);

            // The outer square runs up, right, down while the hole runs up, left, down, turning
            // the opposite way; outline 0 lists the hole as polygon 1.
            var ring = Outlines(new[] { "###", "#.#", "###" }, out var ringHoles);
            Assert.Equal(2, ring.Count);
            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0, 3), new Vector2(3, 3), new Vector2(3, 0) }, ring[0].vertices);
            Assert.True(ring[1].isHole);
            Assert.Equal(new[] { new Vector2(2, 1), new Vector2(2, 2), new Vector2(1, 2), new Vector2(1, 1) }, ring[1].vertices);
            Assert.Equal(new[] { 1 }, ringHoles[0]);
        }

        // 2×2 grid split into two submeshes of one triangle each.
        static Mesh TwoSubmeshQuad()
        {
            var mesh = new Mesh {
                vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1) },
                normals = Enumerable.Repeat(Vector3.up, 4).ToArray(),
                uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
            };
            // The submesh count must be 2 before SetTriangles fills index 1; both triangles share
            // the diagonal between vertices 0 and 3.
            mesh.subMeshCount = 2;
            mesh.SetTriangles(new[] { 0, 2, 3 }, 0);
            mesh.SetTriangles(new[] { 0, 3, 1 }, 1);
            return mesh;
        }

        [Fact]
        public void TriangleMeshesAreReadFilteredAndWrittenBack()
        {
            var collection = new TriangleMeshCollection(TwoSubmeshQuad());
            Assert.Equal(2, collection.TriangleMeshes().Count());
            var all = new TriangleMesh(collection.Triangles());

            // The 0.2 box around (0,0,1) holds only vertex 2, which only submesh 0's triangle
            // uses; one triangle matches and one remains.
            var split = new BoundsTriangleMeshFilter(new Bounds(new Vector3(0, 0, 1), new Vector3(0.2f, 0.2f, 0.2f))).Filter(all);
            Assert.Single(split.Match().Triangles());
            Assert.Single(split.Remainder().Triangles());
            Assert.Single(all.Without(split.Match()).Triangles());

            var written = new Mesh();
            // Write keeps the 4 shared vertices, both submeshes and each triangle's index order,
            // 0,2,3 and 0,3,1.
            collection.Write(written);
            Assert.Equal(4, written.vertexCount);
            Assert.Equal(2, written.subMeshCount);
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1) }, written.GetTriangles(0).Select(i => written.vertices[i]));
            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0) }, written.GetTriangles(1).Select(i => written.uv[i]));
            Assert.Equal(new Bounds(new Vector3(0.5f, 0, 0.5f), new Vector3(1, 0, 1)), written.bounds);
        }

        [Fact]
        public void WithoutRemovesEqualTrianglesOfAnotherRead()
        {
            var mesh = TwoSubmeshQuad();
            var all = new TriangleMesh(new TriangleMeshCollection(mesh).Triangles());
            // The triangles removed come from a second collection over the same mesh, yet all of
            // them go, so matching does not depend on coming from the same read.
            Assert.True(all.Without(new TriangleMeshCollection(mesh)).IsEmpty());
        }

        [Fact]
        public void DigitalCounterEnumeratesEveryCombination()
        {
            var counter = new DigitalCounter<string>(new[] { new[] { "a", "b" }, new[] { "x", "y", "z" } });
            // The last list varies fastest, like digits of a counter: 2 × 3 = 6 combinations.
            Assert.Equal(new[] { "ax", "ay", "az", "bx", "by", "bz" }, counter.Select(c => string.Concat(c)));
        }

        [Fact]
        public void PathUsesForwardSlashesWithoutTrailingOne()
        {
            // The C# literal is a\b\: backslashes become forward slashes and the trailing one is
            // dropped.
            Assert.Equal("a/b", new Path("a\\b\\").Value());
        }
    }
}
