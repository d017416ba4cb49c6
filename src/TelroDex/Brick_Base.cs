/*
 * Exposes a brick's shape, color and configuration from a bound data component, and converts its
 * transform between world space and the space of its parent construction spot. Shape and color are
 * read through a binding that is looked up once and cached; while that binding is unbound, the
 * last value read is returned. The position and rotation setters move the transform, then call the
 * TransformChanged hook and SetChanged. The cached construction spot is cleared on destroy and on
 * pool deactivation, so a reused brick looks it up again.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class Brick_Base : InitializationBehaviour, IBrick
    {
        [SerializeField]
        [Tooltip("Set at prefab creation time.")]
        private Renderer visualRenderer;
        [SerializeField]
        private Renderer[] renderersToToggleInPaletteGhostBrick;
        [SerializeField]
        private Transform visualTransform;

        public virtual bool IsAnchor { get; set; }
        #region IBrick

        private IBinding<BrickShapeAndColor> _shapeAndColorBinding;

        public IBinding<BrickShapeAndColor> ShapeAndColorBinding
        {
            get
            {
                if (_shapeAndColorBinding != null) return _shapeAndColorBinding;

                // Looked up on the same GameObject; a null result is not cached, so the lookup
                // repeats on each access until a binding exists.
                return _shapeAndColorBinding = transform.GetComponent<IBinding<BrickShapeAndColor>>();
            }
        }

        public BrickShapeAndColor ShapeAndColor
        {
            get
            {
                // While unbound, the value cached by the last bound read is returned; before any
                // bound read this is the default struct.
                if (!ShapeAndColorBinding.IsBound)
                {
                    return _lastShapeAndColor;
                }
                else
                {
                    return _lastShapeAndColor = ShapeAndColorBinding.Data;
                }
            }
        }

        private BrickShapeAndColor _lastShapeAndColor;
        /// <summary>
        /// Null when the shape and color carry no configuration.
        /// </summary>
        string IBrick.LegoBrickId => BrickConfiguration == null ? null : BrickConfiguration.LegoId;
        int IBrick.LegoColorId => ShapeAndColor.brickColor.LegoId;
        bool IBrick.IsCompositeBrick {get {return BrickConfiguration.MeshConfiguration.IsComposite;}  }

        public BrickConfiguration BrickConfiguration
        {
            get
            {
                // Returns null rather than whatever brickConfiguration holds when
                // HasBrickConfiguration is false.
                if (!ShapeAndColor.HasBrickConfiguration) return null;
                return ShapeAndColor.brickConfiguration;
            }
        }
        private ConstructionSpot _constructionSpot;
        public ConstructionSpot ConstructionSpot {
            get {
                if (_constructionSpot != null) return _constructionSpot;
                // Searches parents including inactive ones, so a brick under a disabled hierarchy
                // still finds its spot; the setter can override the cached result.
                return _constructionSpot = transform.GetComponentInParent<ConstructionSpot>(true);
            }
            set {_constructionSpot = value;}
  
        }

        public Vector3Int WorldPosition {
            // Rounded to whole units, e.g. a position of (1.4, 2.6, 0) reads as (1, 3, 0).
            get => Vector3Int.RoundToInt(transform.position);
            set
            {
                transform.position = value;
                TransformChanged();
                SetChanged();
            }
        }

        public Vector3Int ConstructionSpotSpacePosition {
            // Local position relative to the spot transform, rounded; the setter goes through the
            // WorldPosition setter, so TransformChanged and SetChanged still run.
            get => Vector3Int.RoundToInt(ConstructionSpot.transform.InverseTransformPoint(transform.position));

            set => WorldPosition = Vector3Int.RoundToInt(ConstructionSpot.ConstructionSpotToWorld(value));
        }

        public int ConstructionSpotSpaceRotation
        {
            // Yaw of the brick relative to the spot's rotation, snapped by the grid's
            // AlignRotation.
            get => LegoGrid.AlignRotation((Quaternion.Inverse(ConstructionSpot.transform.rotation) * transform.rotation).eulerAngles.y);

            set
            {
                // Turns the spot's rotation by value degrees about the spot's up axis, so 0 aligns
                // the brick with the spot.
                transform.rotation = Quaternion.AngleAxis(value, ConstructionSpot.transform.up) * ConstructionSpot.transform.rotation;
                TransformChanged();
                SetChanged();
            }
        }

        public Renderer VisualRenderer => visualRenderer;

        public Renderer[] RenderersToToggleInPaletteGhostBrick => renderersToToggleInPaletteGhostBrick;

        public Transform VisualTransform => visualTransform;
        #endregion

        /// <summary>
        /// Empty hook, called after the position or rotation setters move the transform.
        /// </summary>
        public virtual void TransformChanged() { }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            _constructionSpot = null;
        }

        /// <summary>
        /// Clears the cached spot so a pooled brick placed elsewhere looks up its new spot.
        /// </summary>
        public void OnPoolableObjectDeactivated()
        {
            _constructionSpot = null;
        }
    }
}
