/*
 * Picks the brick under a screen position and records where and how it was grabbed. GetMeta casts
 * a camera ray against the brick layer into the shared RaycastCache buffer, sorts it, and wraps
 * the first hit that resolves to a Brick accepted by the optional predicate; otherwise it returns
 * an invalid default. The constructor stores the brick's starting pose, the hit point in
 * brick-local space and a grid-aligned local anchor, then copies each live Current* value into its
 * Initial* counterpart. Because Current* properties re-read the brick's transforms on every
 * access, comparing them with Initial* shows how far the brick has moved since it was grabbed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    [System.Serializable]
    public struct BrickHandlerMeta : IEquatable<BrickHandlerMeta>
    {
        /// <summary>
        /// position_SS is a screen-space point; the predicate rejects bricks that may not be
        /// picked, and null accepts all of them.
        /// </summary>
        public static BrickHandlerMeta GetMeta(Camera camera, Vector2 position_SS, Predicate<Brick> onlyModifyableBricksPredicate = null)
        {
            Ray cursorRay = camera.ScreenPointToRay(position_SS);

            // The buffer is shared through RaycastCache, so it is cleared first to drop hits left
            // by an earlier call.
            Array.Clear(RaycastCache.raycastHits, 0, RaycastCache.raycastHits.Length);
            // Only the first hitCount entries are filled, capped at the buffer length, with no
            // distance limit.
            int hitCount = Physics.RaycastNonAlloc(cursorRay, RaycastCache.raycastHits, float.MaxValue, Config_Lego.BrickLayerMask);
            Array.Sort(RaycastCache.raycastHits, RaycastCache.RaycastHitDistanceComparison);
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit hit = RaycastCache.raycastHits[i];
                // Searching parents lets a hit on a child collider resolve to its owning Brick;
                // colliders without one are skipped.
                Brick brick = hit.collider.GetComponentInParent<Brick>();

                if(brick == null)
                {
                    continue;
                }

                if (onlyModifyableBricksPredicate != null && !onlyModifyableBricksPredicate(brick))
                {
                    continue;
                }

                return new BrickHandlerMeta(brick, cursorRay, hit);
            }

            // The default has a null Brick, so Valid is false and no Current* property may be
            // read.
            return default(BrickHandlerMeta);
        }
        /// <summary>
        /// Uses Unity's null check, so a destroyed brick also counts as invalid.
        /// </summary>
        public bool Valid => Brick != null;
        public Brick Brick { get; set; }
        public Ray CursorRay { get; private set; }
        public Vector3Int BrickStartPosition { get; private set; }
        public bool BrickStartInPalette { get; private set; }
        public int BrickStartRotation { get; private set; }
        public Vector3Int AlignedManipulationPosition_LS { get; set; }
        public Vector3 InitialAlignedManipulationPosition_WS { get; set; }
        /// <summary>
        /// Recomputed on every read from the brick's current transform, unlike the Initial*
        /// snapshots.
        /// </summary>
        public Vector3 CurrentAlignedManipulationPosition_WS => Brick.transform.TransformPoint(AlignedManipulationPosition_LS);
        public Vector3 InitialAlignedManipulationPosition_CS { get; set; }
        /// <summary>
        /// Expresses the world point in the construction spot's local space.
        /// </summary>
        public Vector3 CurrentAlignedManipulationPosition_CS => Brick.ConstructionSpot.transform.InverseTransformPoint(CurrentAlignedManipulationPosition_WS);
        public Vector3 InitialAlignedManipulationPosition_Visual_WS { get; set; }
        public Vector3 CurrentAlignedManipulationPosition_Visual_WS => Brick.VisualTransform.TransformPoint(AlignedManipulationPosition_LS);
        public Vector3 ManipulationPosition_LS { get; set; }
        public Vector3 InitialManipulationPosition_WS { get; set; }
        public Vector3 CurrentManipulationPosition_WS => Brick.transform.TransformPoint(ManipulationPosition_LS);
        public Vector3 InitialManipulationPosition_CS { get; set; }
        public Vector3 CurrentManipulationPosition_CS => Brick.ConstructionSpot.transform.InverseTransformPoint(CurrentManipulationPosition_WS);
        public Vector3 InitialManipulationPosition_Visual_WS { get; set; }
        public Vector3 CurrentManipulationPosition_Visual_WS => Brick.VisualTransform.TransformPoint(ManipulationPosition_LS);
        public float ManipulationPositionYOffsetFromFloor_WS { get; set; }

        public BrickHandlerMeta(Brick brick, Ray ray, RaycastHit hit)
        {
            Brick = brick;
            // These start values are the pose at grab time, kept for comparison while the brick
            // moves.
            BrickStartInPalette = brick.InPalette;
            BrickStartPosition = brick.ConstructionSpotSpacePosition;
            BrickStartRotation = brick.ConstructionSpotSpaceRotation;

            CursorRay = ray;

            ManipulationPosition_LS = brick.transform.InverseTransformPoint(hit.point);
            // For example, a hit at y 2.4 over a floor point at y 2.0 gives an offset of 0.4.
            ManipulationPositionYOffsetFromFloor_WS = hit.point.y - brick.WorldPosition_Floor.y;

            // If the hit normal is facing straight up, it means that the cursor ray hit the upside of a brick, which means that the current manipulation height cannot be changed.
            // Therefore, it needs to get manually moved down to get aligned with the grid.
            if (1f - Vector3.Dot(Vector3.up, hit.normal) < 0.01f)
            {
                // The normal points up here, so the point is moved one grid height down into the
                // brick before aligning, then converted to local space and aligned again.
                AlignedManipulationPosition_LS = LegoGrid.AlignWithGrid(brick.transform.InverseTransformPoint(LegoGrid.AlignWithGrid(hit.point - hit.normal * LegoGrid.gridSize.y)));
            }
            else
            {
                // ex: if hit.normal == Vector3.right; hit.point.x = 3.501 -> the brick part will be moved 1 unit backward at this point.
                Vector3 offsetPoint = hit.point - hit.normal * 2f;

                // The values of this brick grid space position cannot be changed manually here, because the brick probably isn't aligned with the grid yet.
                Vector3Int brickGridSpacePosition = LegoGrid.AlignWithGrid(offsetPoint); // Brick should be aligned with grid -> can be floored then
                // FloorToGrid keeps the raw cell of the hit, while AlignWithGrid gives the snapped
                // brick cell; only the y from this one is used below.
                Vector3Int gridSpacePosition = LegoGrid.FloorToGrid(offsetPoint); // The exact, non-aligned position of the hit on the grid

                // The y-position of this hit is set to that of the collider space position, since the cursor should be holding onto the brick circle on its base x/z, not angled to a random height...
                AlignedManipulationPosition_LS = LegoGrid.AlignWithGrid(brick.transform.InverseTransformPoint(new Vector3(brickGridSpacePosition.x, gridSpacePosition.y, brickGridSpacePosition.z)));
            }

            // Every auto-property must be assigned before the Current* getters can read this
            // struct, so the snapshots are zeroed first.
            InitialAlignedManipulationPosition_WS = default;
            InitialAlignedManipulationPosition_CS = default;
            InitialAlignedManipulationPosition_Visual_WS = default;
            InitialManipulationPosition_WS = default;
            InitialManipulationPosition_CS = default;
            InitialManipulationPosition_Visual_WS = default;

            // Must run after Brick and both local anchors are set, because each Current* getter
            // derives from them.
            InitialAlignedManipulationPosition_WS = CurrentAlignedManipulationPosition_WS;
            InitialAlignedManipulationPosition_CS = CurrentAlignedManipulationPosition_CS;
            InitialAlignedManipulationPosition_Visual_WS = CurrentAlignedManipulationPosition_Visual_WS;
            InitialManipulationPosition_WS = CurrentManipulationPosition_WS;
            InitialManipulationPosition_CS = CurrentManipulationPosition_CS;
            InitialManipulationPosition_Visual_WS = CurrentManipulationPosition_Visual_WS;
        }

        /// <summary>
        /// The interface implementation and Equals(object) both route through operator ==.
        /// </summary>
        bool IEquatable<BrickHandlerMeta>.Equals(BrickHandlerMeta other) => this == other;
        public static bool operator !=(BrickHandlerMeta a, BrickHandlerMeta b) => !(a == b);
        public override bool Equals(object obj)
        {
            if (obj is BrickHandlerMeta other)
            {
                return this == other;
            }
            return false;
        }
        /// <summary>
        /// Only the brick, the start pose and the local anchors are compared; CursorRay,
        /// BrickStartInPalette and the Initial* snapshots are ignored.
        /// </summary>
        public static bool operator ==(BrickHandlerMeta a, BrickHandlerMeta b) => a.Brick == b.Brick
            && a.BrickStartPosition == b.BrickStartPosition
            && a.BrickStartRotation == b.BrickStartRotation
            && a.ManipulationPosition_LS == b.ManipulationPosition_LS
            && a.ManipulationPositionYOffsetFromFloor_WS == b.ManipulationPositionYOffsetFromFloor_WS
            && a.AlignedManipulationPosition_LS == b.AlignedManipulationPosition_LS;
        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-add wrap on overflow instead of throwing, and it
            // mixes the same fields that == compares.
            unchecked
            {
                int hash = -949915018;
                hash = hash * -1521134295 + EqualityComparer<Brick>.Default.GetHashCode(Brick);
                hash = hash * -1521134295 + BrickStartPosition.GetHashCode();
                hash = hash * -1521134295 + BrickStartRotation.GetHashCode();
                hash = hash * -1521134295 + ManipulationPosition_LS.GetHashCode();
                hash = hash * -1521134295 + ManipulationPositionYOffsetFromFloor_WS.GetHashCode();
                hash = hash * -1521134295 + AlignedManipulationPosition_LS.GetHashCode();
                return hash;
            }
        }
        /// <summary>
        /// The brick is appended only when the meta is valid.
        /// </summary>
        public override string ToString() => $"Valid: {Valid}" + (Valid ? $"Brick: {Brick}" : "");
    }
}
