/*
 * A RootBinding specialised to a DependencyCollection<T> value, left abstract for concrete element
 * types.
 */
namespace ZALVETIA.Essentials
{
    public abstract class DependencyCollectionRootBinding<T> : RootBinding<DependencyCollection<T>>
    {
    }
}
