/*
 * Pairs a brick connection with a float break value and has no behaviour of its own.
 */
namespace ZALVETIA.MRBPhysics
{
    //-------------------------------------------------------------------------
    public class BrickBreakData
    {
        public BrickConnection connection;
        public float breakValue;
    }
}
