namespace TelroDex
{
    public interface IEdgeVisitor<T> where T : Brick_Base
    {
        /// <summary>
        /// Called for the brick newly reached, with the upper and lower bricks of the edge that
        /// reached it.
        /// </summary>
        void VisitEdge(T nextBrick, T connectionOwner, T connectionConnected);
    }
}
