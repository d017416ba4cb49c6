/*
 * Compares two values of any type T, choosing a typed comparison once per value type. Reference
 * types go straight to object.Equals. For a value type the first call picks a method by
 * reflection, wraps it in a Compare<T> delegate and caches it under the type, and later calls
 * reuse that delegate. The choice runs from the typed overloads declared here, through a hash
 * check for small enums, to a static Equals or == operator on the type, ending in a
 * hash-then-Equals fallback. Nullable types are resolved through their underlying type, with two
 * nulls counting as equal.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALVETIA.Essentials
{
    public static class GenericEqualityComparer
    {
        /// <summary>
        /// Every delegate stored under a type key is a Compare&lt;T&gt; for that same T, which
        /// keeps the cast on a cache hit valid.
        /// </summary>
        private delegate bool Compare<T>(T a, T b);

        /// <summary>
        /// Shared cache; each access is under a lock on the dictionary, but the reflection is not,
        /// so two threads missing together may both build a delegate and the later write replaces
        /// the earlier one.
        /// </summary>
        private static readonly Dictionary<Type, Delegate> comparers = new Dictionary<Type, Delegate>();

        public static bool Equals<T>(T a, T b)
        {
            Type type = typeof(T);

            // Reference types are compared with object.Equals.
            if (!type.IsValueType)
                return object.Equals(a, b);

            Delegate del;
            bool found;
            lock (comparers) { found = comparers.TryGetValue(type, out del); }
            if(found)
            {
                return ((Compare<T>)del)(a, b);
            }

            Type nullableType = Nullable.GetUnderlyingType(type);
            if (nullableType != null)
            {
                // Primitive underlying types bind the nullable overload declared below; T = int?
                // finds Equals(int?, int?), which uses the lifted == and treats two nulls as
                // equal.
                if (nullableType.IsPrimitive)
                {
                    MethodInfo method = typeof(GenericEqualityComparer).GetMethod("Equals", BindingFlags.Static | BindingFlags.Public, null, new Type[] { type, type }, null);
                    // Thrown for a primitive with no overload here, such as IntPtr.
                    if(method == null) { throw new NotImplementedException("Equals for nullable Primitive not implemented. DO IT NOW!"); }
                    Compare<T> compare = (Compare<T>)Delegate.CreateDelegate(typeof(Compare<T>), method);
                    lock (comparers) comparers[type] = compare;
                    return compare(a, b);
                }
                else if (nullableType.IsEnum)
                {
                    // Enums of at most 4 bytes compare by hash code after the null checks; larger
                    // ones take the hash-then-Equals path.
                    if (System.Runtime.InteropServices.Marshal.SizeOf(Enum.GetUnderlyingType(nullableType)) <= 4)
                    {
                        lock (comparers) comparers[type] = new Compare<T>(GenericEqualityComparer.NullableEnumEquals<T>);
                        return NullableEnumEquals<T>(a, b);
                    }
                    else
                    {
                        lock (comparers) comparers[type] = new Compare<T>(GenericEqualityComparer.NullableValueTypeEquals<T>);
                        return NullableValueTypeEquals<T>(a, b);
                    }
                }
                else
                {
                    // Looks for a public static Equals on the underlying struct that takes two
                    // nullable values and returns bool, so it fits the delegate type.
                    MethodInfo methodInfo = nullableType.GetMethod("Equals", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, new Type[] { type, type }, null);
                    if (methodInfo != null && methodInfo.ReturnType == typeof(bool))
                    {
                        Compare<T> compare = (Compare<T>)Delegate.CreateDelegate(typeof(Compare<T>), methodInfo);
                        lock (comparers) comparers[type] = compare;
                        return compare(a, b);
                    }
                    else
                    {
                        // No such method, so null checks, a hash comparison and Equals are used
                        // instead.
                        lock (comparers) comparers[type] = new Compare<T>(GenericEqualityComparer.NullableValueTypeEquals<T>);
                        return NullableValueTypeEquals<T>(a, b);
                    }
                }
            }
            else if(type.IsPrimitive)
            {
                // For T = int this finds Equals(int, int) below; the first call Equals<int>(3, 3)
                // caches that delegate and returns true, and later calls skip reflection.
                MethodInfo method = typeof(GenericEqualityComparer).GetMethod("Equals", BindingFlags.Static | BindingFlags.Public, null, new Type[] { type, type }, null);
                if (method == null) { throw new NotImplementedException("Equals for Primitive not implemented. DO IT NOW!"); }
                Compare<T> compare = (Compare<T>)Delegate.CreateDelegate(typeof(Compare<T>), method);
                lock (comparers) comparers[type] = compare;
                return compare(a, b);
            }
            else if (type.IsEnum)
            {
                // An equal hash code is taken here as equal value; two values of an int-backed
                // enum compare by their hash codes alone.
                if(System.Runtime.InteropServices.Marshal.SizeOf(Enum.GetUnderlyingType(type)) <= 4)
                {
                    lock (comparers) comparers[type] = new Compare<T>(GenericEqualityComparer.EnumEquals<T>);
                    return EnumEquals<T>(a,b);
                }
                else
                {
                    lock (comparers) comparers[type] = new Compare<T>(GenericEqualityComparer.ValueTypeEquals<T>);
                    return ValueTypeEquals<T>(a, b);
                }
            }
            else
            {
                // First choice for other structs: a public static bool Equals(T, T) on the type
                // itself.
                MethodInfo methodInfo = type.GetMethod("Equals", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, new Type[] { type, type }, null);
                if (methodInfo != null && methodInfo.ReturnType == typeof(bool))
                {
                    Compare<T> compare = (Compare<T>) Delegate.CreateDelegate(typeof(Compare<T>), methodInfo);
                    lock (comparers) comparers[type] = compare;
                    return compare(a, b);
                }

                // Next choice: the type's == operator, found under its compiled name op_Equality.
                methodInfo = type.GetMethod("op_Equality", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, new Type[] { type, type }, null);
                if (methodInfo != null && methodInfo.ReturnType == typeof(bool))
                {
                    Compare<T> compare = (Compare<T>)Delegate.CreateDelegate(typeof(Compare<T>), methodInfo);
                    lock (comparers) comparers[type] = compare;
                    return compare(a, b);
                }

                // Used when the type has neither method.
                lock (comparers) comparers[type] = new Compare<T>(GenericEqualityComparer.ValueTypeEquals<T>);
                return ValueTypeEquals<T>(a, b);
            }
        }

        /// <summary>
        /// The hash check is a quick reject; values with equal hashes still go through Equals, so a
        /// hash collision does not make unequal values compare equal.
        /// </summary>
        private static bool ValueTypeEquals<T>(T a, T b)
        {
            if (a.GetHashCode() != b.GetHashCode()) return false;
            return a.Equals(b);
        }

        private static bool NullableValueTypeEquals<T>(T a, T b)
        {
            // For a Nullable type, comparing with null tests HasValue; two empty values are equal,
            // and an empty value is unequal to any value.
            if (a == null) return b == null;
            if (b == null) return false;

            if (a.GetHashCode() != b.GetHashCode()) return false;
            return a.Equals(b);
        }

        /// <summary>
        /// Relies on equal hash codes alone and is used only for enums whose underlying type is at
        /// most 4 bytes.
        /// </summary>
        private static bool EnumEquals<T>(T a, T b)
        {
            return a.GetHashCode() == b.GetHashCode();
        }

        private static bool NullableEnumEquals<T>(T a, T b)
        {
            if (a == null) return b == null;
            if (b == null) return false;

            return a.GetHashCode() == b.GetHashCode();
        }

        /// <summary>
        /// Typed overloads that the reflection above binds to; each compares with ==, so for float
        /// and double NaN is unequal to itself, and the nullable forms treat two nulls as equal and
        /// a null as unequal to any value.
        /// </summary>
        public static bool Equals(bool a, bool b)
        {
            return a == b;
        }

        public static bool Equals(bool? a, bool? b)
        {
            return a == b;
        }

        public static bool Equals(byte a, byte b)
        {
            return a == b;
        }

        public static bool Equals(byte? a, byte? b)
        {
            return a == b;
        }

        public static bool Equals(sbyte a, sbyte b)
        {
            return a == b;
        }

        public static bool Equals(sbyte? a, sbyte? b)
        {
            return a == b;
        }

        public static bool Equals(char a, char b)
        {
            return a == b;
        }

        public static bool Equals(char? a, char? b)
        {
            return a == b;
        }

        public static bool Equals(short a, short b)
        {
            return a == b;
        }

        public static bool Equals(short? a, short? b)
        {
            return a == b;
        }

        public static bool Equals(ushort a, ushort b)
        {
            return a == b;
        }

        public static bool Equals(ushort? a, ushort? b)
        {
            return a == b;
        }

        public static bool Equals(int a, int b)
        {
            return a == b;
        }

        public static bool Equals(int? a, int? b)
        {
            return a == b;
        }

        public static bool Equals(uint a, uint b)
        {
            return a == b;
        }

        public static bool Equals(uint? a, uint? b)
        {
            return a == b;
        }

        public static bool Equals(long a, long b)
        {
            return a == b;
        }

        public static bool Equals(long? a, long? b)
        {
            return a == b;
        }

        public static bool Equals(ulong a, ulong b)
        {
            return a == b;
        }

        public static bool Equals(ulong? a, ulong? b)
        {
            return a == b;
        }

        public static bool Equals(float a, float b)
        {
            return a == b;
        }

        public static bool Equals(float? a, float? b)
        {
            return a == b;
        }

        public static bool Equals(double a, double b)
        {
            return a == b;
        }

        public static bool Equals(double? a, double? b)
        {
            return a == b;
        }

        public static bool Equals(decimal a, decimal b)
        {
            return a == b;
        }

        public static bool Equals(decimal? a, decimal? b)
        {
            return a == b;
        }
    }
}
