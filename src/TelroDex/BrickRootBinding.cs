/*
 * Concrete, non-generic RootBinding for Brick data; it adds no members.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class BrickRootBinding : RootBinding<Brick>
    {

    }
}
