// Stand-in for UnityEngine.Camera: projection settings and the screen/viewport/world conversions with a real perspective or orthographic projection; nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public sealed class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye
        {
            Left = 0,
            Right = 1,
            Mono = 2
        }

        /// <summary>Every camera made; destroyed ones drop out on the next query.</summary>
        private static readonly List<Camera> s_Cameras = new List<Camera>();

        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private float m_Depth;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] private RenderTexture m_TargetTexture;

        private float? _aspect;

        public Camera()
        {
            s_Cameras.Add(this);
        }

        private static IEnumerable<Camera> Enabled()
        {
            s_Cameras.RemoveAll(c => c == null);
            return s_Cameras.Where(c => c.isActiveAndEnabled);
        }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => Enabled().FirstOrDefault(c => c.CompareTag("MainCamera"));

        /// <summary>
        /// Always null in this stub, whereas in Unity this gives the camera being rendered while
        /// rendering callbacks run.
        /// </summary>
        public static Camera current => null;

        public static Camera[] allCameras => Enabled().ToArray();

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public Vector2 lensShift { get; set; }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>Width over height of the pixel rect unless set.</summary>
        public float aspect
        {
            get { return _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { _aspect = value; }
        }

        public void ResetAspect()
        {
            _aspect = null;
        }

        private float TargetWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        private float TargetHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get { return new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, m_Rect.width * TargetWidth, m_Rect.height * TargetHeight); }
            set { m_Rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
        }

        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);

        /// <summary>World to camera space; the camera looks down its negative z, as in OpenGL.</summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        /// <summary>The culling parameters of the camera's view: its view-projection matrix. False when the viewport is empty.</summary>
        public bool TryGetCullingParameters(out Rendering.ScriptableCullingParameters cullingParameters)
        {
            // Only the view-projection matrix is filled in this stub, whereas Unity also fills the
            // culling planes, layer mask and the other culling settings of the camera.
            cullingParameters = new Rendering.ScriptableCullingParameters { cullingMatrix = projectionMatrix * worldToCameraMatrix };
            return rect.width > 0f && rect.height > 0f;
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Orthographic)
                {
                    float halfHeight = m_OrthographicSize;
                    float halfWidth = halfHeight * aspect;
                    return Matrix4x4.Ortho(-halfWidth, halfWidth, -halfHeight, halfHeight, m_NearClipPlane, m_FarClipPlane);
                }
                return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
            }
        }

        /// <summary>Half extents of the view at a distance of one in front of the camera (perspective) or of the view (orthographic).</summary>
        private Vector2 HalfExtents
        {
            get
            {
                if (m_Orthographic)
                    return new Vector2(m_OrthographicSize * aspect, m_OrthographicSize);
                float tan = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
                return new Vector2(tan * aspect, tan);
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents;
            if (m_Orthographic)
                return new Vector3((local.x / half.x + 1f) * 0.5f, (local.y / half.y + 1f) * 0.5f, local.z);
            if (Mathf.Approximately(local.z, 0f))
                return new Vector3(0.5f, 0.5f, 0f);
            return new Vector3((local.x / (local.z * half.x) + 1f) * 0.5f, (local.y / (local.z * half.y) + 1f) * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents;
            float scale = m_Orthographic ? 1f : position.z;
            var local = new Vector3((position.x * 2f - 1f) * half.x * scale, (position.y * 2f - 1f) * half.y * scale, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3((position.x - pr.x) / pr.width, (position.y - pr.y) / pr.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        /// <summary>
        /// The eye is ignored in this stub, whereas Unity uses that eye's view and projection when
        /// stereo rendering is on.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye)
        {
            return WorldToScreenPoint(position);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        /// <summary>A ray from the near clip plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            if (m_Orthographic)
                return new Ray(origin, transform.rotation * Vector3.forward);
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
            return new Ray(origin, (far - transform.position).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        /// <summary>
        /// The eye is ignored in this stub, whereas Unity builds the ray from that eye's view and
        /// projection when stereo rendering is on.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position, MonoOrStereoscopicEye eye)
        {
            return ScreenPointToRay(position);
        }

        public void CopyFrom(Camera other)
        {
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize;
            m_Rect = other.m_Rect;
            m_Depth = other.m_Depth;
            m_CullingMask = other.m_CullingMask;
            m_ClearFlags = other.m_ClearFlags;
            m_BackgroundColor = other.m_BackgroundColor;
            m_TargetTexture = other.m_TargetTexture;
            _aspect = other._aspect;
            depthTextureMode = other.depthTextureMode;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>Nothing is rendered by the stand-in.</summary>
        public void Render() { }
    }
}
