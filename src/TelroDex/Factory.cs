/*
 * Returns a pooled instance if any, else a new one; pooled instances are not reset, so callers set
 * the fields they rely on.
 */
namespace TelroDex
{
    public static class Factory
    {
        public static T Create<T>(Pool<T> pool) where T : class, new()
        {
            if (pool.HasInstances)
            {
                return pool.Take();
            }
            
            using (TordeRelProfiling.Profile("Factory.Create new"))
            {
                return new T();
            }
        }
    }
}
