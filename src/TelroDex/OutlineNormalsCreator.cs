using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
    public static class OutlineNormalsCreator
    {
        /// <summary>
        /// Creates a unique set of normals for the outline shader
        /// connected vertices are clustered together and the normals are averaged to create a smoothed normal for each vertex 
        /// </summary>
        public static Vector3[] CreateSmoothedNormals(Mesh mesh)
        {
            // if there are several identical vertices, the expanded/outlined mesh can have self-intersections. 
            // to avoid that we create a set of uniquely indexable vertices. For each of those vertices we also calculate a normal,
            // that is the average of all normals of the uniquely indexable vertices 
            var weldedVertices = mesh.vertices.Select((vertex, index) => new KeyValuePair<Vector3, int>(vertex, index))
                .GroupBy(pair => pair.Key);

            var outlineNormals = mesh.normals;

            foreach (var vertexGroup in weldedVertices)
            {
                if (vertexGroup.Count() == 1)
                    continue;

                // For example, two vertices at one corner with normals (1,0,0) and (0,1,0) both
                // get (0.707,0.707,0).
                var averageNormal = Vector3.zero;
                // Reading mesh.normals returns a new array copy, so it is read once per group
                // rather than once per vertex.
                var normals = mesh.normals;
                foreach (var pair in vertexGroup)
                    averageNormal += normals[pair.Value];
                // If the normals cancel out, the sum is zero and Normalize leaves it at zero.
                averageNormal.Normalize();

                foreach (var pair in vertexGroup)
                    outlineNormals[pair.Value] = averageNormal;
            }

            return outlineNormals;
        }

        
        public static Vector2[] CreateZeroNormals(Mesh mesh)
        {
            return new Vector2[mesh.vertexCount];
        }
    }
}
