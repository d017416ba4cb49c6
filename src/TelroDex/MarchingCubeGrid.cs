/*
 * Edit-mode component that lays out a dimensions-sized block of MarchingCube cells from its
 * transform. CubeOrigin is the transform position plus the bottom-center offset of cubeSize. Cube
 * centers, vertex positions, section bounds and Bounds are all expressed relative to it, so they
 * follow the object when it moves.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
    [ExecuteInEditMode]
    public class MarchingCubeGrid : MonoBehaviour
    {
        public Vector3Int cubeSize = new Vector3Int(160, 144, 160);
        public Vector3 cubeOriginOffset => MarchingCube.GetTileBottomCenterOffset(cubeSize);

        public Vector3Int dimensions;
        public MarchingCubeTileInstantiator tileInstantiator;
        public Transform tileParent;
        public MarchingCubeModel model;
        public bool instantiateMultiTiles;
        public bool hideMultiTiles;

        public MarchingCube[,,] MarchingCubes { get; private set; }
        public List<IMarchingCubeSection> Sections { get; private set; }

        public Vector3 CubeOrigin => transform.position + cubeOriginOffset;

        private Vector3 boundsCenterOffset;
        private Bounds bounds;

        public Bounds Bounds
        {
            get
            {
                // The stored center is refreshed on read whenever the transform has moved, while
                // the size set through the private setter is kept.
                if (bounds.center != CubeOrigin + boundsCenterOffset)
                {
                    bounds.center = CubeOrigin + boundsCenterOffset;
                }
                return bounds;
            }
            private set { bounds = value; }
        }
        
        [Header("Debug")]
        public bool drawBounds;
        public bool drawHelperGrid;
        public bool drawSections;
        public int sectionIndex;
        public int sectionDepth;
        public bool drawVertices;
        public Vector3 drawVerticesStart;
        public Vector3 drawVerticesSize;

        private List<MarchingCubeVertex>[,,] vertices = null;

        public HashSet<Vector3> VertexPositions { get; private set; }

        public Vector3Int Size
        {
            // Multiplied per component: cubeSize (160,144,160) with dimensions (4,2,3) gives
            // (640,288,480).
            get { return cubeSize * dimensions; }
        }

        public Vector3Int MinimumCorner
        {
            // Only x and z are shifted by half the grid size, so the corner stays at the
            // transform's rounded height.
            get { return Vector3Int.RoundToInt(transform.position) - LegoGrid.halfGridSize.WithY(0); }
        }

        public Vector3Int Center
        {
            // Size / 2 is integer division per component.
            get { return MinimumCorner + Size / 2; }
        }

        public event System.Action TileHidersApplied;

        static readonly bool[] isMirroreds = { false, true };
    }
}
