using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System
{
    /// <summary>
    /// Null and value checks used throughout the framework. An empty string counts as null.
    /// </summary>
    public static class CalraraObjectExtensions
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }

        public static bool IsNotNull(this object value)
        {
            return value != null;
        }

        public static bool IsNull(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNull(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool Is(this bool value, bool expected)
        {
            return value == expected;
        }

        public static bool Is(this string value, string expected)
        {
            return string.Equals(value, expected);
        }

        public static bool IsFalse(this bool value)
        {
            return !value;
        }

        public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return !source.Any(predicate);
        }

        /// <summary>
        /// Reads a property by name through reflection, public or not; null when there is none.
        /// </summary>
        public static object GetPropertyValue(this object source, string propertyName)
        {
            var property = source?.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return property?.GetValue(source);
        }
    }
}
