/*
 * Orders dependency items by priority, then hierarchy depth, then dependency depth; an ascending
 * sort puts smaller values first.
 */
using System;

namespace ZALVETIA.Essentials.Dependency
{
    public struct DependencyItem : IComparable<DependencyItem>
    {
        public int Priority;
        public int HierarchyDepth;
        public int DependencyDepth;

        public DependencyAction action;

        public int CompareTo(DependencyItem other)
        {
            // The difference carries the order: priorities 2 and 5 give -3, so this item sorts
            // first.
            int cmp = Priority - other.Priority;
            if (cmp != 0) return cmp;

            cmp = HierarchyDepth - other.HierarchyDepth;
            if (cmp != 0) return cmp;

            cmp = DependencyDepth - other.DependencyDepth;
            if (cmp != 0) return cmp;

            return 0;
        }
    }
}
