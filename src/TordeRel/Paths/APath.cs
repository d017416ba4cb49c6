/*
 * A path whose string form each subclass gives through Value.
 */
namespace TordeRel.Paths
{
    public abstract class APath
    {
        public abstract string Value();
    }
}
