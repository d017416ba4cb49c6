using System;
using System.Reflection;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Finds a member by name at any access level, static or instance, declared on the type or, with
    /// includeBaseTypes, on its nearest base type that has it. The member is null when none is found.
    /// </summary>
    public static partial class ReflectionExtensions
    {
        private const BindingFlags AllDeclared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        public static (FieldInfo field, Type declaringType) GetField(this Type type, string name, bool includeBaseTypes)
        {
            var member = Find(type, name, includeBaseTypes, (t, n) => t.GetField(n, AllDeclared));
            return (member, member?.DeclaringType);
        }

        public static (MethodInfo method, Type declaringType) GetMethod(this Type type, string name, bool includeBaseTypes)
        {
            var member = Find(type, name, includeBaseTypes, (t, n) => t.GetMethod(n, AllDeclared));
            return (member, member?.DeclaringType);
        }

        public static (PropertyInfo property, Type declaringType) GetProperty(this Type type, string name, bool includeBaseTypes)
        {
            var member = Find(type, name, includeBaseTypes, (t, n) => t.GetProperty(n, AllDeclared));
            return (member, member?.DeclaringType);
        }

        private static T Find<T>(Type type, string name, bool includeBaseTypes, Func<Type, string, T> find) where T : MemberInfo
        {
            for (var current = type; current != null; current = includeBaseTypes ? current.BaseType : null)
            {
                var member = find(current, name);
                if (member != null)
                {
                    return member;
                }
            }
            return null;
        }
    }
}
