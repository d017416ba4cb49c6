/*
 * Copies or compares two objects member by member through reflection, using the static type
 * argument T rather than the runtime type, so members that exist only on a subclass are ignored.
 * Fields are visited on every call, and properties only when includeProperties is set. Both use
 * the same binding flags, which default to public instance members.
 */
using System.Reflection;

namespace ZALVETIA.Essentials
{
  public static class ClassHelper
  {
    public static void CopyAll<T>(T source, T target, bool includeProperties = false, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance) where T : class
    {
      System.Type type = typeof(T);
      if (includeProperties)
      {
        foreach (PropertyInfo pi in type.GetProperties(bindingFlags))
        {
          // Properties without a setter are skipped, so computed or read-only values are not
          // copied.
          if (pi.CanWrite)
          {
            pi.SetValue(target, pi.GetValue(source, null), null);
          }
        }
      }
      foreach (FieldInfo fi in type.GetFields(bindingFlags))
      {
        fi.SetValue(target, fi.GetValue(source));
      }
    }

    public static bool CompareAll<T>(T self, T to, bool includeProperties = false, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance) where T : class
    {
      if (self == null || to == null)
      {
        // With a null argument the result is true only when both arguments are null.
        return self == to;
      }

      System.Type type = typeof(T);
      if (includeProperties)
      {
        foreach (PropertyInfo pi in type.GetProperties(bindingFlags))
        {
          object selfValue = pi.GetValue(self, null);
          object toValue = pi.GetValue(to, null);

          // The reference check comes first, so two nulls or the same instance count as equal.
          // Otherwise Equals decides, so two separately boxed 5s are different references but
          // still match.
          if (selfValue != toValue && (selfValue == null || !selfValue.Equals(toValue)))
          {
            return false;
          }
        }
      }
      foreach (FieldInfo fi in type.GetFields(bindingFlags))
      {
        object selfValue = fi.GetValue(self);
        object toValue = fi.GetValue(to);

        if (selfValue != toValue && (selfValue == null || !selfValue.Equals(toValue)))
        {
          return false;
        }
      }

      return true;
    }
  }
}
