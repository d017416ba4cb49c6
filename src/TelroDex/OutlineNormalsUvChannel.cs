/*
 * Keeps the outline-normals channel at UV index 6. It checks a mesh for that channel, writes
 * Vector2 or Vector3 data into it, and logs a missing-channel warning at most once per object
 * name.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Rendering;

namespace TelroDex
{
    public static class OutlineNormalsUvChannel
    {
        /// <summary>
        /// Must stay in step with VertexAttribute.TexCoord6 in HasOutlineNormalsChannel, or the
        /// check and the writes would refer to different channels.
        /// </summary>
        private const int smoothedNormalsUvChannelIndex = 6;


        /// <summary>
        /// Created on first use and kept for the rest of the process, shared by all callers.
        /// </summary>
        private static HashSet<string> warningAlreadyGenerated;

        public static bool HasOutlineNormalsChannel(Mesh mesh)
        {
            var attribute = VertexAttribute.TexCoord6;
            return mesh.HasVertexAttribute(attribute);
        }


        public static void LogMeshUVChannelWarning(string name, GameObject outline)
        {
            if (warningAlreadyGenerated == null)
                warningAlreadyGenerated = new HashSet<string>();


            // Add returns false for a name already seen, so two objects with the same name share
            // one warning.
            if (!warningAlreadyGenerated.Add(name))
                return;

            CSDebug.LogWarning(
                $"At least one mesh on game object {name.Quoted()} for Outline {outline.name.Quoted()} has no UV channel with index {smoothedNormalsUvChannelIndex}!",
                outline);
        }

        public static void Set(Mesh mesh, Vector2[] normals)
        {
            mesh.SetUVs(smoothedNormalsUvChannelIndex, normals);
        }

        public static void Set(Mesh mesh, Vector3[] normals)
        {
            mesh.SetUVs(smoothedNormalsUvChannelIndex, normals);
        }
    }
}
