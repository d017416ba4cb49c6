/*
 * Models a component type as a node in a dependency graph, linked both ways through two sets that
 * start empty.
 */
using System.Collections.Generic;
using System;

namespace ZALVETIA.Essentials.ComponentDestroyer
{
    public class ComponentNode
    {
        public readonly Type type;
        /// <summary>
        /// Nodes use reference equality, so adding the same node twice keeps one entry.
        /// </summary>
        public HashSet<ComponentNode> dependencies = new HashSet<ComponentNode>();
        public HashSet<ComponentNode> dependents = new HashSet<ComponentNode>();
        public bool HasDependencies => dependencies.Count > 0;
        public bool HasDependents => dependents.Count > 0;

        public ComponentNode(Type type)
        {
            this.type = type;
        }
    }
}
