/*
 * Derives the decoration bounds from a marching cube grid, widening them by one LegoGrid cell on
 * each side in X and Z while leaving Y unchanged.
 */
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
    public class DioramaDecoration
    {
        private readonly MarchingCubeGrid marchingCubeGrid;
        public DioramaDecoration(MarchingCubeGrid marchingCubeGrid)
        {
            this.marchingCubeGrid = marchingCubeGrid;
        }

        public Vector3Int Size()
        {
            // With a cell width of 2 and a grid width of 10, the width becomes 14.
            return marchingCubeGrid.Size + 2* Vector3IntHelper.WithY(LegoGrid.gridSize, 0);
        }

        public Vector3Int MinimumCorner()
        {
            return marchingCubeGrid.MinimumCorner - Vector3IntHelper.WithY(LegoGrid.gridSize, 0);
        }
    }
}
