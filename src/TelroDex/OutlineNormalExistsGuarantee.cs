/*
 * Gives each mesh that lacks the outline-normals UV channel a cloned mesh, with smoothed normals
 * written into that channel. It keeps the clones so they can be destroyed later, and raises an
 * event once per call if any clone was made.
 */
using System;
using System.Collections.Generic;
using TordeRel;
using TMPro;
using UnityEngine;

namespace TelroDex
{
    public class OutlineNormalExistsGuarantee
    {
        public event Action FallbackMeshCreated;
        
        
        private readonly List<Mesh> fallbackMeshes = new List<Mesh>();
        
        
        public void EnsureThatNormalExists(IEnumerable<MeshFilter> meshFilters)
        {
            bool hasFallbackMesh = false;

            foreach (MeshFilter filter in meshFilters)
            {
                // Filters that carry a TextMeshPro component are left unchanged.
                if (filter.GetComponent<TextMeshPro>() != null)
                    continue;
                
                Mesh mesh = filter.sharedMesh;
                if (mesh == null)
                    continue;
                
                if (OutlineNormalsUvChannel.HasOutlineNormalsChannel(mesh))
                    continue;

                hasFallbackMesh = true;
                // The clone leaves the shared asset untouched, and assigning filter.mesh swaps in
                // the clone for this filter only.
                Mesh newMesh = UnityEngine.Object.Instantiate(mesh);
                Vector3[] newNormals = OutlineNormalsCreator.CreateSmoothedNormals(newMesh);
                OutlineNormalsUvChannel.Set(newMesh, newNormals);
                filter.mesh = newMesh;
                
                fallbackMeshes.Add(newMesh);
            }

            // Raised at most once per call, no matter how many meshes needed a clone.
            if (hasFallbackMesh)
                FallbackMeshCreated?.Invoke();
        }

        /// <summary>
        /// Destroys every clone; filters that still point at them are left with destroyed meshes.
        /// </summary>
        public void Clear()
        {
            foreach (Mesh mesh in fallbackMeshes)
                UnityEngine.Object.DestroyImmediate(mesh);
            fallbackMeshes.Clear();
        }
    }
}
