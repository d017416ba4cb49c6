/*
 * A RootBinding for string values, adding no members of its own.
 */
namespace ZALVETIA.Essentials
{
    public class StringRootBinding : RootBinding<string>
    {

    }
}
