/*
 * An object that raises Changed with itself and reports a dependency depth.
 */
using System;

namespace ZALVETIA.Essentials
{
    public interface IDependencyObject
    {
        event Action<IDependencyObject> Changed;
        int DependencyDepth { get; }
    }
}
