// Stands in for Unity's constraint components in UnityEngine.Animations: IConstraint, ParentConstraint,
// RotationConstraint and ConstraintSource. They hold their sources and settings; the transform is not
// driven.
using System;
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    [Serializable]
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public interface IConstraint
    {
        float weight { get; set; }
        bool constraintActive { get; set; }
        bool locked { get; set; }
        int sourceCount { get; }
        int AddSource(ConstraintSource source);
        void RemoveSource(int index);
        ConstraintSource GetSource(int index);
        void SetSource(int index, ConstraintSource source);
    }

    /// <summary>
    /// Sources and settings are only stored; the owner's transform is never moved, whereas Unity's
    /// constraints drive it each frame while constraintActive is set.
    /// </summary>
    public abstract class ConstraintBase : Behaviour, IConstraint
    {
        private readonly List<ConstraintSource> _sources = new List<ConstraintSource>();

        public float weight { get; set; } = 1f;
        public bool constraintActive { get; set; }
        public bool locked { get; set; }
        public int sourceCount => _sources.Count;

        public int AddSource(ConstraintSource source)
        {
            _sources.Add(source);
            return _sources.Count - 1;
        }

        public void RemoveSource(int index)
        {
            CheckIndex(index);
            _sources.RemoveAt(index);
        }

        public ConstraintSource GetSource(int index)
        {
            CheckIndex(index);
            return _sources[index];
        }

        public void SetSource(int index, ConstraintSource source)
        {
            CheckIndex(index);
            _sources[index] = source;
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= _sources.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "Constraint source index out of range.");
            }
        }
    }

    public sealed class ParentConstraint : ConstraintBase
    {
        public Vector3 rotationAtRest { get; set; }
    }

    public sealed class RotationConstraint : ConstraintBase
    {
        public Vector3 rotationAtRest { get; set; }
        public Vector3 rotationOffset { get; set; }
    }
}
