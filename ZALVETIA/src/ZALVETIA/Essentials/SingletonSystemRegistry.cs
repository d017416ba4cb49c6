using System.Collections.Generic;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// The singleton systems alive now: each joins when it initializes and leaves when destroyed.
    /// </summary>
    public static class SingletonSystemRegistry
    {
        public static readonly List<ISingletonSystem> SingletonSystems = new List<ISingletonSystem>();
    }
}
