/*
 * Appends a list of strings to a StringBuilder, joined by ", " with no trailing separator. The
 * three overloads share the same logic. A string[] implements both list interfaces, so the array
 * overload gives arrays an exact match. For example, ["a", "b", "c"] appends "a, b, c", a single
 * element is appended alone, and an empty list appends nothing.
 */
using System.Collections.Generic;
using System.Text;

namespace Unity.IL2CPP.Common
{
    public static class StringBuilderExtensions
    {
        public static void AppendAggregateWithComma(this StringBuilder builder, IList<string> elements)
        {
            if (elements.Count == 0)
                return;

            // The loop stops before the last index, so each element except the last is followed by
            // a separator; the last element is appended after the loop.
            var last = elements.Count - 1;

            for (var i = 0; i < last; i++)
            {
                var element = elements[i];
                builder.Append(element);
                builder.Append(", ");
            }

            builder.Append(elements[last]);
        }

        public static void AppendAggregateWithComma(this StringBuilder builder, IReadOnlyList<string> elements)
        {
            if (elements.Count == 0)
                return;

            var last = elements.Count - 1;

            for (var i = 0; i < last; i++)
            {
                var element = elements[i];
                builder.Append(element);
                builder.Append(", ");
            }

            builder.Append(elements[last]);
        }

        public static void AppendAggregateWithComma(this StringBuilder builder, string[] elements)
        {
            if (elements.Length == 0)
                return;

            var last = elements.Length - 1;

            for (var i = 0; i < last; i++)
            {
                var element = elements[i];
                builder.Append(element);
                builder.Append(", ");
            }

            builder.Append(elements[last]);
        }
    }
}
