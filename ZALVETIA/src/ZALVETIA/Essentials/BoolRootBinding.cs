/*
 * Non-generic RootBinding for bool values that adds no members of its own.
 */
namespace ZALVETIA.Essentials
{
    public class BoolRootBinding : RootBinding<bool>
    {
    }
}
