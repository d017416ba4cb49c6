/*
 * A single-tile element whose Center and WorldBounds derive from its transform, size and mirror
 * flag. Its name encodes its vertex layers, which UpperVertexOptions reads through
 * MarchingCubeTileIdVariantCreator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
    public class MarchingCubeTile : MarchingCubeElement, IMarchingCubeTile
    {
        [FormerlySerializedAs("mirrored")]
        [SerializeField]
        public bool isMirrored = false;

        public Vector3Int size = new Vector3Int(160, 72, 160);

        private Vector3 center;
        private BoundsInt bounds;

        public Vector3 Center
        {
            get
            {
                Vector3 centerOffset = TileBottomCenterOffset;
                // Mirroring flips the offset's x before the rotation is applied.
                if (isMirrored)
                    centerOffset.x = -centerOffset.x;
                Vector3 rotatedCenterOffset = transform.localRotation * centerOffset;
                Vector3Int upperCenterOffset = new Vector3Int(0, size.y / 2, 0);
                // Unrotated and unmirrored at the origin with size (160,72,160): (70,0,70) plus
                // (0,36,0) gives (70,36,70).
                return transform.position + rotatedCenterOffset + upperCenterOffset;
            }
        }

        public override BoundsInt WorldBounds
        {
            get
            {
                // The default check forces a first build even when Center happens to match the
                // unset cached center.
                if (Center != center || bounds == default(BoundsInt))
                {
                    // size / 2 divides per component as integers; the Center traced above gives
                    // min (-10,0,-10) with size (160,72,160).
                    bounds = new BoundsInt(Vector3Int.RoundToInt(Center - size / 2), size);
                    center = Center;
                }
                return bounds;
            }
        }

        public Vector3 TileBottomCenterOffset =>
            MarchingCube.GetTileBottomCenterOffset(size);
        
        #region IMarchingCubeTile
        Vector3Int IMarchingCubeTile.Size() => size;
        string IMarchingCubeTile.Name() => name;
        string IMarchingCubeTile.EmptyParseName() => MarchingCubeVertexConfigurationParseName.empty;
        string IMarchingCubeTile.DioramaFaceParseName() => MarchingCubeVertexConfigurationParseName.dioramaFace;
        IEnumerable<string[]> IMarchingCubeTile.UpperVertexOptions()
        {
            // Only the part of the name after '-' is used; the lower layer is discarded.
            MarchingCubeTileIdVariantCreator.GetLowerAndUpperLayer(name, out _, out var upperLayer);
            return MarchingCubeTileIdVariantCreator.GetVertexParseNameOptions(
                MarchingCubeTileIdVariantCreator.GetVertexOptionBlocks(upperLayer));
        }
        #endregion
    }
}
