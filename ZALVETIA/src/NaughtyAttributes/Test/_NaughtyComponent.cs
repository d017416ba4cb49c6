/*
 * Declares an empty component and an empty serializable class, neither of which has any members.
 */
using UnityEngine;

namespace NaughtyAttributes.Test
{
    public class _NaughtyComponent : MonoBehaviour
    {

    }

    [System.Serializable]
    public class MyClass
    {
        
    }
}
