/*
 * One cell of a MarchingCubeGrid, placed by integer coordinates scaled by the cell size and offset
 * by the grid's current CubeOrigin, so Center moves with the grid. It is also a leaf of the
 * section tree and lists itself as its only subsection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    public class MarchingCube : IMarchingCubeSection
    {
        private readonly Vector3Int size;
        /// <summary>
        /// For example, coordinates (1,0,2) with size (160,144,160) give (160,0,320).
        /// </summary>
        public Vector3Int LocalPosition => Vector3Int.Scale(coordinates, size);

        public MarchingCubeVertex[] Vertices { get; private set; }

        public bool isEmpty;

        public Vector3 Center
        {
            get { return parentGrid.CubeOrigin + (Vector3) LocalPosition + Vector3.up * size.y * 0.5f; }
        }

        public Bounds Bounds { get; private set; }

        public List<MarchingCubeMultiTile> MultiTileInstances { get; private set; }

        private readonly MarchingCubeGrid parentGrid;

        /// <summary>
        /// The GameObject with the renderer which displays the shape visuals
        /// </summary>
        [HideInInspector]
        public MarchingCubeTile tileInstance = null;

        private IMarchingCubeSection[] subSections;

        public IMarchingCubeSection[] SubSections
        {
            get
            {
                if (subSections == null)
                {
                    subSections = new IMarchingCubeSection[] { this };
                }
                return subSections;
            }
        }

        public readonly Vector3Int coordinates;

        public static Vector3 GetTileBottomCenterOffset(Vector3 size)
        {
            // Half the footprint less 10 on x and z, with y kept at 0: size (160,72,160) gives
            // (70,0,70).
            return new Vector3(size.x * 0.5f - 10, 0, size.z * 0.5f - 10);
        }
    }
}
