/*
 * Holds one parsed mapping: the managed method key, the header it came from, the native function
 * name and text, and optional flags from the header comment. Create turns the header's key-value
 * table into a record, and GetFieldsForSerialization turns it back into ordered pairs under the
 * same field names. The Parse and Construct helpers derive from Key.Method and Key.AssemblyName
 * through ParsingUtils, and FormatNativeFunctionNameWithNamespace joins those parts into a
 * qualified C++ name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.IL2CPP.InternalizedMapping;

public record MappingData
{
    public required MappingKey Key;
    public required string HeaderInclude;
    public required string NativeFunctionName;
    public required bool? EmitTemplateParams;
    public required int[] ConstArgumentsExpected;
    public required bool? ProvideFallbackMethod;
    /// <summary>
    /// Null when the reader ran without ReadNativeFunctions, and then ParseNativeSignature throws
    /// ArgumentNullException.
    /// </summary>
    private readonly string _nativeFunctionImplementation;

    public string NativeFunctionImplementation
    {
        get => _nativeFunctionImplementation;
        init => _nativeFunctionImplementation = value;
    }

    /// <summary>
    /// Only a missing Method gets a readable error. A missing AssemblyName throws
    /// KeyNotFoundException from the indexer, and a flag that isn't true or false throws from
    /// bool.Parse. Absent optional fields stay null or empty.
    /// </summary>
    public static MappingData Create(string headerInclude, string nativeFunctionName, string nativeFunctionImplementation, Dictionary<string, string> dataTable)
    {
        if (!dataTable.TryGetValue("Method", out string method))
        {
            string parsedFields = dataTable.Select(p => $"{p.Key} = {p.Value}").AggregateWithNewLine();
            throw new ArgumentException($"Missing `Method` field in header.  Parsed fields were:\n{parsedFields}");
        }

        MappingKey key = new MappingKey
        {
            Method = method,
            AssemblyName = dataTable["AssemblyName"]
        };

        bool? emitTemplateParams = null;
        if (dataTable.TryGetValue("EmitTemplateParams", out string emitTemplateParamsString))
        {
            emitTemplateParams = bool.Parse(emitTemplateParamsString);
        }

        int[] constArgumentsExpected = Array.Empty<int>();
        if (dataTable.TryGetValue("ConstArgumentsExpected", out string constArgumentsExpectedString))
        {
            // "[3, 1]" is stripped to "3, 1", split and parsed to {3, 1}, then sorted to {1, 3};
            // int.Parse accepts the space after the comma.
            constArgumentsExpected = constArgumentsExpectedString?.Trim('[').Trim(']')
                .Split(',')
                .Select(int.Parse)
                .ToArray() ?? Array.Empty<int>();
            Array.Sort(constArgumentsExpected);
        }

        bool? provideFallbackMethod = null;
        if (dataTable.TryGetValue("ProvideFallbackMethod", out string provideFallbackMethodString))
        {
            provideFallbackMethod = bool.Parse(provideFallbackMethodString);
        }

        return new MappingData
        {
            Key = key,
            HeaderInclude = headerInclude,
            NativeFunctionName = nativeFunctionName,
            NativeFunctionImplementation = nativeFunctionImplementation,
            EmitTemplateParams = emitTemplateParams,
            ConstArgumentsExpected = constArgumentsExpected,
            ProvideFallbackMethod = provideFallbackMethod
        };
    }


    /// <summary>
    /// Method and AssemblyName come first, then each optional field only when set, under the key
    /// names Create reads; booleans are lowercased to "true" or "false".
    /// </summary>
    public (string, string)[] GetFieldsForSerialization()
    {
        List<(string field, string value)> fieldsForSerialization = [];

        fieldsForSerialization.Add(("Method", Key.Method));
        fieldsForSerialization.Add(("AssemblyName", Key.AssemblyName));

        if (EmitTemplateParams != null)
            fieldsForSerialization.Add(("EmitTemplateParams", EmitTemplateParams.Value.ToString().ToLower()));

        if (ConstArgumentsExpected.Length != 0)
            fieldsForSerialization.Add(("ConstArgumentsExpected", "[" + ConstArgumentsExpected.AggregateWithComma() + "]"));

        if (ProvideFallbackMethod != null)
            fieldsForSerialization.Add(("ProvideFallbackMethod", ProvideFallbackMethod.Value.ToString().ToLower()));

        return fieldsForSerialization.ToArray();
    }

    public string ParseDeclaringTypeFullName()
    {
        return ParsingUtils.ParseDeclaringTypeFullName(Key.Method);
    }

    public string ParseDeclaringTypeNameOnly()
    {
        return ParsingUtils.ParseDeclaringTypeNameOnly(Key.Method);
    }

    public string[] ConstructNativeNamespaceParts()
    {
        return ParsingUtils.ConstructNativeNamespaceParts(Key.AssemblyName, ParseDeclaringTypeFullName());
    }

    public string ParseNativeSignature()
    {
        return ParsingUtils.ParseNativeSignature(_nativeFunctionImplementation);
    }

    /// <summary>
    /// With AssemblyName "A.B", Method "System.Void Ns.Type::Foo()" and NativeFunctionName "Foo",
    /// the parts are {"A_B", "Ns"}, giving "A_B::Ns::Foo"; the declaring type's own name is
    /// dropped.
    /// </summary>
    public string FormatNativeFunctionNameWithNamespace()
    {
        return string.Join("::", ConstructNativeNamespaceParts()) + "::" + NativeFunctionName;
    }
}
