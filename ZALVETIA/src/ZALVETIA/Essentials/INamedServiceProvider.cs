/*
 * Looks up a service object by its type together with a name.
 */
using System;

namespace ZALVETIA.Essentials
{
    public interface INamedServiceProvider
    {
        object GetService(Type type, string name);
    }
}
