/*
 * One traced boundary loop's corner positions, flagged when it is a hole.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.OrthogonalPseudomanifolds {
    public class Polygon {
        public List<Vector2> vertices;
        public bool isHole;
    }
}
