/*
 * Graph node for one brick, with the stud edges where it rests on lower bricks (downEdges) and
 * where upper bricks rest on it (upEdges).
 */
using System.Collections.Generic;

namespace TelroDex
{
    public class BrickGraphNode<T> where T : Brick_Base
    {
        public T brick;
        public readonly List<BrickGraphStudEdge<T>> downEdges = new List<BrickGraphStudEdge<T>>();
        public readonly List<BrickGraphStudEdge<T>> upEdges = new List<BrickGraphStudEdge<T>>();

        public void Clear()
        {
            downEdges.Clear();
            upEdges.Clear();
        }

        public override string ToString()
        {
            return $"{GetNodeString()} {GetBrickString()}";
        }

        protected string GetNodeString()
        {
            // Debug text such as "h=123 d=2 u=1": hash code, then counts of down and up edges.
            return $"h={GetHashCode()} d={downEdges.Count} u={upEdges.Count}";
        }

        protected string GetBrickString()
        {
            return brick == null ? "null" : brick.ToString();
        }
    }
}
