// Stand-in for UnityEngine renderers: Renderer, MeshRenderer, MeshFilter, SkinnedMeshRenderer, LineRenderer, plus ShadowCastingMode; materials and meshes held, nothing drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;
        [SerializeField] private uint m_RenderingLayerMask = 1;
        [SerializeField] private int m_SortingOrder;

        /// <summary>Materials this renderer instantiated for itself through material/materials.</summary>
        private readonly HashSet<Material> _ownInstances = new HashSet<Material>();
        private MaterialPropertyBlock _propertyBlock;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        public uint renderingLayerMask { get { return m_RenderingLayerMask; } set { m_RenderingLayerMask = value; } }
        /// <summary>
        /// Always false in this stub, whereas in Unity it is true while any camera sees the
        /// renderer.
        /// </summary>
        public bool isVisible => false;

        /// <summary>A copy of the material array: changing it changes nothing until it is assigned back.</summary>
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        /// <summary>As in Unity: the first read gives this renderer its own copies of the shared materials.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    m_Materials[i] = OwnInstance(m_Materials[i]);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                    return null;
                m_Materials[0] = OwnInstance(m_Materials[0]);
                return m_Materials[0];
            }
            set { sharedMaterial = value; }
        }

        private Material OwnInstance(Material shared)
        {
            if (shared == null || _ownInstances.Contains(shared))
                return shared;
            var instance = new Material(shared);
            instance.name = shared.name + " (Instance)";
            _ownInstances.Add(instance);
            return instance;
        }

        /// <summary>
        /// A zero-size box at the object's position in this stub, whereas Unity gives the world
        /// bounding box of the geometry the renderer draws.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Bounds localBounds { get; set; }

        /// <summary>
        /// This stub has no SetPropertyBlock, so _propertyBlock stays null and the block always
        /// comes back cleared, whereas Unity returns the values last set with SetPropertyBlock.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (_propertyBlock != null)
                properties.CopyFrom(_propertyBlock);
        }
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>The world bounds of the mesh on the same object's MeshFilter.</summary>
        public override Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                    return base.bounds;
                return TransformBounds(filter.sharedMesh.bounds, transform.localToWorldMatrix);
            }
        }

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 matrix)
        {
            var min = local.min;
            var max = local.max;
            var world = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                world.Encapsulate(matrix.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return world;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        private bool _ownsMesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; _ownsMesh = false; }
        }

        /// <summary>As in Unity: the first read gives this filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    _ownsMesh = true;
                }
                else if (!_ownsMesh)
                {
                    var copy = Object.Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    _ownsMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; _ownsMesh = true; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class LineRenderer : Renderer
    {
        /// <summary>Two positions to begin with, (0,0,0) and (0,0,1), as Unity's new line renderer has.</summary>
        [SerializeField] private Vector3[] m_Positions = { Vector3.zero, Vector3.forward };

        public bool loop { get; set; }
        public Color startColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) => m_Positions[index];
    }
}
