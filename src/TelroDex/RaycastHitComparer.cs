/*
 * A single shared instance sorts hits by ascending distance. Hits at equal distance have no set
 * order under an unstable sort such as Array.Sort.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Orders raycast hits nearest first.
    /// </summary>
    public class RaycastHitComparer : IComparer<RaycastHit>
    {
        public static readonly RaycastHitComparer instance = new RaycastHitComparer();

        public int Compare(RaycastHit x, RaycastHit y)
        {
            return x.distance.CompareTo(y.distance);
        }
    }
}
