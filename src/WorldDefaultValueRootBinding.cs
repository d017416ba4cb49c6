/*
 * Closes the generic default-value root binding over World, which gives a non-generic component
 * type.
 */
using TelroDex;
using ZALVETIA.Essentials;

public class WorldDefaultValueRootBinding : DefaultValueRootBinding<World>
{
}
