using System;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Marks a serialized field that AwakeEx fills through GetService when the inspector left it
    /// empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InjectAttribute : Attribute
    {
    }
}
