using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// One stud contact. localXZ is given in the upper, tube-owning brick's local frame.
    /// </summary>
    public class BrickGraphStudEdge<T> where T : Brick_Base
    {
        public BrickGraphNode<T> upperNode;
        public BrickGraphNode<T> lowerNode;
        public Vector2 localXZ;
        public Vector3 worldPosition;
    }
}
