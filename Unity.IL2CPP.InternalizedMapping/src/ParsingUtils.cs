/*
 * String helpers that read the declaring type out of managed method text and the signature out of
 * a native implementation block.
 */
using System;
using System.Linq;

namespace Unity.IL2CPP.InternalizedMapping;

public static class ParsingUtils
{
    /// <summary>
    /// Keeps what precedes "::" in the first space-separated token that has it, cutting generic
    /// arguments: "Ns.List`1&lt;T&gt;::Add(T)" gives "Ns.List`1". First throws
    /// InvalidOperationException when no token has "::".
    /// </summary>
    public static string ParseDeclaringTypeFullName(string method)
    {
        var firstNonSpacedString = method.Split(" ").First(p => p.Contains("::"));
        string typeFullName = firstNonSpacedString.Split("::")[0];

        // Parse removing the generic parameters
        int indexOfGenericBraket = typeFullName.IndexOf('<');
        if (indexOfGenericBraket >= 0)
        {
            typeFullName = typeFullName.Substring(0, indexOfGenericBraket);
        }

        return typeFullName;
    }

    /// <summary>
    /// "Ns.Outer/Inner" loses everything up to the last '.' and then the last '/', leaving "Inner".
    /// </summary>
    public static string ParseDeclaringTypeNameOnly(string method)
    {
        string fullName = ParseDeclaringTypeFullName(method);
        int indexOfLastPeriod = fullName.LastIndexOf('.');
        string nameWithoutNamespace = fullName.Substring(indexOfLastPeriod + 1);
        int indexOfLastNestedType = nameWithoutNamespace.LastIndexOf('/');

        return indexOfLastNestedType < 0
            ? nameWithoutNamespace
            : nameWithoutNamespace.Substring(indexOfLastNestedType + 1);
    }

    /// <summary>
    /// The range drops the final dotted segment, so "Ns.Type" contributes only "Ns" and a type
    /// without a namespace contributes nothing.
    /// </summary>
    public static string[] ConstructNativeNamespaceParts(string assemblyName, string declaringTypeFullName)
    {
        // Construct the namespace from the assembly name and declaring type
        // AssemblyName = "A.B.C.D", DeclaringType = "Namespace.Type/Nested`1"
        // => {"A_B_C_D", "Namespace", "Type", "Nested"}
        return [
            assemblyName.Replace('.', '_'),
            .. (declaringTypeFullName.Replace('/', '.').Split('`').FirstOrDefault() ?? "").Split(".")[..^1]
        ];
    }

    /// <summary>
    /// Returns the trimmed first line, or the second when the first is a template prefix, as the
    /// reader stores it.
    /// </summary>
    public static string ParseNativeSignature(string nativeImplementation)
    {
        if (nativeImplementation == null)
        {
            throw new ArgumentNullException(nameof(nativeImplementation));
        }

        var lines = nativeImplementation.Split('\n');
        string nativeSignatureLine = lines[0].Trim();
        if (nativeSignatureLine.StartsWith("template<"))
            return lines[1].Trim();
        return nativeSignatureLine;
    }
}
