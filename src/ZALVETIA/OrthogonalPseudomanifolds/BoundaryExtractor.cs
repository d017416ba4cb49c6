/*
 * Turns the corner vertices of an orthogonal grid region into closed boundary polygons, and files
 * each hole under the outer polygon that contains it. Corners paired one after another in x-then-y
 * order form vertical edges, and pairs in y-then-x order form horizontal ones. GetBoundary sweeps
 * the vertical edges from left to right. From each edge not yet assigned to a face, it traces a
 * loop by alternating between the two pairings. A per-row array records which face is open on each
 * unit row, which tells whether a newly met loop lies inside an existing face and is therefore a
 * hole.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.OrthogonalPseudomanifolds {
    public static class BoundaryExtractor2D {
        public static void GetBoundary(int gridHeight, List<Vertex> vertices, List<Polygon> polygons,
                                       Dictionary<int, List<int>> holesOfFace) {
            //Sort by x-coordinate for vertical edges
            var xySortedVertices =
                vertices.OrderBy(v => v.position.x).ThenBy(v => v.position.y).ThenBy(v => v.sortingId).ToList();
            //Sort by y-coordinate for escaping loops when forming a path
            var yxSortedVertices =
                vertices.OrderBy(v => v.position.y).ThenBy(v => v.position.x).ToList();
            // Maps every vertical edge of a traced loop to its face id, which for a hole is the
            // enclosing outer polygon's id, so each loop is traced only once.
            var faceOfVerticalEdge = new Dictionary<VerticalEdge, int>(new VerticalEdgeEqualityComparer());
            //-1 means no intersections over segment
            int[] intersectionSegments = new int[gridHeight];
            for (int i = 0; i < intersectionSegments.Length; i++) {
                intersectionSegments[i] = -1;
            }
            // Expects an even vertex count: entries 2k and 2k+1 share an x and are the bottom and
            // top of one vertical edge.
            for (var i = 0; i < xySortedVertices.Count - 1; i += 2) {
                var currentVerticalEdge = new VerticalEdge {
                    bottom = xySortedVertices[i].position, top = xySortedVertices[i + 1].position,
                };
                int face;

                if (!faceOfVerticalEdge.TryGetValue(currentVerticalEdge, out face)) {
                    int newPolygonId = polygons.Count();

                    face = UpdateIntersection(intersectionSegments, currentVerticalEdge, newPolygonId);
                    // Rows already open for some face mean this leftmost edge of the new loop
                    // starts inside that face, so the loop is a hole in it.
                    bool isHole = face >= 0;

                    var currentPolygon = FormPolygon(xySortedVertices, yxSortedVertices, i, isHole);
                    polygons.Add(currentPolygon);

                    if (isHole) {
                        holesOfFace[face].Add(newPolygonId);
                    } else {
                        face = newPolygonId;
                        holesOfFace[face] = new List<int>();
                    }

                    SetFaceOfVerticalEdges(currentPolygon, face, faceOfVerticalEdge);
                } else {
                    // An edge of an already traced loop opens or closes its face's rows as the
                    // sweep passes it.
                    UpdateIntersection(intersectionSegments, currentVerticalEdge, face);
                }
            }

            //Need to reverse holes according for render
            foreach (var holeIndices in holesOfFace.Values) {
                for (int i = 0; i < holeIndices.Count; i++) {
                    int hole = holeIndices[i];
                    polygons[hole].vertices.Reverse();
                }
            }
        }

        //Returns -1 if no intersections
        //Otherwise returns face in which it was intersected
        private static int UpdateIntersection(int[] intersectionSegments, VerticalEdge verticalEdge, int faceId) {
            // Covers unit rows bottom to top-1: an edge from y=2 to y=5 toggles rows 2, 3 and 4.
            int bottom = (int) verticalEdge.bottom.y;
            int top = (int) verticalEdge.top.y - 1;

            int intersectFace = -1;

            // Each row flips between -1 and an owner face; if several rows were owned, the owner
            // of the highest such row is returned.
            for (int i = bottom; i <= top; i++) {
                var rowOwnerFace = intersectionSegments[i];

                if (rowOwnerFace == -1) {
                    intersectionSegments[i] = faceId;
                } else {
                    intersectFace = rowOwnerFace;
                    intersectionSegments[i] = -1;
                }
            }

            return intersectFace;
        }

        private static Polygon FormPolygon(List<Vertex> xySortedVertices, List<Vertex> yxSortedVertices, int i,
                                           bool isHole) {
            var first = xySortedVertices[i];
            var second = xySortedVertices[i + 1];

            List<Vector2> data = new List<Vector2>();
            var current = first;
            var prev = second;
            data.Add(current.position);
            data.Add(prev.position);
            while (true) {
                //Half of bound is done
                int yxBottomIndex = yxSortedVertices.FindIndex(v => v.id == prev.id);
                if (yxBottomIndex % 2 == 0) {
                    prev = yxSortedVertices[yxBottomIndex + 1];
                } else {
                    prev = yxSortedVertices[yxBottomIndex - 1];
                }
                //Loop escaped is done
                if (prev.id == current.id) {
                    break;
                }
                data.Add(prev.position);

                //Other half is done
                int xyBottomIndex = xySortedVertices.IndexOf(prev);
                if (xyBottomIndex % 2 == 0) {
                    prev = xySortedVertices[xyBottomIndex + 1];
                } else {
                    prev = xySortedVertices[xyBottomIndex - 1];
                }
                data.Add(prev.position);
            }

            // Each horizontal step is followed by a vertical one, so pairs (0,1), (2,3), ... of
            // data are vertical edges, starting with the seed edge from bottom to top.
            var polygon = new Polygon {
                vertices = data, isHole = isHole
            };

            return polygon;
        }

        private static void SetFaceOfVerticalEdges(Polygon polygon, int currentFace,
                                                   Dictionary<VerticalEdge, int> faceOfVerticalEdge) {
            var vertices = polygon.vertices;
            for (int j = 0; j < vertices.Count; j += 2) {
                var bottomPos = vertices[j];
                var topPos = vertices[j + 1];

                // Traversal may walk an edge downward; ordering the endpoints by y makes this key
                // equal the one built from the x-then-y pair in GetBoundary.
                if (bottomPos.y > topPos.y) {
                    var t = bottomPos;
                    bottomPos = topPos;
                    topPos = t;
                }

                var bottomKey = new VerticalEdge {
                    bottom = bottomPos, top = topPos
                };

                faceOfVerticalEdge[bottomKey] = currentFace;
            }
        }
    }

    internal struct VerticalEdge {
        public Vector2 bottom;
        public Vector2 top;
    }

    internal class VerticalEdgeEqualityComparer : IEqualityComparer<VerticalEdge> {
        bool IEqualityComparer<VerticalEdge>.Equals(VerticalEdge edge1, VerticalEdge edge2) {
            return edge1.bottom == edge2.bottom && edge1.top == edge2.top;
        }

        int IEqualityComparer<VerticalEdge>.GetHashCode(VerticalEdge edge) {
            // XOR of both endpoint hashes, while equality compares bottom with bottom and top with
            // top, so the key's orientation matters.
            return edge.bottom.GetHashCode() ^ edge.top.GetHashCode();
        }
    }
}
