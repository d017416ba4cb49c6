/*
 * A RootBinding for float values, adding no members of its own.
 */
namespace ZALVETIA.Essentials
{
    public class FloatRootBinding : RootBinding<float>
    {
    }
}
