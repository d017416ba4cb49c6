using System;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Marks an injected field whose service name is set in the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeNameAttribute : Attribute
    {
    }
}
