// Stand-in for the Octree library (namespace Octree): a point in 3-D space.
namespace Octree
{
    public struct Point
    {
        public float X;
        public float Y;
        public float Z;

        public Point(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
