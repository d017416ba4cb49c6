/*
 * Wraps an extension name as a value: equality, hashing and ToString all derive from Name(), so
 * instances with the same name are interchangeable as keys.
 */
using System;
using System.Collections.Generic;

namespace TordeRel.Paths
{
    public class FileExtension : IEquatable<FileExtension>
    {
        private readonly string name;

        public FileExtension(string name)
        {
            this.name = name;
        }

        public string Name()
        {
            return name;
        }

        public bool Equals(FileExtension other)
        {
            // Default string comparison is ordinal, so "TXT" and "txt" differ.
            return !ReferenceEquals(other, null) && EqualityComparer<string>.Default.Equals(Name(), other.Name());
        }

        public override bool Equals(object obj)
        {
            var other = obj as FileExtension;
            // Other types cast to null and compare unequal; otherwise this routes to the typed
            // Equals.
            return !ReferenceEquals(other, null) && EqualityComparer<FileExtension>.Default.Equals(this, other);
        }

        public override int GetHashCode()
        {
            return Name().GetHashCode();
        }

        public static bool operator ==(FileExtension a, FileExtension b)
        {
            // A null left operand can't call Equals; two nulls are equal.
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        public static bool operator !=(FileExtension a, FileExtension b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return Name();
        }
    }
}
