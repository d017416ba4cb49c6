/*
 * Finds the faces where a brick passes out of the build volumes. Intersect turns the brick's box
 * colliders into rounded world bounds and builds a local cell grid over their combined box. It
 * marks each cell the colliders cover, then re-marks as overlapping those cells a build volume
 * also covers. Every cell still marked only as occupied lies outside all volumes; wherever such a
 * cell touches an overlapping neighbour, a face is added. The caller owns the buffers: the
 * collider list must start empty, and faces are appended.
 */
using System.Collections.Generic;
using TordeRel;
using ZALVETIA.Essentials.Math;
using UnityEngine;
using TelroDex.LocalGrid;
using ZALVETIA.Essentials;

namespace TelroDex 
{
    public static class BuildVolumeIntersector
    {
        public static void Intersect(Brick brick,
                                     List<BoundsInt> worldSpaceBuildVolumeBoundsInts, 
                                     List<BoundsInt> worldBoxColliderBoundsInts,
                                     Cell[] cellBuffer,
                                     List<IntersectionFace> intersectionFaces)
        {
            // Appends without clearing, so stale entries from an earlier call would enlarge the
            // grid.
            GetWorldBoxColliderBounds(brick.BoxColliders, worldBoxColliderBoundsInts);
            BoundsInt totalBoundsInt = BoundsIntHelper.Combine(worldBoxColliderBoundsInts);
            Vector3Int minimumCorner = totalBoundsInt.min;
            // Grid size in cells, which is the combined bounds size divided per axis by the cell
            // size.
            Vector3Int size = Vector3IntHelper.Divide(totalBoundsInt.size, LegoGrid.gridSize);
            LocalGrid.Grid localGrid = new LocalGrid.Grid(cellBuffer, size, minimumCorner);
            SetGridOccupation(worldBoxColliderBoundsInts, localGrid);
            SetOverlapWithBuildVolumes(worldSpaceBuildVolumeBoundsInts, localGrid);
            DetectFaces(localGrid, intersectionFaces);
        }

        private static void GetWorldBoxColliderBounds(BoxCollider[] boxColliders, List<BoundsInt> worldBoundsInts)
        {
            for (int i = 0; i < boxColliders.Length; ++i)
            {
                Bounds b = BoxColliderHelper.GetWorldBounds(boxColliders[i]);
                worldBoundsInts.Add(BoundsIntHelper.RoundToInt(b));
            }
        }

        private static void SetGridOccupation(List<BoundsInt> worldBoxColliderBoundsInts, LocalGrid.Grid localGrid)
        {
            foreach (var bounds in worldBoxColliderBoundsInts)
            {
                using (TordeRelProfiling.Profile("LegoGridPositionEnumerator"))
                {
                    var lgp = new LegoGridPositionEnumerator(bounds);
                    foreach (var currentWorldPosition in lgp)
                    {
                        // Converts a world position to a cell index. For a position of
                        // minimumCorner + k·gridSize + halfGridSize this gives index k.
                        Vector3Int localGridPosition = Vector3IntHelper.Divide(currentWorldPosition - LegoGrid.halfGridSize - localGrid.minimumCorner, LegoGrid.gridSize);
                        localGrid.Set(localGridPosition, Cell.OccupiedByBrick);
                    }
                }
            }
        }

        private static void SetOverlapWithBuildVolumes(List<BoundsInt> worldSpaceBuildVolumeBoundsInts, LocalGrid.Grid localGrid)
        {
            foreach (var buildVolumeBoundsInt in worldSpaceBuildVolumeBoundsInts)
            {
                var lgpe = new LegoGridPositionEnumerator(buildVolumeBoundsInt);
                foreach (var currentWorldPosition in lgpe)
                {
                    var localGridPosition = Vector3IntHelper.Divide(currentWorldPosition - LegoGrid.halfGridSize - localGrid.minimumCorner, LegoGrid.gridSize);
                    // Build volumes may reach beyond the local grid, so the index is checked
                    // first. Only brick cells are re-marked; empty cells inside a volume stay
                    // empty and never produce faces.
                    if (localGrid.HasIndex(localGridPosition) && localGrid.Get(localGridPosition) == Cell.OccupiedByBrick)
                    {
                        localGrid.Set(localGridPosition, Cell.BrickOverlappingWithBuildVolume);
                    }
                }
            }
        }

        private static void DetectFaces(LocalGrid.Grid grid, List<IntersectionFace> intersectionFaces)
        {
            var gridIndexEnum = new GridIndexEnumerator(grid);
            foreach (var index in gridIndexEnum)
            {
                // At this point OccupiedByBrick means a brick cell outside every build volume.
                if (grid.Get(index) != Cell.OccupiedByBrick)
                {
                    continue;
                }

                // Checks the six axis neighbours: axis i with sign -1 and +1.
                for (int i = 0; i < 3; ++i)
                {
                    for (int sign = -1; sign <= 1; sign += 2)
                    {
                        Vector3Int facingDir = Vector3Int.zero;
                        facingDir[i] = sign;
                        Vector3Int neighbourGridIndex = index + facingDir;
                        if (grid.HasIndex(neighbourGridIndex) && grid.Get(neighbourGridIndex) == Cell.BrickOverlappingWithBuildVolume)
                        {
                            Vector3Int normal = Vector3Int.zero;
                            // The normal points from the inside neighbour back toward this outside
                            // cell.
                            normal[i] = -sign;
                            // Neighbour centre plus half a cell along the normal is the shared
                            // face. With neighbour index (2,0,0) and normal (-1,0,0), x is
                            // minimumCorner.x + 2·gridSize.x, the boundary between cells 1 and 2,
                            // while y and z stay at cell centres.
                            Vector3Int facePositionWS = 
                                grid.minimumCorner +
                                Vector3Int.Scale(neighbourGridIndex, LegoGrid.gridSize) + LegoGrid.halfGridSize +
                                Vector3Int.Scale(LegoGrid.halfGridSize, normal);

                            intersectionFaces.Add(new IntersectionFace(facePositionWS, normal));
                        }
                    }
                }
            }
        }
    }
}
