using System;
using System.Collections.Generic;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// A Dictionary that can be a serialized field of a component or asset.
    /// </summary>
    [Serializable]
    public class GenericDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
