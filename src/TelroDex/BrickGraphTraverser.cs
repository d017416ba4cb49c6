/*
 * Depth-first walk over one connected group of brick nodes, following both down and up stud edges
 * and reporting nodes and entered edges to optional visitors.
 */
using System.Collections.Generic;

namespace TelroDex
{
    public static class BrickGraphTraverser
    {
        public static void VisitNodesRecursive<T>(BrickGraphNode<T> node,
                                                  HashSet<int> visitedBricks,
                                                  INodeVisitor<T> nodeVisitor,
                                                  IEdgeVisitor<T> edgeVisitor) where T : Brick_Base
        {
            // Marking before visiting means any path back to this brick is skipped; the set is
            // keyed by instance ID and owned by the caller, so several walks can share it without
            // revisiting nodes.
            visitedBricks.Add(node.brick.GetInstanceID());
            if (nodeVisitor != null)
            {
                nodeVisitor.VisitNode(node);
            }

            foreach (BrickGraphStudEdge<T> studEdge in node.downEdges)
            {
                BrickGraphNode<T> downNode = studEdge.lowerNode;
                if (visitedBricks.Contains(downNode.brick.GetInstanceID()))
                {
                    continue;
                }

                if (edgeVisitor != null)
                {
                    // The first argument is the neighbor being entered, then the edge's upper and
                    // lower brick.
                    edgeVisitor.VisitEdge(downNode.brick, studEdge.upperNode.brick, downNode.brick);
                }
                VisitNodesRecursive(downNode, visitedBricks, nodeVisitor, edgeVisitor);
            }

            // Example: with A on B on C, starting at B visits B, then C (whose up edge back to B
            // is skipped), then A.
            foreach (BrickGraphStudEdge<T> studEdge in node.upEdges)
            {
                BrickGraphNode<T> upNode = studEdge.upperNode;
                if (visitedBricks.Contains(upNode.brick.GetInstanceID()))
                {
                    continue;
                }

                if (edgeVisitor != null)
                {
                    edgeVisitor.VisitEdge(upNode.brick, upNode.brick, studEdge.lowerNode.brick);
                }
                VisitNodesRecursive(upNode, visitedBricks, nodeVisitor, edgeVisitor);
            }
        }
    }
}
