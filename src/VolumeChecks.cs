/*
 * Tests whether a world point lies inside colliders, and whether one axis-aligned box holds
 * another. The collider and array overloads send boxes, spheres and convex mesh colliders to a
 * six-ray test along the world axes, and other colliders to an up-and-down ray test that relies on
 * hitting faces from behind. Every check uses Collider.Raycast, so only the given collider is
 * tested and other scene geometry is ignored.
 */
using UnityEngine;

public static class VolumeChecks
{
    #region Point inside

    /// <summary>
    /// Returns true at the first collider that contains the point; an empty array gives false.
    /// </summary>
    public static bool IsPointInside(Vector3 point, Collider[] colliders)
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] as BoxCollider != null || colliders[i] as SphereCollider != null)
            {
                if (IsPointInsideConvexCollider(point, colliders[i]))
                {
                    return true;
                }
            }
            else if (colliders[i] as MeshCollider != null && (colliders[i] as MeshCollider).convex)
            {
                if (IsPointInsideConvexCollider(point, colliders[i]))
                {
                    return true;
                }
            }
            else if (IsPointInsideMeshCollider(point, colliders[i]))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsPointInside(Vector3 point, Collider collider)
    {
        if (collider as BoxCollider != null || collider as SphereCollider != null)
        {
            if (IsPointInsideConvexCollider(point, collider))
            {
                return true;
            }
        }
        else if (collider as MeshCollider != null && (collider as MeshCollider).convex)
        {
            if (IsPointInsideConvexCollider(point, collider))
            {
                return true;
            }
        }
        else if (IsPointInsideMeshCollider(point, collider))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gathers colliders on the Transform and its descendants. Here any collider that is not a box
    /// or sphere, convex or not, goes to the up-and-down test.
    /// </summary>
    public static bool IsPointInside(Vector3 point, Transform colliderParent)
    {
        var colliders = colliderParent.GetComponentsInChildren<Collider>();

        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] as BoxCollider != null || colliders[i] as SphereCollider != null)
            {
                if (IsPointInsideConvexCollider(point, colliders[i]))
                {
                    return true;
                }
            }
            else if (IsPointInsideMeshCollider(point, colliders[i]))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsPointInsideMeshCollider(Vector3 point, Collider collider)
    {
        // This global physics setting lets the rays hit faces from behind. It is set back to false
        // on both return paths, whatever it was before.
        Physics.queriesHitBackfaces = true;

        RaycastHit hit1;
        RaycastHit hit2;

        // Both rays start at the point and are unbounded. A miss either way means there is no
        // surface above or below, so the point is outside.
        if (collider.Raycast(new Ray(point, Vector3.up), out hit1, Mathf.Infinity)
            && collider.Raycast(new Ray(point, Vector3.down), out hit2, Mathf.Infinity))
        {
            Physics.queriesHitBackfaces = false;
            // From inside a closed mesh, the face above is hit from behind and has an upward
            // normal, and the face below has a downward normal. For example, normals (0,1,0) above
            // and (0,-1,0) below give true.
            if (hit1.normal.y > 0 && hit2.normal.y < 0)
            {
                return true;
            }
        }

        Physics.queriesHitBackfaces = false;
        return false;
    }

    /// <summary> https://forum.unity.com/threads/how-to-calculate-whether-a-point-is-inside-a-mesh.1177985/ </summary>
    private static bool IsPointInsideConvexCollider(Vector3 point, Collider collider)
    {
        // Each ray starts rayLength units from the point and aims back at it, with range
        // rayLength, so it ends at the point. For example, ray1 runs from point + (10000,0,0)
        // toward -x.
        float rayLength = 10000;

        Ray ray1 = new Ray(Vector3.zero, -Vector3.right);
        Ray ray2 = new Ray(Vector3.zero, -Vector3.left);
        Ray ray3 = new Ray(Vector3.zero, -Vector3.up);
        Ray ray4 = new Ray(Vector3.zero, -Vector3.down);
        Ray ray5 = new Ray(Vector3.zero, -Vector3.forward);
        Ray ray6 = new Ray(Vector3.zero, -Vector3.back);

        ray1.origin = -ray1.direction * rayLength + point;
        ray2.origin = -ray2.direction * rayLength + point;
        ray3.origin = -ray3.direction * rayLength + point;
        ray4.origin = -ray4.direction * rayLength + point;
        ray5.origin = -ray5.direction * rayLength + point;
        ray6.origin = -ray6.direction * rayLength + point;

        bool result1 = collider.Raycast(ray1, out RaycastHit hit1, rayLength);
        bool result2 = collider.Raycast(ray2, out RaycastHit hit2, rayLength);
        bool result3 = collider.Raycast(ray3, out RaycastHit hit3, rayLength);
        bool result4 = collider.Raycast(ray4, out RaycastHit hit4, rayLength);
        bool result5 = collider.Raycast(ray5, out RaycastHit hit5, rayLength);
        bool result6 = collider.Raycast(ray6, out RaycastHit hit6, rayLength);

        // A miss on any side means the point is outside. When all six hit, any true result from
        // ConcaveHull still rejects the point.
        if (result1 && result2 && result3 && result4 && result5 && result6)
        {
            if (ConcaveHull(ray1, hit1, collider))
            {
                return false;
            }
            else if (ConcaveHull(ray2, hit2, collider))
            {
                return false;
            }
            else if (ConcaveHull(ray3, hit3, collider))
            {
                return false;
            }
            else if (ConcaveHull(ray4, hit4, collider))
            {
                return false;
            }
            else if (ConcaveHull(ray5, hit5, collider))
            {
                return false;
            }
            else if (ConcaveHull(ray6, hit6, collider))
            {
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Works on copies, since Ray and RaycastHit are structs. Casts from the far origin, pointing
    /// away from the point, then alternates with forward re-casts from each new hit while tracking
    /// triangleIndex. The same triangle met twice returns false, and a forward re-cast that misses
    /// returns true.
    /// </summary>
    private static bool ConcaveHull(Ray ray, RaycastHit hit, Collider collider)
    {
        float rayLength = 10000;
        Ray ray2 = new Ray();
        RaycastHit hit2;
        ray2.origin = ray.origin;
        ray2.direction = -ray.direction;
        float dist = rayLength - hit.distance;
        int idx = hit.triangleIndex;

        bool result = collider.Raycast(ray2, out hit2, dist);
        while (result)
        {
            if (hit2.triangleIndex == idx)
            {
                return false;
            }
            else
            {
                idx = hit2.triangleIndex;
                dist = hit2.distance;
                ray.origin = -ray.direction * dist + ray.origin;
                result = collider.Raycast(ray, out hit2, dist);
                if (!result)
                    return true;
                if (hit2.triangleIndex == idx)
                {
                    return false;
                }
                else
                {
                    idx = hit2.triangleIndex;
                }
            }

            dist -= hit2.distance;
            result = collider.Raycast(ray2, out hit2, dist);
        }
        return false;
    }

    #endregion

    #region Bounds check

    public static bool BoundsContainsEither(Bounds bounds1, Bounds bounds2)
    {
        return BoundsContains(bounds1, bounds2) || BoundsContains(bounds2, bounds1);
    }

    /// <summary>
    /// Checking just the min and max corners is enough because both boxes are axis-aligned. For
    /// example, (-2,-2,-2) to (2,2,2) holds (-1,-1,-1) to (1,1,1).
    /// </summary>
    public static bool BoundsContains(Bounds bounds, Bounds target)
    {
        return bounds.Contains(target.min) && bounds.Contains(target.max);
    }

    #endregion
}
