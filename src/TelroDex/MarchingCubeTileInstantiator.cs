/*
 * Holds the tile set, whose multi-tiles MultiTiles forwards, and the vertex configuration
 * container, and gates its logging by the debug level.
 */
using System;
using TordeRel;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace TelroDex
{
    public class MarchingCubeTileInstantiator : InitializationBehaviour
    {
        public enum DebugLevels
        {
            None,
            Warnings,
            Verbose
        }

        [SerializeField]
        [FormerlySerializedAs("marchingCubeVertexConfigurations")]
        private MarchingCubeVertexConfigurationContainer vertexConfigurationContainer;

        public DebugLevels debug;
        /// <summary>
        /// Reads through tileSet on every access, so tileSet must be assigned.
        /// </summary>
        public MarchingCubeMultiTile[] MultiTiles => tileSet.multiTiles;
        public MarchingTileSet tileSet;

        public MarchingCubeVertexConfigurationContainer VertexConfigurationContainer => vertexConfigurationContainer;

        private void LogDebugMessage(string message)
        {
            // Levels are ordered None, Warnings, Verbose, so plain messages need Verbose.
            if (debug >= DebugLevels.Verbose)
            {
                Debug.Log(message);
            }
        }

        private void LogDebugWarning(string warning)
        {
            // Warnings show at both the Warnings and Verbose levels.
            if (debug >= DebugLevels.Warnings)
            {
                Debug.LogWarning(warning);
            }
        }
    }

}
