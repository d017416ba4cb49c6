/*
 * Writes a mesh's smoothed normals into the outline-normals UV channel, modifying that mesh in
 * place.
 */
using UnityEngine;

namespace TelroDex
{
    public static class OutlineNormalsSetter
    {
        public static void SetOutlineNormals(Mesh mesh)
        {
            var outlineNormals = OutlineNormalsCreator.CreateSmoothedNormals(mesh);
            OutlineNormalsUvChannel.Set(mesh, outlineNormals);
        }
    }
}
