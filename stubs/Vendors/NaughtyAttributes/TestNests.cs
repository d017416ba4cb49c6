// Stand-in for NaughtyAttributes' own test classes (namespace NaughtyAttributes.Test) that the
// project's copy of its Test folder refers to but does not ship: empty serializable holders.
using System;

namespace NaughtyAttributes.Test
{
    [Serializable] public class OnValueChangedNest1 { }
    [Serializable] public class ReadOnlyNest2 { }
    [Serializable] public class SceneNest2 { }
    [Serializable] public class SortingLayerNest2 { }
    [Serializable] public class TagNest2 { }
    [Serializable] public class ValidateInputNest1 { }
    [Serializable] public struct SomeStruct { }
}
