// Stand-in for Rewired's AxisCoordinateMode (namespace Rewired): whether an axis value is a position
// (absolute, e.g. a stick) or a movement since the last frame (relative, e.g. a mouse).
namespace Rewired
{
    public enum AxisCoordinateMode
    {
        Absolute = 0,
        Relative = 1
    }
}
