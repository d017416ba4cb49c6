// Stand-in for UnityEngine.PropertyName, UnityEngine.ExposedReference<T> and
// UnityEngine.IExposedPropertyTable: a name kept as its hash, and a reference to a scene object that an
// asset resolves by that name through a table (a PlayableDirector).
using System;

namespace UnityEngine
{
    public struct PropertyName : IEquatable<PropertyName>
    {
        internal int id;

        /// <summary>Null or "" gives the empty name (id 0), as default(PropertyName) is.</summary>
        public PropertyName(string name)
        {
            int hash = 0;
            if (!string.IsNullOrEmpty(name))
            {
                unchecked
                {
                    hash = (int)2166136261;
                    foreach (char c in name)
                        hash = (hash ^ c) * 16777619;
                }
                if (hash == 0)
                    hash = 1;
            }
            id = hash;
        }

        public static bool IsNullOrEmpty(PropertyName prop) => prop.id == 0;

        public static implicit operator PropertyName(string name) => new PropertyName(name);

        public static bool operator ==(PropertyName lhs, PropertyName rhs) => lhs.id == rhs.id;
        public static bool operator !=(PropertyName lhs, PropertyName rhs) => lhs.id != rhs.id;

        public bool Equals(PropertyName other) => id == other.id;
        public override bool Equals(object other) => other is PropertyName name && Equals(name);
        public override int GetHashCode() => id;
        public override string ToString() => "Unknown:" + id;
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        [SerializeField] public PropertyName exposedName;
        [SerializeField] public Object defaultValue;
    }
}
