/*
 * Scans every lattice point of a grid and emits a Vertex for each corner of the occupied region's
 * outline, with ids counted from zero in row order (y outer, x inner). The callback is asked about
 * the four cells touching each point, including coordinates -1, the width and the height, so it
 * must answer for cells outside the grid. A point touched only by two diagonal cells yields two
 * vertices at one position. Their emission order swaps the sortingIds between the two diagonals,
 * so sorting by sortingId and a stable sort that ignores it order the pair differently.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.OrthogonalPseudomanifolds {
    public delegate bool IsOccupiedCallback(int x, int y);

    public static class GridVertexExtractor {
        /// <summary>
        /// sortingId values that order two vertices sharing a position; single corners use the
        /// first.
        /// </summary>
        private const int combinedFirstId = 0;
        private const int combinedSecondId = 1;

        public static void GetVertices(int gridWidth, int gridHeight, IsOccupiedCallback isOccupied,
                                       List<Vertex> vertices) {
            int nextVertexId = 0;
            // Inclusive bounds: a grid of W by H cells has (W+1) by (H+1) corner points.
            for (int y = 0; y <= gridHeight; y++) {
                for (int x = 0; x <= gridWidth; x++) {
                    Vector2 vertexPos = new Vector2(x, y);
                    bool leftDown = isOccupied.Invoke(x - 1, y - 1);
                    bool rightDown = isOccupied.Invoke(x, y - 1);
                    bool leftUp = isOccupied.Invoke(x - 1, y);
                    bool rightUp = isOccupied.Invoke(x, y);

                    if ((leftDown || rightDown || leftUp || rightUp)) {
                        // Only the lower-left and upper-right cells are occupied, so two outline
                        // corners meet at this point.
                        if (leftDown && !rightDown && !leftUp && rightUp) {
                            Vertex first = new Vertex {
                                id = nextVertexId, position = vertexPos, sortingId = combinedFirstId
                            };
                            nextVertexId++;
                            Vertex second = new Vertex {
                                id = nextVertexId, position = vertexPos, sortingId = combinedSecondId
                            };
                            nextVertexId++;
                            vertices.Add(first);
                            vertices.Add(second);
                        } else if (!leftDown && rightDown && leftUp && !rightUp) {
                            Vertex first = new Vertex {
                                id = nextVertexId, position = vertexPos, sortingId = combinedSecondId
                            };
                            nextVertexId++;
                            Vertex second = new Vertex {
                                id = nextVertexId, position = vertexPos, sortingId = combinedFirstId
                            };
                            nextVertexId++;
                            vertices.Add(first);
                            vertices.Add(second);
                        } else {
                            int count = 0;
                            if (leftDown) count++;
                            if (rightDown) count++;
                            if (leftUp) count++;
                            if (rightUp) count++;
                            // Diagonal pairs were handled above, so two occupied cells here lie
                            // side by side and the point sits on a straight edge; four means
                            // interior. One or three occupied cells make a single corner.
                            if (count == 2 || count == 4) continue;

                            Vertex toAdd = new Vertex {
                                id = nextVertexId, position = vertexPos, sortingId = combinedFirstId
                            };
                            nextVertexId++;
                            vertices.Add(toAdd);
                        }
                    }
                }
            }
        }
    }
}
