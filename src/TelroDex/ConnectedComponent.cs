/*
 * One group of touching brick nodes and whether it reaches an anchor; Clear leaves the flag
 * unchanged.
 */
using System.Collections.Generic;

namespace TelroDex
{
    public class ConnectedComponent
    {
        public bool hasPathToAnchor;
        public List<BrickGraphNode<Brick>> nodes = new List<BrickGraphNode<Brick>>();

        public void Clear()
        {
            nodes.Clear();
        }
    }
}
