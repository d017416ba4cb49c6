/*
 * Three linked ScriptableObject types: expandable reference lists chain the root to A and A to B,
 * and B holds an integer min-max slider ranging from 0 to 10.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NaughtyAttributes.Test
{
    public class _NaughtyScriptableObject : ScriptableObject
    {
        [Expandable]
        public List<_TestScriptableObjectA> listA;
    }

    public class _TestScriptableObjectA : ScriptableObject
    {
        [Expandable]
        public List<_TestScriptableObjectB> listB;
    }

    public class _TestScriptableObjectB : ScriptableObject
    {
        [MinMaxSlider(0, 10)]
        public Vector2Int slider;
    }
}
