/*
 * Links an upper and a lower brick graph node with one stud edge taken from a pool.
 */
using UnityEngine;

namespace TelroDex
{
    public static class NodesAtStudConnector<T> where T: Brick_Base
    {
        public static void ConnectNodesAtStud(BrickGraphNode<T> upperNode, Vector2 downStudLocalXZ, Vector3 downStudWorldPosition, BrickGraphNode<T> lowerNode, Pool<BrickGraphStudEdge<T>> edgesPool)
        {
            var edge = Factory.Create(edgesPool);
            // Every field is assigned, so nothing from an earlier use of a pooled edge carries
            // over.
            edge.upperNode = upperNode;
            edge.lowerNode = lowerNode;
            edge.worldPosition = downStudWorldPosition;
            edge.localXZ = downStudLocalXZ;
            // The same edge object goes into the upper node's downEdges and the lower node's
            // upEdges, so removing a link must touch both lists.
            upperNode.downEdges.Add(edge);
            lowerNode.upEdges.Add(edge);
        }
    }
}
