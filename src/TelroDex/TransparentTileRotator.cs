/*
 * Each LateUpdate, this snaps every registered TransparentTile to a quarter-turn angle set by the
 * direction from the main camera to the tile on the XZ plane. It initialises any tile not yet
 * initialised, and does nothing without a main camera.
 */
using TordeRel;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
    public class TransparentTileRotator : SingletonInitializationBehaviour<TransparentTileRotator>
    {
        private void LateUpdate()
        {
            using var __ = TordeRelProfiling.Profile("TileRotator");
            var dependencyCollection = Registry<TransparentTile>.Elements;

            var camera = Camera.main;
            if (camera == null)
                return;
            var cameraPosition2D = camera.transform.position.XZ();

            
            foreach (var tile in dependencyCollection)
            {
                if(!tile.Initialized)
                    tile.Initialize();
                var tilePosition2D = tile.position2D;
                var cameraToTile = tilePosition2D - cameraPosition2D;
                // A tile at the camera's XZ position has no direction and is left as is.
                if (cameraToTile.sqrMagnitude == 0)
                    continue;
                
                var tileForward = cameraToTile.normalized;
                
                var signedAngleToRight = Vector2.SignedAngle(tileForward, Vector2.right);
                // With offset 0 and a signed angle of -60: (-60+45)/90 = -0.17, which rounds to 0,
                // giving 0.
                var angle = (Mathf.RoundToInt(((signedAngleToRight - tileForwardRotation + 45) / 90)) * 90);
                // The stored angle is rounded first, so it is rewritten only when its snapped
                // value differs.
                if (Mathf.RoundToInt(tile.angle) != angle)
                {
                    tile.angle = angle;
                }
            }
        }
        public float tileForwardRotation;
    }
}
