using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALVETIA.Essentials
{
    public static partial class ReflectionExtensions
    {
        private const BindingFlags InstanceDeclared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Instance methods at any access level that carry TAttribute, on the type and its base
        /// types; inherited is true for those declared in a base type. An overridden method is
        /// listed once, as its most derived override.
        /// </summary>
        public static IEnumerable<(MethodInfo method, bool inherited)> GetMethodsWithAttribute<TAttribute>(this Type type, bool inheritAttribute) where TAttribute : Attribute
        {
            var overridden = new HashSet<MethodInfo>();
            for (var current = type; current != null; current = current.BaseType)
            {
                foreach (var method in current.GetMethods(InstanceDeclared))
                {
                    if (!overridden.Add(method.GetBaseDefinition()) || !method.IsDefined(typeof(TAttribute), inheritAttribute))
                    {
                        continue;
                    }
                    yield return (method, current != type);
                }
            }
        }

        /// <summary>
        /// Instance fields at any access level that carry TAttribute, on the type and its base
        /// types; inherited is true for those declared in a base type.
        /// </summary>
        public static IEnumerable<(FieldInfo field, bool inherited)> GetFieldsWithAttribute<TAttribute>(this Type type, bool inheritAttribute) where TAttribute : Attribute
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                foreach (var field in current.GetFields(InstanceDeclared))
                {
                    if (field.IsDefined(typeof(TAttribute), inheritAttribute))
                    {
                        yield return (field, current != type);
                    }
                }
            }
        }

        /// <summary>
        /// Instance properties at any access level that carry TAttribute, on the type and its base
        /// types; inherited is true for those declared in a base type.
        /// </summary>
        public static IEnumerable<(PropertyInfo property, bool inherited)> GetPropertiesWithAttribute<TAttribute>(this Type type, bool inheritAttribute) where TAttribute : Attribute
        {
            var seen = new HashSet<string>();
            for (var current = type; current != null; current = current.BaseType)
            {
                foreach (var property in current.GetProperties(InstanceDeclared))
                {
                    if (!seen.Add(property.Name) || !property.IsDefined(typeof(TAttribute), inheritAttribute))
                    {
                        continue;
                    }
                    yield return (property, current != type);
                }
            }
        }
    }
}
