/*
 * A RootBinding for int values, adding no members of its own.
 */
namespace ZALVETIA.Essentials
{
    public class IntRootBinding : RootBinding<int>
    {
    }
}
