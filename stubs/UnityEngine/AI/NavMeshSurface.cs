// Stands in for NavMeshSurface of Unity's NavMeshComponents package (namespace UnityEngine.AI): holds its
// settings and the data of its last build; building makes empty data at once (no mesh is baked).
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum CollectObjects
    {
        All = 0,
        Volume = 1,
        Children = 2
    }

    public class NavMeshSurface : MonoBehaviour
    {
        [SerializeField] private int m_AgentTypeID;
        [SerializeField] private CollectObjects m_CollectObjects = CollectObjects.All;
        [SerializeField] private Vector3 m_Size = new Vector3(10f, 10f, 10f);
        [SerializeField] private Vector3 m_Center = new Vector3(0f, 2f, 0f);
        [SerializeField] private LayerMask m_LayerMask = ~0;
        [SerializeField] private NavMeshCollectGeometry m_UseGeometry = NavMeshCollectGeometry.RenderMeshes;
        [SerializeField] private int m_DefaultArea;
        [SerializeField] private NavMeshData m_NavMeshData;
        private bool _dataAdded;

        public int agentTypeID { get => m_AgentTypeID; set => m_AgentTypeID = value; }
        public CollectObjects collectObjects { get => m_CollectObjects; set => m_CollectObjects = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public LayerMask layerMask { get => m_LayerMask; set => m_LayerMask = value; }
        public NavMeshCollectGeometry useGeometry { get => m_UseGeometry; set => m_UseGeometry = value; }
        public int defaultArea { get => m_DefaultArea; set => m_DefaultArea = value; }
        public NavMeshData navMeshData { get => m_NavMeshData; set => m_NavMeshData = value; }

        public NavMeshBuildSettings GetBuildSettings() => new NavMeshBuildSettings { agentTypeID = m_AgentTypeID, agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.75f };

        public void BuildNavMesh() => BuildNavMesh(GetBuildSettings());

        public void BuildNavMesh(NavMeshBuildSettings settings)
        {
            var sources = new List<NavMeshBuildSource>();
            // Always builds from an empty source list, so collectObjects, layerMask and
            // useGeometry have no effect; the package collects sources and bakes them.
            NavMeshData data = NavMeshBuilder.BuildNavMeshData(settings, sources, CalculateWorldBounds(sources), transform.position, transform.rotation);
            data.name = gameObject.name;
            RemoveData();
            m_NavMeshData = data;
            if (isActiveAndEnabled)
            {
                AddData();
            }
        }

        public AsyncOperation UpdateNavMesh(NavMeshData data) => UpdateNavMesh(data, GetBuildSettings());

        /// <summary>
        /// Returns an operation that is already complete; the package's update runs asynchronously.
        /// </summary>
        public AsyncOperation UpdateNavMesh(NavMeshData data, NavMeshBuildSettings settings)
        {
            NavMeshBuilder.UpdateNavMeshData(data, settings, new List<NavMeshBuildSource>(), CalculateWorldBounds(null));
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        /// <summary>The surface's box in world space (no sources are ever collected).</summary>
        public Bounds CalculateWorldBounds(List<NavMeshBuildSource> sources) => new Bounds(transform.TransformPoint(m_Center), m_Size);

        /// <summary>
        /// Only records a flag; the package registers the data with the navigation system.
        /// </summary>
        public void AddData() => _dataAdded = m_NavMeshData != null;

        public void RemoveData() => _dataAdded = false;
    }
}
