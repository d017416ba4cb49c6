/*
 * Inspector fixture marking Transform references as Required at three depths: directly on the
 * component, and in two nested classes that add AllowNesting, the deepest one with a custom
 * message.
 */
using System;
using UnityEngine;

namespace NaughtyAttributes.Test
{
    public class RequiredTest : MonoBehaviour
    {
        [Required]
        public Transform trans0;
        public RequiredNest1 nest1;
    }

    [Serializable]
    public class RequiredNest1
    {
        [Required, AllowNesting]
        public Transform trans1;
        public RequiredNest2 nest2;
    }

    [Serializable]
    public class RequiredNest2
    {
        [Required("trans2 is invalid custom message - hohoho"), AllowNesting]
        public Transform trans2;
    }
}
