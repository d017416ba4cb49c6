/*
 * Produces a graph node for a brick, reusing a pooled node when one is available and binding it to
 * the brick.
 */
namespace TelroDex
{
    public class BrickGraphNodeFactory<T> where T : Brick_Base
    {
        private readonly Pool<BrickGraphNode<T>> pool;
        public BrickGraphNodeFactory(Pool<BrickGraphNode<T>> pool)
        {
            this.pool = pool;
        }

        public BrickGraphNode<T> Create(T brick)
        {
            BrickGraphNode<T> node = Factory.Create(pool);
            node.brick = brick;
            return node;
        }
    }
}
