/*
 * A multi-tile element spanning a lattice of dimensions vertices per axis, which makes dimensions
 * minus one tiles per axis, each tileSize in size. Its vertex types are serialized as layers of
 * rows of vertices. CreateVertices unpacks them into an [x,y,z] array, mirrors it and then rotates
 * it in quarter turns, and the interface version turns that array into per-vertex lists of type
 * strings. WorldBounds places the tile block in world space from the transform.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials.Math;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
    public class MarchingCubeMultiTile : MarchingCubeElement, IMarchingCubeMultiTile
    {
        [Tooltip("Tile size of the individual tiles of the MultiTile")]
        [FormerlySerializedAs("size")]
        public Vector3Int tileSize = new Vector3Int(160, 72, 160);
        
        public Vector3Int dimensions = new Vector3Int(2, 3, 2);
        public int rotation = 0;
        public bool isMirrored = false;
        /// <summary>
        /// Vertices count corners, so there is one fewer tile per axis: defaults (2,3,2) and
        /// (160,72,160) give (1,2,1), scaled to (160,144,160).
        /// </summary>
        public Vector3Int MultiTileSize => Vector3Int.Scale(dimensions - Vector3Int.one, tileSize);

        public override BoundsInt WorldBounds
        {
            get
            {
                Vector3Int size = MultiTileSize;
                //when grid has odd dimensions we need to move the whole grid half a voxel so voxel countains the origin.
                Vector3Int gridCenter = LegoGrid.halfGridSize;
                // With y zeroed, the box starts at the transform's height and extends upward by
                // the full size.
                gridCenter.y = 0;
                BoundsInt localBounds = new BoundsInt
                {
                    min = -gridCenter,
                    max = -gridCenter + size
                };

                Bounds worldBounds = new Bounds(localBounds.center, size);

                // The local box is transformed by the object's transform and rounded to whole
                // units.
                return BoundsHelper.TransformBounds(transform, worldBounds).RoundToInt();
            }
        }

        public Vector3 TileBottomCenterOffset => MarchingCube.GetTileBottomCenterOffset(tileSize);

        #region static utils

        [SerializeField, HideInInspector]
        private MarchingCubeMultiTileLayer[] layers;

        /// <summary>
        /// Converts the layer and row arrays to a vertex 3d array (Using <see cref="TelroDex.MarchingCubeMultiTile.dimensions"/> to determine the size) and applies mirroring and rotation 
        /// </summary>
        /// <param name="rotation">Rotation count (per count 90deg rotation (counter clockwise))</param>
        /// <param name="isMirrored">Mirror on X Axis Vertices</param>
        /// <returns></returns>
        public MarchingCubeMultiTileVertex[,,] CreateVertices(int rotation, bool isMirrored)
        {
            MarchingCubeMultiTileVertex[,,] vertexArray = new MarchingCubeMultiTileVertex[dimensions.x, dimensions.y, dimensions.z];
            // With no serialized layers, every cell stays null.
            if(layers == null)
                return vertexArray;
            for (int z = 0; z < layers.Length; z++)
            {
                MarchingCubeMultiTileRow[] rows = layers[z].rows;
                for (int y = 0; y < rows.Length; y++)
                {
                    MarchingCubeMultiTileVertex[] vertices = rows[y].vertices;
                    for (int x = 0; x < vertices.Length; x++)
                    {
                        // The layer index (named z) becomes the array's second index and the row
                        // index (named y) its third. Entries beyond dimensions are dropped, and
                        // missing ones stay null.
                        if (x < dimensions.x && z < dimensions.y && y < dimensions.z)
                        {
                            vertexArray[x, z, y] = vertices[x];
                        }
                    }
                }
            }

            //mirror and rotate
            if (isMirrored)
                vertexArray.MirrorAlongXAxis();

            // Mirroring has already happened in the unrotated layout. The remainder keeps the
            // rotation count in range, so 5 turns become 1, and 4 become 0, which skips rotating.
            rotation %= 4;

            if (rotation != 0)
            {
                vertexArray = vertexArray.RotateArrayClockwise(rotation);
            }

            return vertexArray;
        }
        #endregion

        #region IMarchingCubeMultiTile
        Vector3Int IMarchingCubeMultiTile.TileSize()
        {
            return tileSize;
        }
        Vector3Int IMarchingCubeMultiTile.Dimensions()
        {
            return dimensions;
        }

        List<string>[,,] IMarchingCubeMultiTile.CreateVertices(int rotation, bool isMirrored)
        {
            MarchingCubeMultiTileVertex[,,] marchingCubeMultiTileVertices = CreateVertices(rotation, isMirrored);
            // Sizes come from the returned array rather than from dimensions, so they follow
            // whatever shape the rotation returns.
            int sizeX = marchingCubeMultiTileVertices.GetLength(0);
            int sizeY = marchingCubeMultiTileVertices.GetLength(1);
            int sizeZ = marchingCubeMultiTileVertices.GetLength(2);
            List<string>[,,] result = new List<string>[sizeX, sizeY, sizeZ];
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    for (int z = 0; z < sizeZ; z++)
                    {
                        // Every cell must be filled, since .types is read from it; the result
                        // holds the same list instances, not copies.
                        result[x, y, z] = marchingCubeMultiTileVertices[x, y, z].types;
                    }
                }
            }
            return result;
        }

        string IMarchingCubeMultiTile.EmptyType() => MarchingCubeVertexConfigurationType.empty;
        string IMarchingCubeMultiTile.DioramaFaceType() => MarchingCubeVertexConfigurationType.dioramaFace;
        #endregion IMarchingCubeMultiTile
    }

    /// <summary>
    /// One serialized layer; CreateVertices maps its index to the height axis.
    /// </summary>
    [System.Serializable]
    public class MarchingCubeMultiTileLayer
    {
        [SerializeField] public MarchingCubeMultiTileRow[] rows;
    }

    [System.Serializable]
    public class MarchingCubeMultiTileRow
    {
        [SerializeField] public MarchingCubeMultiTileVertex[] vertices;
    }

    [System.Serializable]
    public class MarchingCubeMultiTileVertex
    {
        /// TRUE COORDINATE ORDER: x = depth, z = width, y = height
        [SerializeField] public List<string> types = new List<string>();
    }
}
