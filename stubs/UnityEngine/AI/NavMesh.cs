// Stands in for Unity's navigation-mesh API in UnityEngine.AI: NavMesh, NavMeshPath, NavMeshPathStatus,
// NavMeshHit, NavMeshData, NavMeshBuilder and the build types. There is no baked mesh: queries answer as
// an empty scene does (no path, no sampled position); builds return empty data.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public enum NavMeshCollectGeometry
    {
        RenderMeshes = 0,
        PhysicsColliders = 1
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        private readonly List<Vector3> _corners = new List<Vector3>();

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners => _corners.ToArray();

        public int GetCornersNonAlloc(Vector3[] results)
        {
            int count = Mathf.Min(results.Length, _corners.Count);
            _corners.CopyTo(0, results, 0, count);
            return count;
        }

        public void ClearCorners()
        {
            _corners.Clear();
            status = NavMeshPathStatus.PathInvalid;
        }
    }

    public sealed class NavMeshData : Object
    {
        public Bounds sourceBounds { get; internal set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public int area { get; set; }
        public Component component { get; set; }
    }

    public struct NavMeshBuildMarkup
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
        public Transform root { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        private static readonly string[] _areas = { "Walkable", "Not Walkable", "Jump" };

        /// <summary>
        /// Always returns false with an infinite hit position and distance, whatever is asked;
        /// Unity samples the loaded navigation mesh and returns true with the nearest point found
        /// within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
            return false;
        }

        /// <summary>
        /// Always clears the path (status PathInvalid) and returns false; Unity computes a path
        /// over the loaded mesh and fills its corners.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            return false;
        }

        /// <summary>The index of a built-in area ("Walkable" 0, "Not Walkable" 1, "Jump" 2), else -1.</summary>
        public static int GetAreaFromName(string areaName) => System.Array.IndexOf(_areas, areaName);
    }

    public static class NavMeshBuilder
    {
        /// <summary>
        /// Collects nothing and leaves results empty; Unity gathers meshes or colliders under root.
        /// </summary>
        public static void CollectSources(Transform root, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            results.Clear();
        }

        /// <summary>
        /// Sources and settings are ignored: the data holds only bounds and pose.
        /// </summary>
        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation)
        {
            return new NavMeshData { sourceBounds = localBounds, position = position, rotation = rotation };
        }

        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            data.sourceBounds = localBounds;
            return true;
        }
    }
}
