/*
 * Gives DefaultValueRootBinding a concrete, non-generic form for string values.
 */
namespace ZALVETIA.Essentials
{
    public class StringDefaultValueRootBinding : DefaultValueRootBinding<string> { }
}
