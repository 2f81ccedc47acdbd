using System;
using System.Collections.Generic;

// In the namespace that encloses both this library and the mapping reader, so both see these
// without a using.
namespace Unity.IL2CPP
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Items joined by "," with no spaces, e.g. {1, 3} gives "1,3".
        /// </summary>
        public static string AggregateWithComma<T>(this IEnumerable<T> elements) => string.Join(",", elements);

        public static string AggregateWithNewLine(this IEnumerable<string> elements) => string.Join(Environment.NewLine, elements);

        public static string AggregateWith(this IEnumerable<string> elements, string separator) => string.Join(separator, elements);
    }
}
