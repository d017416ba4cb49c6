/*
 * Small Transform helpers: depth-first child search, reparenting that restores local scale,
 * hierarchy path strings, normal transforms, and setting world scale through the parent's lossy
 * scale.
 */
using System;
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace ZALVETIA.Essentials
{
  public static class TransformExtensions
  {
    /// <summary>
    /// Searches depth-first in child order, testing each child before descending into it, and
    /// returns the first match or null. The parent itself is never tested.
    /// </summary>
    public static Transform FindChild(this Transform parent, Predicate<Transform> predicate, bool recurse = true)
    {
      for (int i = 0; i < parent.childCount; i++)
      {
        Transform child = parent.GetChild(i);

        if (predicate(child))
        {
          return child;
        }

        if (recurse)
        {
          Transform c = FindChild(child, predicate, recurse);
          if (c != null)
          {
            return c;
          }
        }
      }

      return null;
    }

    public static Transform FindChild(this Transform parent, string name, bool recurse = true)
    {
      // The name match is exact and case-sensitive.
      return FindChild(parent, t => t.name == name, recurse);
    }

    public static void SetParentKeepScale(this Transform transform, Transform parent)
    {
      Vector3 localScale = transform.localScale;

      // SetParent keeps the world transform by default, which can change localScale. The saved
      // value is written back so local scale is preserved instead.
      transform.SetParent(parent);

      transform.localScale = localScale;
    }

    /// <summary>
    /// Builds a slash-separated path down to this transform, such as Root/Arm/Hand. The path starts
    /// at stopAfter when it is an ancestor, and at the root otherwise.
    /// </summary>
    public static string GetHierachyString(this Transform transfrom, Transform stopAfter = null)
    {
      string result = transfrom.name;

      if (transfrom == stopAfter)
      {
        return result;
      }

      transfrom = transfrom.parent;

      while (transfrom != null)
      {
        result = transfrom.name + "/" + result;

        if (transfrom == stopAfter)
        {
          break;
        }

        transfrom = transfrom.parent;
      }

      return result;
    }

    public static Vector3 TransformNormal(this Transform t, Vector3 normal)
    {
      Debug.LogWarning("TransformNormal: Not tested function!");

      // the inverse of base t transpose
      Matrix4x4 m = t.worldToLocalMatrix;
      m.SetColumn(3, new Vector4(0, 0, 0, 1)); // zero out 3 column for properly "transposing" normal after that

      // Transposing worldToLocalMatrix gives the inverse transpose of localToWorld, which carries
      // normals to world space. The result is renormalized.
      return (m.transpose * (Vector4)normal).normalized;
    }

    public static Vector3 InverseTransformNormal(this Transform t, Vector3 normal)
    {
      Debug.LogWarning("InverseTransformNormal: Not tested function!");

      // the base t transpose
      Matrix4x4 m = t.localToWorldMatrix;
      m.SetColumn(3, new Vector4(0, 0, 0, 1)); // zero out 3 column for properly "transposing" normal after that

      // Transposing localToWorldMatrix gives the inverse transpose of worldToLocal, which carries
      // world normals back into local space.
      return (m.transpose * (Vector4)normal).normalized;
    }

    public static float GetConsistentWorldYAngle(this Transform transform)
    {
      return transform.forward.GetConsistentWorldYAngle();
    }

    public static void SetLossyScale(this Transform transform, Vector3 lossyScale)
    {
      if (transform.parent == null)
      {
        transform.localScale = lossyScale;
      }
      else
      {
        // Divides the wanted world scale by the parent's lossy scale on each axis. For example, a
        // wanted 4 under a parent scale of 2 gives a local 2, and a zero parent axis yields 0.
        Vector3 parentLossyScale = transform.parent.lossyScale;
        parentLossyScale.x = parentLossyScale.x == 0 ? 0 : lossyScale.x / parentLossyScale.x;
        parentLossyScale.y = parentLossyScale.y == 0 ? 0 : lossyScale.y / parentLossyScale.y;
        parentLossyScale.z = parentLossyScale.z == 0 ? 0 : lossyScale.z / parentLossyScale.z;

        transform.localScale = parentLossyScale;
      }
    }
  }
}
