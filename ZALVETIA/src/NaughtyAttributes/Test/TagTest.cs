/*
 * Inspector fixture with tag-picker strings on a component and in a nested class, plus a button
 * that logs the component's selected tag.
 */
using System;
using UnityEngine;

namespace NaughtyAttributes.Test
{
    public class TagTest : MonoBehaviour
    {
        [Tag]
        public string tag0;
        public TagNest1 nest1;

        [Button]
        private void LogTag0()
        {
            Debug.Log(tag0);
        }
    }

    [Serializable]
    public class TagNest1
    {
        [Tag]
        public string tag1;
        public TagNest2 nest2;
    }
}
