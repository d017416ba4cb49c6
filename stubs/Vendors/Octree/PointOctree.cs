// Stand-in for the Octree library (namespace Octree): a point octree that stores objects
// at points and returns those within a distance of a point. Only the members the project calls.
using System;
using System.Collections.Generic;

namespace Octree
{
    public class PointOctree<T>
    {
        const int MaxObjectsPerNode = 8;

        readonly float _minNodeSize;
        Node _root;

        /// <summary>
        /// The tree starts as one cube of initialWorldSize around initialWorldPos and grows when a
        /// point outside is added; nodes are not split below minNodeSize.
        /// </summary>
        public PointOctree(float initialWorldSize, Point initialWorldPos, float minNodeSize)
        {
            _minNodeSize = minNodeSize;
            // The library lowers minNodeSize to initialWorldSize when it is larger; this keeps
            // minNodeSize and widens the root to it, with a 0.001 floor so the root never has size
            // zero.
            _root = new Node(initialWorldPos, Math.Max(initialWorldSize, Math.Max(minNodeSize, 1e-3f)), this);
        }

        public void Add(T obj, Point pos)
        {
            // The library gives up on an Add after a bounded number of grows; this loop grows
            // until the point fits.
            while (!_root.Encloses(pos)) {
                Grow(pos);
            }
            _root.Add(obj, pos);
        }

        /// <summary>
        /// Every object whose point lies within maxDistance of pos.
        /// </summary>
        public T[] GetNearby(Point pos, float maxDistance)
        {
            var result = new List<T>();
            _root.GetNearby(pos, maxDistance, result);
            return result.ToArray();
        }

        /// <summary>
        /// Doubles the root cube towards the given point and re-inserts what it held.
        /// </summary>
        void Grow(Point towards)
        {
            float half = _root.size / 2f;
            var c = _root.center;
            var center = new Point(
                c.X + (towards.X >= c.X ? half : -half),
                c.Y + (towards.Y >= c.Y ? half : -half),
                c.Z + (towards.Z >= c.Z ? half : -half));
            var items = new List<(T obj, Point pos)>();
            _root.Collect(items);
            // The library keeps the old root as a child of the new one; re-inserting every item
            // instead stores the same points and gives the same GetNearby results.
            _root = new Node(center, _root.size * 2f, this);
            foreach (var item in items) {
                _root.Add(item.obj, item.pos);
            }
        }

        class Node
        {
            public readonly Point center;
            public readonly float size;
            readonly PointOctree<T> _tree;
            readonly List<(T obj, Point pos)> _items = new List<(T obj, Point pos)>();
            Node[] _children;

            public Node(Point center, float size, PointOctree<T> tree)
            {
                this.center = center;
                this.size = size;
                _tree = tree;
            }

            public bool Encloses(Point p)
            {
                float half = size / 2f;
                return Math.Abs(p.X - center.X) <= half && Math.Abs(p.Y - center.Y) <= half && Math.Abs(p.Z - center.Z) <= half;
            }

            public void Add(T obj, Point pos)
            {
                if (_children != null) {
                    _children[ChildIndex(pos)].Add(obj, pos);
                    return;
                }
                _items.Add((obj, pos));
                if (_items.Count > MaxObjectsPerNode && size / 2f >= _tree._minNodeSize) {
                    Split();
                }
            }

            void Split()
            {
                float quarter = size / 4f;
                _children = new Node[8];
                for (int i = 0; i < 8; i++) {
                    var childCenter = new Point(
                        center.X + ((i & 1) != 0 ? quarter : -quarter),
                        center.Y + ((i & 2) != 0 ? quarter : -quarter),
                        center.Z + ((i & 4) != 0 ? quarter : -quarter));
                    _children[i] = new Node(childCenter, size / 2f, _tree);
                }
                foreach (var item in _items) {
                    _children[ChildIndex(item.pos)].Add(item.obj, item.pos);
                }
                _items.Clear();
            }

            int ChildIndex(Point p) => (p.X >= center.X ? 1 : 0) | (p.Y >= center.Y ? 2 : 0) | (p.Z >= center.Z ? 4 : 0);

            public void GetNearby(Point p, float maxDistance, List<T> result)
            {
                // Skip the node when the sphere around p misses its cube.
                float half = size / 2f;
                float dx = Math.Max(Math.Abs(p.X - center.X) - half, 0f);
                float dy = Math.Max(Math.Abs(p.Y - center.Y) - half, 0f);
                float dz = Math.Max(Math.Abs(p.Z - center.Z) - half, 0f);
                float maxSqr = maxDistance * maxDistance;
                if (dx * dx + dy * dy + dz * dz > maxSqr) {
                    return;
                }
                foreach (var item in _items) {
                    float ix = item.pos.X - p.X, iy = item.pos.Y - p.Y, iz = item.pos.Z - p.Z;
                    if (ix * ix + iy * iy + iz * iz <= maxSqr) {
                        result.Add(item.obj);
                    }
                }
                if (_children != null) {
                    foreach (var child in _children) {
                        child.GetNearby(p, maxDistance, result);
                    }
                }
            }

            public void Collect(List<(T obj, Point pos)> items)
            {
                items.AddRange(_items);
                if (_children != null) {
                    foreach (var child in _children) {
                        child.Collect(items);
                    }
                }
            }
        }
    }
}
