// Stand-in for UnityEngine colliders: Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, PhysicMaterial; shapes held, ClosestPoint and bounds computed from them, raycasts against the bounds.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private PhysicMaterial m_Material;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public PhysicMaterial sharedMaterial { get { return m_Material; } set { m_Material = value; } }
        /// <summary>
        /// Returns the same object as sharedMaterial, unlike Unity, where reading material gives
        /// this collider its own copy.
        /// </summary>
        public PhysicMaterial material { get { return m_Material; } set { m_Material = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space axis-aligned bounds of the shape; empty at the object's position for a plain Collider.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The point on the collider closest to the given one; the point itself when it is inside.</summary>
        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            // Bounds here ignore enabled, so a disabled collider still reports its shape's bounds,
            // unlike Unity, where a disabled collider's bounds are empty.
            return bounds.ClosestPoint(position);
        }

        /// <summary>The ray against this collider's world bounds alone (see PhysicsQueries).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!PhysicsQueries.RaycastBox(bounds, ray.origin, ray.direction, maxDistance, out float distance, out Vector3 normal))
                return false;
            hitInfo = new RaycastHit { collider = this, distance = distance, normal = normal, point = ray.origin + ray.direction * distance };
            return true;
        }

        protected Bounds WorldBoundsOfLocalBox(Vector3 center, Vector3 size)
        {
            var local = new Bounds(center, size);
            var min = local.min;
            var max = local.max;
            var world = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                world.Encapsulate(transform.TransformPoint(corner));
            }
            return world;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        public override Bounds bounds => WorldBoundsOfLocalBox(m_Center, m_Size);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - m_Center;
            Vector3 half = m_Size * 0.5f;
            var clamped = new Vector3(
                Mathf.Clamp(local.x, -Mathf.Abs(half.x), Mathf.Abs(half.x)),
                Mathf.Clamp(local.y, -Mathf.Abs(half.y), Mathf.Abs(half.y)),
                Mathf.Clamp(local.z, -Mathf.Abs(half.z), Mathf.Abs(half.z)));
            if (clamped == local)
                return position;
            return transform.TransformPoint(m_Center + clamped);
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        private float WorldRadius
        {
            get
            {
                var scale = transform.lossyScale;
                return Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)) * m_Radius;
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * WorldRadius));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 worldCenter = transform.TransformPoint(m_Center);
            Vector3 offset = position - worldCenter;
            float r = WorldRadius;
            if (offset.sqrMagnitude <= r * r)
                return position;
            return worldCenter + offset.normalized * r;
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        /// <summary>
        /// CapsuleCollider has no ClosestPoint of its own, so the point comes from this box around
        /// the capsule, not from the rounded capsule surface as in Unity.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * (2f * m_Radius);
                size[m_Direction] = Mathf.Max(m_Height, 2f * m_Radius);
                return WorldBoundsOfLocalBox(m_Center, size);
            }
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_Convex;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public bool convex { get { return m_Convex; } set { m_Convex = value; } }

        public override Bounds bounds => m_Mesh != null ? WorldBoundsOfLocalBox(m_Mesh.bounds.center, m_Mesh.bounds.size) : base.bounds;
    }
}
