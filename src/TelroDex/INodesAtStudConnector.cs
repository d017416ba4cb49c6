using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Joins a node's down stud to the node below it.
    /// </summary>
    public interface INodesAtStudConnector<T> where T : Brick_Base
    {
        void ConnectNodesAtStud(BrickGraphNode<T> upperNode, Vector2 downStudLocalXZ, Vector3 downStudWorldPosition, BrickGraphNode<T> lowerNode);
    }
}
