/*
 * Destroys a list of components in an order where no component is removed while another component
 * in the set still requires it. It builds one dependency node per distinct component type in a
 * shared dictionary: joint types are linked to Rigidbody first, then every remaining type is
 * linked to the types named by its RequireComponent attributes. The loop then repeatedly destroys
 * the components of every node nobody depends on and unlinks those nodes. It returns true when all
 * nodes are gone, or false as soon as every remaining node is still required by another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.Essentials.ComponentDestroyer
{
    public static class ComponentDestroyer
    {
        /// <summary>
        /// Components are matched to nodes by exact runtime type, and destroyed entries are removed
        /// from the caller's list, so on false the list holds only what was left. Example:
        /// [HingeJoint, Rigidbody] destroys the joint in the first pass and the Rigidbody in a
        /// later pass, once its node's HasDependents turns false.
        /// </summary>
        public static bool Destroy(List<Component> componentsToDestroy)
        {
            var nodes = new Dictionary<Type, ComponentNode>();

            // Duplicates are dropped so each type gets a single node, however many components of
            // that type are in the list.
            var remainingTypesToCreateNodesFrom = 
                componentsToDestroy
                    .Select(c => c.GetType())
                    .Distinct()
                    .ToList();

            // Joints must run first so the Rigidbody node already exists, and already carries the
            // joint as a dependent, when PrepareNodes reaches Rigidbody and adds its own
            // RequireComponent links.
            PrepareJointAndRigidbodyNodes(remainingTypesToCreateNodesFrom, nodes);
            PrepareNodes(remainingTypesToCreateNodesFrom, nodes);

            while (nodes.Count > 0)
            {
                // is this node required by another node?
                if (nodes.Values.All(n => n.HasDependents))
                {
                    // No node can be destroyed, for example when two types require each other, so
                    // the loop could never finish; components destroyed in earlier passes stay
                    // destroyed.
                    return false;
                }

                // Each pass removes at least one node, because the check above found one without
                // dependents, so the while loop always ends.
                DestroyComponentsThatHaveNoDependentComponents(componentsToDestroy, nodes);
            }

            return true;
        }

        private static void DestroyComponentsThatHaveNoDependentComponents(
            List<Component> componentsToRemove, 
            Dictionary<Type, ComponentNode> nodes)
        {
            // first copying is necessary because
            // we are modifying a Dictionary while looping it
            var nodesWithNoDependents = 
                nodes.Values
                    .Where(n => !n.HasDependents)
                    .ToList();

            // The nodes picked for this pass were chosen before any unlinking, so a node freed
            // during this pass is only handled in the next one.
            foreach (var node in nodesWithNoDependents)
            {
                // iterate backwards because we remove them along the way
                for (int i = componentsToRemove.Count - 1; i >= 0; i--)
                {
                    var toDestroy = componentsToRemove[i];
                    if (toDestroy.GetType() == node.type)
                    {
                        // DestroyImmediate removes the component at once, so it is already gone
                        // when its required components are destroyed in a later pass.
                        UnityEngine.Object.DestroyImmediate(toDestroy);
                        componentsToRemove.RemoveAt(i);
                    }
                }

                // update dependencies
                foreach (var dependency in node.dependencies)
                {
                    // Unlinking lets the nodes this one required come up as free in the next pass.
                    dependency.dependents.Remove(node);
                }

                // cleanup node
                nodes.Remove(node.type);
            }
        }

        private static void PrepareJointAndRigidbodyNodes(
            List<Type> remainingTypesToCreateNodesFrom, 
            Dictionary<Type, ComponentNode> nodes)
        {
            // Iterate from top to bottom component because we are removing elements along the way
            for (int i = remainingTypesToCreateNodesFrom.Count - 1; i >= 0 ; i--)
            {
                var t = remainingTypesToCreateNodesFrom[i];
                // IsAssignableFrom accepts Joint and every type derived from it.
                if(typeof(Joint).IsAssignableFrom(t))
                {
                    var jointNode = new ComponentNode(t);
                    // A Rigidbody node is made even when no Rigidbody is in the list; it matches
                    // no component and is simply removed once the joints are gone.
                    var rigidbodyNode = GetOrCreateNode(typeof(Rigidbody), nodes);
                    jointNode.dependencies.Add(rigidbodyNode);
                    rigidbodyNode.dependents.Add(jointNode);
                    nodes[t] = jointNode;
                    remainingTypesToCreateNodesFrom.RemoveAt(i);
                }
            }
        }

        private static void PrepareNodes(
            List<Type> remainingTypesToCreateNodesFrom, 
            Dictionary<Type, ComponentNode> nodes)
        {
            foreach (var t in remainingTypesToCreateNodesFrom)
            {
                // A type may already have a node as another type's dependency; in that case the
                // node is reused and its own RequireComponent links are added to it.
                if (!nodes.ContainsKey(t) || nodes[t].dependencies.Count == 0)
                {
                    var node = GetOrCreateNode(t, nodes);
                    var requiredComponents = 
                        t.GetCustomAttributes(typeof(RequireComponent), true)
                        .OfType<RequireComponent>()
                        .SelectMany(r => GetRequiredComponents(r))
                        .Distinct();

                    foreach(var requiredType in requiredComponents)
                    {
                        var dependency = GetOrCreateNode(requiredType, nodes);
                        node.dependencies.Add(dependency);
                        dependency.dependents.Add(node);
                    }

                    nodes[t] = node;
                }
            }
        }

        /// <summary>
        /// Returning the existing node keeps one shared node per type, so links from different
        /// types meet on the same object.
        /// </summary>
        private static ComponentNode GetOrCreateNode(Type type, Dictionary<Type, ComponentNode> nodes)
        {
            ComponentNode node;
            if (!nodes.TryGetValue(type, out node))
            {
                node = new ComponentNode(type);
                nodes[type] = node;
            }

            return node;
        }

        /// <summary>
        /// RequireComponent has up to three type slots; empty slots are skipped, so an attribute
        /// naming one type yields one entry.
        /// </summary>
        private static IEnumerable<Type> GetRequiredComponents(RequireComponent requireComponent)
        {
            if (requireComponent.m_Type0 != null)
            {
                yield return requireComponent.m_Type0;
            }

            if (requireComponent.m_Type1 != null)
            {
                yield return requireComponent.m_Type1;
            }

            if (requireComponent.m_Type2 != null)
            {
                yield return requireComponent.m_Type2;
            }
        }
    }
}
