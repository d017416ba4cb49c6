using System;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Marks a field that AwakeEx fills through GetService.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InjectedAttribute : Attribute
    {
    }
}
