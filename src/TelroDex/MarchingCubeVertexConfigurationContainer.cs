/*
 * Asset holding the vertex configuration list, with lookups by internal type or by parse name and
 * a color lookup. Each search walks the list in order and the first match wins, so duplicate types
 * or parse names hide later entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
    [CreateAssetMenu(fileName = "MarchingCubeVertexConfigurationContainer",
        menuName = "ScriptableObjects/MarchingCubeVertexConfigurationContainer", order = 3)]
    public class MarchingCubeVertexConfigurationContainer : ScriptableObject
    {
        [FormerlySerializedAs("vertexTypes")]
        public List<MarchingCubeVertexConfiguration> vertexConfigurations;

        public MarchingCubeVertexConfiguration GetConfigurationByType(string type)
        {
            // Unlike TryGetConfigurationByType, a miss here logs an error before returning null.
            if (!TryGetConfigurationByType(type, out MarchingCubeVertexConfiguration marchingCubeVertexConfiguration))
            {
                CSDebug.LogError($"No MarchingCubeVertexConfiguration for type {type} found!", this);
                return null;
            }

            return marchingCubeVertexConfiguration;
        }

        public bool TryGetConfigurationByType(string type, out MarchingCubeVertexConfiguration marchingCubeVertexConfiguration)
        {
            marchingCubeVertexConfiguration = null;
            // The out value is null on a miss, so it is always set.
            foreach (MarchingCubeVertexConfiguration mcvc in vertexConfigurations)
            {
                if (mcvc.type == type)
                {
                    marchingCubeVertexConfiguration = mcvc;
                    return true;
                }
            }
            return false;
        }

        public MarchingCubeVertexConfiguration GetConfigurationByParseName(string parseName)
        {
            foreach (MarchingCubeVertexConfiguration mcvc in vertexConfigurations)
            {
                // A miss returns null without logging; MarchingCubeTileIdVariantCreator turns that
                // into an exception.
                if (mcvc.parseName == parseName)
                {
                    return mcvc;
                }
            }

            return null;
        }

        public Color GetColor(string type)
        {
            for (int i = 0; i < vertexConfigurations.Count; i++)
            {
                if (vertexConfigurations[i].type == type)
                {
                    return vertexConfigurations[i].color;
                }
            }

            // Unknown types get opaque black, since this constructor sets alpha to 1.
            return new Color(0, 0, 0);
        }
    }
}
