/*
 * Extension helpers for building log and debug text. They cover quoting, newline-terminated lists,
 * slash-separated hierarchy paths of Unity objects, ordinal prefix and suffix tests, separator
 * joins and unescaping of backslash sequences. InString picks one of these formats from the
 * runtime type of its argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static class StringHelper
    {
        public static string Quoted(this string s)
        {
            // A null string concatenates as empty, giving a pair of quotes with nothing between.
            return "\"" + s + "\"";
        }

        public static string Quoted(this object o)
        {
            // A null o throws here, since ToString is called on it.
            return o.ToString().Quoted();
        }
        public static string List(this IEnumerable<string> strings)
        {
            // Every item is followed by a newline, the last one included: {"a","b"} gives
            // "a\nb\n", and empty input gives "".
            return strings.Aggregate("", (aggregate, s) => aggregate += s + "\n");
        }

        public static string QuotedList(this IEnumerable<string> strings)
        {
            return strings.Aggregate("", (aggregate, s) => aggregate += s.Quoted() + "\n");
        }

        public static string Path(this Component cmp)
        {
            // The type name follows a dot, e.g. "Root/Child.Rigidbody".
            return cmp.transform.Path() + "." + cmp.GetType().Name;
        }

        public static string Path(this GameObject go)
        {
            return go.transform.Path();
        }

        public static string Path(this Transform transform)
        {
            // Walks up to the root, prepending each parent name: C under B under A gives "A/B/C".
            string path = transform.name;
            while (transform.parent != null)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }

        public static string InString(this object o)
        {
            // Null or IsNull() Unity objects come first; a string is not an IEnumerable<string>,
            // so it falls through to the quoted form.
            if (o == null || o is UnityEngine.Object && (o as UnityEngine.Object).IsNull())
            {
                return "NULL";
            }
            if (o is IEnumerable<string>)
            {
                return (o as IEnumerable<string>).QuotedList();
            }
            if (o is Component)
            {
                return (o as Component).Path();
            }
            if (o is GameObject)
            {
                return (o as GameObject).transform.Path();
            }
            return o.Quoted();
        }

        public static bool StartsWithFast(this string str, string prefix)
        {
            if (prefix.Length > str.Length) return false;  // no special care for special unicode-characters.

            // Ordinal char-by-char compare; an empty prefix returns true.
            for (var i = 0; i < prefix.Length; i++)
                if (str[i] != prefix[i]) return false;

            return true;
        }

        public static bool EndsWithFast(this string str, string postfix)
        {
            if (postfix.Length > str.Length) return false;
            // Compares from both ends: for "hello" and "lo", a=4 and b=1, then 'o'='o' and
            // 'l'='l', so true.
            var a = str.Length - 1;
            var b = postfix.Length - 1;
            for (var i = 0; i < postfix.Length; i++)
                if (str[a - i] != postfix[b - i]) return false;
            return true;
        }

        public static string Stringify<T>(this IEnumerable<T> source, string seperator = " ")
        {
            return source.Stringify(seperator, (a, b) => a.Append(b));
        }

        public static string Stringify<T>(this IEnumerable<T> source, string seperator, Action<StringBuilder,T> aggregate)
        {
            return new StringBuilder().Append(source, seperator, aggregate).ToString();
        }

        public static StringBuilder Append<T>(this StringBuilder builder, IEnumerable<T> source, string seperator, Action<StringBuilder, T> aggregate)
        {
            // The separator goes only between elements: 1,2,3 with ", " gives "1, 2, 3"; an empty
            // source appends nothing.
            bool first = true;
            foreach(T element in source)
            {
                if (!first)
                {
                    builder.Append(seperator);
                }
                first = false;
                aggregate(builder, element);
            }
            return builder;
        }

        /// <summary>
        /// Maps the character after a backslash to its replacement; any other pair is left as
        /// written.
        /// </summary>
        private static readonly Dictionary<char, char> _escapeLookUp = new Dictionary<char, char>()
        {
            { '\\', '\\' },
            { 'n', '\n' },
            { 't', '\t' },
            { '"', '"' }
        };

        public static string Unescape(this string str)
        {
            if (str == null) return null;
            int lastIndex = 0;
            int index = str.IndexOf('\\', lastIndex);
            int indexCopyFrom = 0;
            // A string without backslashes is returned as is, with no builder allocated.
            if (index < 0)
            {
                return str;
            }
            StringBuilder builder = new StringBuilder();
            while (lastIndex < str.Length && index >= 0)
            {
                // A trailing backslash, or one followed by a character not in the table, is kept:
                // only lastIndex moves past it, and the text is copied later from indexCopyFrom.
                if ((index + 1) < str.Length)
                {
                    if (_escapeLookUp.TryGetValue(str[index + 1], out char c))
                    {
                        // Copies the text pending since the last escape, then the replacement, and
                        // skips both characters. For a,\,n,b this appends "a", a newline, then "b"
                        // after the loop; for \,\,n it gives a single backslash and n, since the
                        // second backslash is consumed.
                        builder.Append(str, indexCopyFrom, index - indexCopyFrom);
                        builder.Append(c);
                        lastIndex = index + 2;
                        indexCopyFrom = index + 2;
                        index = str.IndexOf('\\', lastIndex);
                        continue;
                    }
                }
                lastIndex = index + 1;
                index = str.IndexOf('\\', lastIndex);
            }
            // Still zero when no known escape was replaced, so the original string is returned.
            if (indexCopyFrom == 0)
            {
                return str;
            }
            if (indexCopyFrom < str.Length)
            {
                builder.Append(str, indexCopyFrom, str.Length - indexCopyFrom);
            }
            return builder.ToString();
        }
    }
}
