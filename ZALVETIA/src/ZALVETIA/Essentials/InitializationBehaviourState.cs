/*
 * Single-bit flags that combine within one byte of initialization state.
 */
using System;

namespace ZALVETIA.Essentials
{
    [Flags]
    public enum InitializationBehaviourState : byte
    {
        IsEnabledInHierarchy = (1 << 0),
        WasEnabled = (1 << 1),
        IsChangeOverride = (1 << 2),
        SentStateChanged = (1 << 3),       
    }
}
