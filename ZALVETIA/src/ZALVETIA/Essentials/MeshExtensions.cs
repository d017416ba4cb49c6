/*
 * Bakes the meshes of a set of MeshRenderers into one world-space mesh. Only submeshes whose
 * material equals the filter are kept, or all of them when the filter is null. For each renderer,
 * every vertex stream is read into static scratch lists, and positions, normals and tangents are
 * transformed by the renderer's transform. A vertex is appended once per distinct source index,
 * and every index that refers to it is remapped. Attribute lists that start empty are back-filled
 * with defaults so they stay aligned with the vertex list. The static buffers are shared, so calls
 * must not overlap.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials.Math;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZALVETIA.Essentials
{
  public static class MeshExtensions
  {
    /// <summary>
    /// Maps a source vertex index, with baseVertex applied, to its index in the combined mesh. It
    /// is cleared per renderer, so vertices are shared only within one source mesh.
    /// </summary>
    static Dictionary<int, int> MeshIndexMappingHelper = new Dictionary<int, int>();
    static List<int> SubMeshIndexHelper = new List<int>();

    /// <summary>
    /// Scratch copies of the current source mesh's streams, refilled by the Get calls for each
    /// renderer.
    /// </summary>
    static List<Vector3> MeshVerticesHelper = new List<Vector3>();
    static List<Vector3> MeshNormalsHelper = new List<Vector3>();
    static List<Vector4> MeshTangentsHelper = new List<Vector4>();
    static List<Vector4> MeshUVHelper = new List<Vector4>();
    static List<Vector4> MeshUV2Helper = new List<Vector4>();
    static List<Vector4> MeshUV3Helper = new List<Vector4>();
    static List<Vector4> MeshUV4Helper = new List<Vector4>();
    static List<Vector4> MeshUV5Helper = new List<Vector4>();
    static List<Vector4> MeshUV6Helper = new List<Vector4>();
    static List<Vector4> MeshUV7Helper = new List<Vector4>();
    static List<Vector4> MeshUV8Helper = new List<Vector4>();
    static List<Color> MeshColorHelper = new List<Color>();

    public static Mesh CombineSubmeshesWithSameMaterial(this Mesh target, IEnumerable<MeshRenderer> renderers,
      Material filterMaterial, List<int> out_processedMeshRendererIndices)
    {
      // Next free vertex index in the combined mesh; it equals vertices.Count after each new
      // vertex.
      int newMeshIndicesCounter = 0;
      target.Clear();
      List<Vector3> vertices = new List<Vector3>();
      List<int> indices = new List<int>();

      List<Vector3> normals = new List<Vector3>();
      List<Vector4> tangents = new List<Vector4>();

      List<Vector4> uv = new List<Vector4>();
      List<Vector4> uv2 = new List<Vector4>();
      List<Vector4> uv3 = new List<Vector4>();
      List<Vector4> uv4 = new List<Vector4>();
      List<Vector4> uv5 = new List<Vector4>();
      List<Vector4> uv6 = new List<Vector4>();
      List<Vector4> uv7 = new List<Vector4>();
      List<Vector4> uv8 = new List<Vector4>();

      List<Color> colors = new List<Color>();

      // The whole result uses the first-submesh topology of the last renderer that got past the
      // early checks. If no renderer gets that far, it stays Triangles.
      MeshTopology topology = MeshTopology.Triangles;

      // determine max uv depth
      int[] maxUVDepth = new int[8];

      // Counts every enumerated renderer, skipped ones included, so the reported indices are
      // positions in the input sequence.
      int rendererIdx = -1;
      foreach (MeshRenderer renderer in renderers)
      {
        // When no output list is given, this starts true, so nothing is ever added.
        bool rendererAddedToProcessedList = out_processedMeshRendererIndices == null;

        rendererIdx++;

        if (renderer.sharedMaterials.Length == 0)
        {
          continue;
        }

        if (filterMaterial != null)
        {
          if (!renderer.sharedMaterials.Contains(filterMaterial))
          {
            continue;
          }
        }

        if (!renderer.TryGetComponent<MeshFilter>(out MeshFilter meshFilter))
        {
          continue;
        }

        MeshIndexMappingHelper.Clear();

        Mesh mesh = meshFilter.sharedMesh;

        if (mesh.subMeshCount == 0)
        {
          continue;
        }

        mesh.GetVertices(MeshVerticesHelper);
        mesh.GetNormals(MeshNormalsHelper);
        mesh.GetTangents(MeshTangentsHelper);
        mesh.GetUVs(0, MeshUVHelper);
        mesh.GetUVs(1, MeshUV2Helper);
        mesh.GetUVs(2, MeshUV3Helper);
        mesh.GetUVs(3, MeshUV4Helper);
        mesh.GetUVs(4, MeshUV5Helper);
        mesh.GetUVs(5, MeshUV6Helper);
        mesh.GetUVs(6, MeshUV7Helper);
        mesh.GetUVs(7, MeshUV8Helper);
        mesh.GetColors(MeshColorHelper);

        for (int i = 0; i < 8; i++)
        {
          int uvDim = mesh.GetVertexAttributeDimension(VertexAttribute.TexCoord0 + i);
          // Keeps the largest dimension seen for each UV channel. CreateUVs writes that channel
          // with 2, 3 or 4 components, and leaves it unset when the maximum is 0 or 1.
          maxUVDepth[i] = Mathf.Max(maxUVDepth[i], uvDim);
        }

        topology = mesh.GetTopology(0);

        int subMeshIdx = -1;
        Material sharedMaterial = null;

        // transformation matrices
        Matrix4x4 l2w = renderer.transform.localToWorldMatrix;

        // IT of l2w with the 4 row/4 column zeroed (local affects normal directions, but global affects normal magnitude)
        Matrix4x4 l2wIT = l2w;
        // Only the linear part acts on directions, so the translation column and the bottom row
        // are reset before taking the inverse transpose. That keeps normals perpendicular to
        // surfaces under non-uniform scale.
        l2wIT.SetColumn(3, new Vector4(0, 0, 0, 1));
        l2wIT.SetRow(3, new Vector4(0, 0, 0, 1));
        l2wIT = l2wIT.inverse.transpose;

        // l2w with the 4 row/4 column zeroed. If flipped, then handedness has to be accounted for in the
        // w coordinate of the tangent
        Matrix4x4 l2wTan = l2w;
        l2wTan.SetColumn(3, new Vector4(0, 0, 0, 1));
        l2wTan.SetRow(3, new Vector4(0, 0, 0, 1));
        var lossyScale = renderer.transform.lossyScale;
        // A negative product of the three scale axes means the transform mirrors geometry; for
        // example, scale (-1,1,1) gives -1.
        bool flipped = lossyScale.x * lossyScale.y * lossyScale.z < 0;
        if (flipped)
        {
          // With m33 at -1, multiplying a tangent negates its w, the handedness sign.
          l2wTan.m33 = -1;
        }

        int i_mat;

        // Appends one submesh's indices for the current material. It shares subMeshIdx,
        // sharedMaterial, flipped and the matrices with the loops below.
        void ProcessMatIdx()
        {
          if (filterMaterial != null && sharedMaterial != filterMaterial)
          {
            return;
          }

          // The renderer index is recorded at most once, on its first matching submesh.
          if (!rendererAddedToProcessedList)
          {
            rendererAddedToProcessedList = true;
            out_processedMeshRendererIndices.Add(rendererIdx);
          }

          // subdivide per submesh
          var submesh = mesh.GetSubMesh(subMeshIdx);
          mesh.GetIndices(SubMeshIndexHelper, subMeshIdx, false);
          for (int i = 0; i < submesh.indexCount; i++)
          {
            int iClamp = i;
            if (flipped)
            {
              // Mirroring reverses winding, so the first and third index of each group of three
              // are swapped: i 0→2, 1→1, 2→0, 3→5.
              iClamp = (iClamp / 3) * 3 + (2 - (iClamp % 3));
            }

            // GetIndices was called without applying baseVertex, so it is added here to address
            // the full vertex lists.
            int index = SubMeshIndexHelper[iClamp] + submesh.baseVertex;

            if (!MeshIndexMappingHelper.TryGetValue(index, out int mappedIndex))
            {
              // On the first sighting of a source vertex, it gets the next combined index and
              // every attribute is appended once.
              MeshIndexMappingHelper.Add(index, mappedIndex = newMeshIndicesCounter++);

              vertices.Add(l2w.MultiplyPoint3x4(MeshVerticesHelper[index]));
              // The normal is transformed and normalized, then rescaled to its original length. A
              // mesh without normals adds a zero vector so the lists stay aligned.
              normals.Add(MeshNormalsHelper.Count > 0 ? (Vector3)(l2wIT * ((Vector4)MeshNormalsHelper[index])).normalized * (MeshNormalsHelper[index]).magnitude : default);
              tangents.Add(MeshTangentsHelper.Count > 0 ? (l2wTan * MeshTangentsHelper[index]).normalized * (MeshTangentsHelper[index]).magnitude : default);
              AddAttribute(uv, MeshUVHelper, index);
              AddAttribute(uv2, MeshUV2Helper, index);
              AddAttribute(uv3, MeshUV3Helper, index);
              AddAttribute(uv4, MeshUV4Helper, index);
              AddAttribute(uv5, MeshUV5Helper, index);
              AddAttribute(uv6, MeshUV6Helper, index);
              AddAttribute(uv7, MeshUV7Helper, index);
              AddAttribute(uv8, MeshUV8Helper, index);
              AddAttribute(colors, MeshColorHelper, index);
            }

            indices.Add(mappedIndex);
          }
        }

        // If the source lacks this stream, a default is appended only when the target already has
        // entries. If the source has it but the target is still empty, defaults fill every earlier
        // vertex first. For example, with 10 earlier vertices the current one makes vertices.Count
        // 11, so 10 defaults come before the value.
        void AddAttribute<T>(List<T> targets, List<T> sources, int idx)
        {
          if (sources.Count == 0)
          {
            if (targets.Count != 0)
            {
              targets.Add(default);
            }

            return;
          }

          if (targets.Count == 0)
          {
            for (int i = 0; i < vertices.Count - 1; i++)
            {
              targets.Add(default);
            }
          }

          targets.Add(sources[idx]);
        }

        for (subMeshIdx = 0; subMeshIdx < mesh.subMeshCount; subMeshIdx++)
        {
          // Submeshes beyond the material count reuse the last material.
          sharedMaterial = renderer.sharedMaterials[Mathf.Min(subMeshIdx, renderer.sharedMaterials.Length - 1)];

          ProcessMatIdx();
        }

        // Extra materials beyond the submesh count are paired with the last submesh. That
        // submesh's geometry is appended again for each extra material that passes the filter.
        for (i_mat = subMeshIdx; i_mat < renderer.sharedMaterials.Length; i_mat++)
        {
          subMeshIdx = mesh.subMeshCount - 1;
          sharedMaterial = renderer.sharedMaterials[i_mat];

          ProcessMatIdx();
        }
      }

      // Above 65535 vertices the indices no longer fit in 16 bits, so 32-bit indices are used.
      target.indexFormat = vertices.Count > ushort.MaxValue ? IndexFormat.UInt32 : IndexFormat.UInt16;
      // Vertices are set before indices so the indices refer to existing vertices.
      target.SetVertices(vertices);
      target.SetIndices(indices, topology, 0);
      target.SetNormals(normals);
      target.SetTangents(tangents);
      CreateUVs(0, uv);
      CreateUVs(1, uv2);
      CreateUVs(2, uv3);
      CreateUVs(3, uv4);
      CreateUVs(4, uv5);
      CreateUVs(5, uv6);
      CreateUVs(6, uv7);
      CreateUVs(7, uv8);
      target.SetColors(colors);

      // Local functions
      void CreateUVs(int idx, List<Vector4> uvs)
      {
        switch (maxUVDepth[idx])
        {
          case 2:
            target.SetUVs(idx, uvs.Select(x => x.XY()).ToList());
            break;
          case 3:
            target.SetUVs(idx, uvs.Select(x => x.XYZ()).ToList());
            break;
          case 4:
            target.SetUVs(idx, uvs);
            break;
        }
      }

      return target;
    }
  }
}
