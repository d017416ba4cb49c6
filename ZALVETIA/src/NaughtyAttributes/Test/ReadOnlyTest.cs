/*
 * Inspector fixture with read-only fields on a component and in a nested class, where the nested
 * field also carries AllowNesting.
 */
using System;
using UnityEngine;

namespace NaughtyAttributes.Test
{
    public class ReadOnlyTest : MonoBehaviour
    {
        [ReadOnly]
        public int readOnlyInt = 5;
        public ReadOnlyNest1 nest1;
    }

    [Serializable]
    public class ReadOnlyNest1
    {
        [ReadOnly]
        [AllowNesting]
        public float readOnlyFloat = 3.14f;
        public ReadOnlyNest2 nest2;
    }
}
