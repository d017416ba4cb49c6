/*
 * Edit-mode component with two serialized hide switches, one for multi-tiles and one for single
 * tiles, both on by default.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    [ExecuteInEditMode]
    public class MarchingCubeTileHider : MonoBehaviour
    {
        [SerializeField] private bool hideMultiTiles = true;
        [SerializeField] private bool hideTiles = true;

        public TransformLegoGridBounds TransformLegoGridBounds { get; private set; }

        private MarchingCubeGrid parentGrid;
    }
}
