/*
 * Enumerates a single graph node: the first MoveNext yields the node, and every later call returns
 * false. A null node yields nothing. GetEnumerator returns a copy of the struct, so a node wrapper
 * can go straight into foreach.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex.BrickConnections
{
    public struct NodeEnumerator<T> : IEnumerator<BrickGraphNode<T>> where T : Brick_Base
    {
        private readonly BrickGraphNode<T> node;

        public BrickGraphNode<T> Current => current;
        private BrickGraphNode<T> current;

        object IEnumerator.Current => Current;

        public NodeEnumerator(BrickGraphNode<T> node)
        {
            this.node = node;
            current = null;
            Reset();
        }

        public NodeEnumerator<T> GetEnumerator()
        {
            return this;
        }

        public bool MoveNext()
        {
            if (node == null) return false;

            // On the second call current already equals node, so the enumeration ends here.
            if (current == node) return false;

            current = node;

            return true;
        }

        public void Reset()
        {
            current = null;
        }

        void System.IDisposable.Dispose()
        {
        }
    }
}
