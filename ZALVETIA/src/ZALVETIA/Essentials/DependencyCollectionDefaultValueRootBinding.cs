/*
 * A DefaultValueRootBinding specialised to a DependencyCollection<T> value, left abstract for
 * concrete element types.
 */
namespace ZALVETIA.Essentials
{
    public abstract class DependencyCollectionDefaultValueRootBinding<T> : DefaultValueRootBinding<DependencyCollection<T>>
    {
    }
}
