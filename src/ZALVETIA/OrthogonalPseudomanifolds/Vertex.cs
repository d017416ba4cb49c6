/*
 * A grid corner with a unique id, its position, and a tie-breaking key for sorting.
 */
using UnityEngine;

namespace ZALVETIA.OrthogonalPseudomanifolds {
    public struct Vertex {
        public int id;
        public Vector2 position;
        public int sortingId;

        public override string ToString() {
            return position.ToString("G17") + " " + id + " " + sortingId;
        }
    }
}
