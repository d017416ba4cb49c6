using System.Collections.Generic;
using UnityEngine;
 
namespace AmazingAssets.DynamicRadialMasks
{
    /// <summary>
    /// Splits the mesh so that every triangle owns its three vertices. Each vertex then carries its
    /// triangle's centroid in UV channel 2 and its face normal in UV channel 3, for the vertex
    /// function to use.
    /// </summary>
    public class MeshFragmenter : MonoBehaviour
    {
        void Start()
        {
            //Grab the vertex data
            Mesh original = GetComponent<MeshFilter>().sharedMesh;
            // Builds a separate mesh. The filter is pointed at it at the end.
            Mesh fragmentedMesh = DoFragmentMesh(ref original);
 
 
            //Make it an easy to edit format
            Vector3[] verts = fragmentedMesh.vertices;
            // The loop below reads the normals, so the source mesh must have them.
            Vector3[] norms = fragmentedMesh.normals;
 
             
            List<Vector4> centroidList = new List<Vector4>();
            List<Vector3> faceNormalList = new List<Vector3>();
 
 
            //Fill out our centroid and facenormal lists onto a per-vertex basis
            for (int i = 0; i < fragmentedMesh.vertexCount; i += 3)
            {
                #region Centroid
                //Get our the centroid of this triangle
                Vector4 centroid = (verts[i] + verts[i + 1] + verts[i + 2]) / 3;
                //Centroid gets a w of 1 to mark it as a position
                centroid.w = 1f;
 
 
                //Push the centroid three times for our triangle
                centroidList.Add(centroid);
                // Every vertex of a triangle gets the same centroid, so they move as one face. For
                // example, (0,0,0), (3,0,0) and (0,3,0) give (1,1,0,1).
                centroidList.Add(centroid);
                centroidList.Add(centroid);
                #endregion
 
 
 
                #region Face Normal
                //Get the normal to the surface of all three vertexes of our triangle
                Vector3 faceNormal = (norms[i] + norms[i + 1] + norms[i + 2]) / 3;
                //Normalize it, so it has a length of 1
                faceNormal = faceNormal.normalized;
 
 
                //Push our face normal three times
                faceNormalList.Add(faceNormal);
                // The normals were already flattened per face, so this average only re-normalizes
                // one repeated value.
                faceNormalList.Add(faceNormal);
                faceNormalList.Add(faceNormal);
                #endregion
            }
 
 
            //Send the lists to new vertex streams on our mesh, so that it's accessable in our vertex function
            fragmentedMesh.SetUVs(2, centroidList);
            // Channel 2 stores four components, with w as the position marker, and channel 3
            // stores three.
            fragmentedMesh.SetUVs(3, faceNormalList);
 
 
            //Give the new mesh back to the filter
            GetComponent<MeshFilter>().sharedMesh = fragmentedMesh;
        }
        /// <summary>
        /// Reads the source mesh without changing it.
        /// </summary>
        static Mesh DoFragmentMesh(ref Mesh _mesh)
        {
             
            //Grab our positional and normal streams
            Vector3[] vertexList = _mesh.vertices;
            Vector3[] normalsList = _mesh.normals;
            Vector4[] tangentList = _mesh.tangents;
 
 
            //Grab our primary and secondary UVs, which will get passed straight through
            List<Vector4> uv0List = new List<Vector4>(); _mesh.GetUVs(0, uv0List);
            List<Vector4> uv1List = new List<Vector4>(); _mesh.GetUVs(1, uv1List);
            Color[] colorList = _mesh.colors;
 
 
            //Make a place to hold the new geometry
            List<Vector3> verteces = new List<Vector3>();
            List<List<int>> subIndex = new List<List<int>>();
 
            List<Vector4> uv0 = new List<Vector4>();
            List <Vector4> uv1 = new List<Vector4>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector4> tangents = new List<Vector4>();
            List<Color> colors = new List<Color>();
 
 
             
            //Check if the mesh contains the streams we expect to be there
            bool hasUV0 = true;
            // A stream is carried over only if it has one entry per vertex. Otherwise it is left
            // out of the new mesh.
            if (_mesh.uv == null || _mesh.uv.Length != _mesh.vertexCount) hasUV0 = false;
 
            bool hasUV1 = true;
            if (_mesh.uv2 == null || _mesh.uv2.Length != _mesh.vertexCount) hasUV1 = false;
 
            bool hasNormals = true;
            if (_mesh.normals == null || _mesh.normals.Length != _mesh.vertexCount) hasNormals = false;
 
            bool hasTangents = true;
            if (_mesh.tangents == null || _mesh.tangents.Length != _mesh.vertexCount) hasTangents = false;
 
            bool hasColor = true;
            if (_mesh.colors == null || _mesh.colors.Length != _mesh.vertexCount) hasColor = false;
 
 
 
 
            //Always start with 0 triangles. No matter how many are currently on the mesh
            int triCount = 0;
 
            //Loop through our mesh's submeshes to make sure we get all the tris
            for (int j = 0; j < _mesh.subMeshCount; ++j)
            {
                //Extract the triangle list from our current submesh
                int[] tris = _mesh.GetTriangles(j);
 
 
                //Start a new list to hold the indexes of this submesh
                subIndex.Add(new List<int>());
 
 
 
                //Loop through the entire list of triangles, filling out our streams as we go
                for (int i = 0; i < tris.Length; i += 3)
                {
                    //Extract the actual position values from the list of triangles
                    int j1 = tris[i];
                    int j2 = tris[i + 1];
                    int j3 = tris[i + 2];
 
 
                    //Add in some new indexes
                    subIndex[subIndex.Count - 1].Add(triCount++);
                    subIndex[subIndex.Count - 1].Add(triCount++);
                    subIndex[subIndex.Count - 1].Add(triCount++);
 
 
                    //Add in the vert positions with the triangle order, given the extracted values
                    verteces.Add(vertexList[j1]);
                    verteces.Add(vertexList[j2]);
                    verteces.Add(vertexList[j3]);
 
 
 
                    //If the mesh has UV0s, make sure they're included
                    if (hasUV0)
                    {
                        uv0.Add(uv0List[j1]);
                        uv0.Add(uv0List[j2]);
                        uv0.Add(uv0List[j3]);
                    }
 
 
                    //If the mesh has UV1s, make sure they're there for you too
                    if (hasUV1)
                    {
                        uv1.Add(uv1List[j1]);
                        uv1.Add(uv1List[j2]);
                        uv1.Add(uv1List[j3]);
                    }
 
 
                    //If the mesh has normals on it, we need to update them to be face normals
                    if (hasNormals)
                    {
                        // Averages the three corner normals into one face normal. This gives flat
                        // shading, since each corner is its own vertex.
                        Vector3 triNormal = (normalsList[j1] + normalsList[j2] + normalsList[j3]) / 3;
                        triNormal = triNormal.normalized;
 
                        normals.Add(triNormal);
                        normals.Add(triNormal);
                        normals.Add(triNormal);
                    }
 
 
                    //If the mesh has tangents, pass them through
                    if (hasTangents)
                    {
                        tangents.Add(tangentList[j1]);
                        tangents.Add(tangentList[j2]);
                        tangents.Add(tangentList[j3]);
                    }
 
 
                    //If the mesh has vertex colors, we need to pass those in too
                    if (hasColor)
                    {
                        colors.Add(colorList[j1]);
                        colors.Add(colorList[j2]);
                        colors.Add(colorList[j3]);
                    }
                }
            }
 
 
             
            //Make a new mesh to use for our fragmented version
            Mesh newMesh = new Mesh();
            // The submesh count is set first so that SetTriangles can fill each slot.
            newMesh.subMeshCount = _mesh.subMeshCount;
            // Not saved with the scene and not shown in the hierarchy.
            newMesh.hideFlags = HideFlags.HideAndDontSave;
            if (verteces.Count > 65535) newMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
 
 
            //Assign our new streams to the mesh
            newMesh.vertices = verteces.ToArray();
 
            for (int i = 0; i < subIndex.Count; ++i) newMesh.SetTriangles(subIndex[i].ToArray(), i);
 
            if (hasUV0) newMesh.SetUVs(0, new List<Vector4>(uv0));
            if (hasUV1) newMesh.SetUVs(1, new List<Vector4>(uv1));
 
            if (hasNormals) newMesh.normals = normals.ToArray();
            if (hasTangents) newMesh.tangents = tangents.ToArray();
            if (hasColor) newMesh.colors = colors.ToArray();
 
 
            //Hand the new mesh back to the caller
            return newMesh;
        }
    }
}
