/*
 * Tags an object with one face direction, picked in the inspector from a dropdown limited to up,
 * left and right, and returned by Side().
 */
using TordeRel.Geometry;
using NaughtyAttributes;
using UnityEngine;

namespace TelroDex.TerrainTileNormalMapCreations
{
    public class CreateTerrainTileFaceNormalMapTag : MonoBehaviour, IBrickAssetModifier
    {
        private static readonly Direction3D[] sides = new[] {Direction3D.up, Direction3D.left, Direction3D.right};
        
        [Dropdown("sides")]
        [SerializeField]
        private Direction3D side;
        
        public Direction3D Side() => side;
    }
}
