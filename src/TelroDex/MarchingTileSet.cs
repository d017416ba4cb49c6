/*
 * Asset listing a tile set: dedicated empty and full tiles, regular tiles, and the multi-tiles
 * that MarchingCubeTileInstantiator exposes.
 */
using UnityEngine;

namespace TelroDex
{
    [CreateAssetMenu(fileName = "MarchingTileSet", menuName = "ScriptableObjects/MarchingTileSet", order = 1)]
    public class MarchingTileSet : ScriptableObject
    {
        [SerializeField]
        public MarchingCubeTile emptyTile;
        [SerializeField]
        public MarchingCubeTile fullTile;
        [SerializeField]
        public MarchingCubeTile[] tiles;
        [SerializeField]
        public MarchingCubeMultiTile[] multiTiles;
    }
}
