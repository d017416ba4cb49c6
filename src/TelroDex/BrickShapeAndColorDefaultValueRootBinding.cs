/*
 * Concrete, non-generic DefaultValueRootBinding for BrickShapeAndColor; it adds no members.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class BrickShapeAndColorDefaultValueRootBinding : DefaultValueRootBinding<BrickShapeAndColor>
    {
    }
}
