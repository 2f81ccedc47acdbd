using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Unity.Api.Attributes
{
    /// <summary>
    /// An option object is a class whose public fields are command-line options; a field holding
    /// another option object contributes that object's options, as if they were its own.
    /// </summary>
    public static class OptionObjectsGraph
    {
        /// <summary>
        /// One `--kebab-case-name=value` argument per set option, in field order. Fields at their
        /// default are left out, a true bool is a bare flag, a list gives one argument per item and
        /// a flags enum its names joined by commas.
        /// </summary>
        public static IEnumerable<string> ToCommandLine(object optionObject)
        {
            foreach (var (field, value) in SetOptions(optionObject))
            {
                var name = "--" + OptionNameFor(field);
                if (value is bool)
                    yield return name;
                else if (value is IEnumerable items && !(value is string))
                {
                    foreach (var item in items)
                        yield return $"{name}={ValueText(item)}";
                }
                else
                    yield return $"{name}={ValueText(value)}";
            }
        }

        public static string OptionNameFor(FieldInfo field) =>
            Regex.Replace(field.Name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToLowerInvariant();

        /// <summary>
        /// The fields of the object and of its nested option objects that hold something other
        /// than their default; a null object has none.
        /// </summary>
        internal static IEnumerable<(FieldInfo field, object value)> SetOptions(object optionObject)
        {
            if (optionObject == null)
                yield break;
            foreach (var field in optionObject.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = field.GetValue(optionObject);
                if (IsOptionObject(value))
                {
                    foreach (var nested in SetOptions(value))
                        yield return nested;
                }
                else if (!IsDefault(value))
                    yield return (field, value);
            }
        }

        static bool IsOptionObject(object value) =>
            value != null && value.GetType().IsClass && !(value is string) && !(value is IEnumerable);

        static bool IsDefault(object value) => value switch
        {
            null => true,
            bool b => !b,
            string => false,
            IEnumerable items => !items.GetEnumerator().MoveNext(),
            _ => value.GetType().IsValueType && value.Equals(Activator.CreateInstance(value.GetType()))
        };

        static string ValueText(object value) => value is Enum
            ? value.ToString().Replace(", ", ",")
            : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
