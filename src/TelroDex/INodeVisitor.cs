/*
 * Visits the nodes of a brick graph, one node per VisitNode call.
 */
namespace TelroDex
{
    public interface INodeVisitor<T> where T : Brick_Base
    {
        void VisitNode(BrickGraphNode<T> node);
    }
}
