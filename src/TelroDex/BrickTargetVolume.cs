/*
 * Tests whether every box collider of a brick lies inside an integer volume taken from this
 * object's BoxCollider.
 */
using UnityEngine;

namespace TelroDex
{
    public class BrickTargetVolume : MonoBehaviour
    {
        private BoundsInt bounds;

        private void Awake()
        {
            var boundsF = GetComponent<BoxCollider>().bounds;
            var center = Vector3Int.RoundToInt(boundsF.center);
            var sizeInt = Vector3Int.RoundToInt(boundsF.size);
            // Min is the rounded center minus half the rounded size, using integer division. The
            // bounds are fixed here and do not follow later moves of the collider.
            bounds = new BoundsInt(center - sizeInt / 2, sizeInt);
        }

        public bool IsBrickInVolume(Brick brick)
        {
            foreach (var collider in brick.BoxColliders)
            {
                var colliderBounds = collider.bounds;
                // Size minus one gives the last occupied cell, because BoundsInt.Contains excludes
                // max. For a collider of size (4,2,2) centered at (2,1,1), o is (0,0,0) and the
                // far corner is (3,1,1). The clamp keeps sub-unit sizes from going negative.
                var colliderSize = Vector3Int.Max(Vector3Int.RoundToInt(colliderBounds.size) - Vector3Int.one, Vector3Int.zero);
                var colliderExtents = Vector3Int.RoundToInt(colliderBounds.extents);
                var o = Vector3Int.RoundToInt(colliderBounds.center) - colliderExtents;
                var b = o + new Vector3Int(colliderSize.x, 0, 0);
                var rt = o + new Vector3Int(colliderSize.x, colliderSize.y, 0);
                var lt = o + new Vector3Int(0, colliderSize.y, 0);
                var f = o + new Vector3Int(0, 0, colliderSize.z);
                var fb = b + new Vector3Int(0, 0, colliderSize.z);
                var frt = rt + new Vector3Int(0, 0, colliderSize.z);
                var flt = lt + new Vector3Int(0, 0, colliderSize.z);
                // All eight corner cells must be inside; one collider outside fails the whole
                // brick, and a brick with no colliders counts as inside.
                if (!bounds.Contains(o) || !bounds.Contains(b) || !bounds.Contains(rt) || !bounds.Contains(lt) ||
                    !bounds.Contains(f) || !bounds.Contains(fb) || !bounds.Contains(frt) || !bounds.Contains(flt))
                    return false;
            }

            return true;
        }

        public static bool IsSelectedBrickInCurrentTargetVolume(Brick selectedBrick)
        {
            // Uses whichever active volume FindObjectOfType returns; with none in the scene the
            // result is false.
            var targetVolume = FindObjectOfType<BrickTargetVolume>();
            return targetVolume != null && targetVolume.IsBrickInVolume(selectedBrick);
        }
    }
}
