/*
 * A lattice point of a grid cube that starts with the empty type. Position adds the grid's current
 * CubeOrigin to the stored grid position, so the point follows the grid when it moves.
 */
using UnityEngine;

namespace TelroDex
{
    public class MarchingCubeVertex
    {
        public Vector3 GridPosition { get; private set; }

        public MarchingCubeGrid ParentGrid { get; private set; }
        public MarchingCube ParentCube { get; private set; }

        public Vector3 Position => ParentGrid.CubeOrigin + GridPosition;
        
        public string type;
        public Vector3Int Coordinates;
        public bool isDirty = false;

        public MarchingCubeVertex(MarchingCubeGrid parentGrid, MarchingCube parentCube, Vector3 gridPosition)
        {
            ParentGrid = parentGrid;
            GridPosition = gridPosition;
            this.type = MarchingCubeVertexConfigurationType.empty;
            ParentCube = parentCube;
        }
    }
}
