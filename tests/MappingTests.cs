/*
 * Tests MappingReader, which collects the METHOD MAPPING comment blocks in the C++ headers of a
 * folder tree into a table keyed by method signature and assembly. It also tests MappingData,
 * which holds one mapping. Headers are written to a temporary folder. The tests cover the table,
 * per-file ordering, files with and without mappings, reading function bodies, skipping
 * commented-out functions, malformed blocks, serialization and the qualified native name.
 */
using System;
using System.IO;
using System.Linq;
using NiceIO;
using Unity.IL2CPP.InternalizedMapping;
using Xunit;

namespace Tests
{
    public class MappingTests
    {
        /// <summary>
        /// Managed signatures as they appear in the headers' Method fields, used as table keys.
        /// </summary>
        const string AbsMethod = "System.Int32 System.Math::Abs(System.Int32)";
        const string WriteMethod = "System.Void System.Console::Write(System.String)";
        const string EmptyMethod = "T System.Array::Empty()";
        const string MaxMethod = "System.Int32 System.Math::Max(System.Int32,System.Int32)";

        // Plain comments, closed on their opening line or on a later one, come before mappings.
        const string MathHeader = @"/* Copyright */
#pragma once
/* Math mappings,
   kept in order */

/* METHOD MAPPING
Method: System.Int32 System.Math::Abs(System.Int32)
AssemblyName: System.Private.CoreLib
ConstArgumentsExpected: [3, 1]
EmitTemplateParams: true
*/
static int32_t Abs(int32_t value)
{
    if (value < 0)
    {
        return -value;
    }
    return value;
}

/* METHOD MAPPING
Method: System.Void System.Console::Write(System.String)
AssemblyName: System.Console
*/
void Write(String_t* s);
// the narrow overload
void Write(const char* s);

/*
  METHOD MAPPING
  Method: T System.Array::Empty()
  AssemblyName: System.Private.CoreLib
  ProvideFallbackMethod: false */
template<typename T>
T Empty()
{
    return T();
}
";

        /// <summary>
        /// A mapping whose function is commented out line by line; its block still counts unless
        /// only enabled mappings are read.
        /// </summary>
        const string DisabledHeader = @"/* METHOD MAPPING
Method: System.Int32 System.Math::Max(System.Int32,System.Int32)
AssemblyName: System.Private.CoreLib
*/
//static int32_t Max(int32_t a, int32_t b)
//{
//    return a > b ? a : b;
//}
";

        // Lays out <temp>/headers with two mapping files (one in a subfolder), a header without
        // mappings, and a file that is not a header.
        static NPath MakeHeaders()
        {
            // The folder is named headers, so the include paths recorded below start with
            // headers/. Notes.txt has a mapping block but is not a header, so it counts as neither
            // kind of file.
            var headers = Directory.CreateTempSubdirectory("mapping-tests").FullName.ToNPath().Combine("headers");
            headers.Combine("Math.h").WriteAllText(MathHeader);
            headers.Combine("sub", "Disabled.h").WriteAllText(DisabledHeader);
            headers.Combine("Plain.h").WriteAllText("/* just a comment */\nint plain();\n");
            headers.Combine("Notes.txt").WriteAllText(DisabledHeader);
            return headers;
        }

        static MappingData Get(MappingTable table, string method, string assembly = "System.Private.CoreLib")
        {
            // Fails the test when the mapping is missing; the assembly defaults to
            // System.Private.CoreLib because three of the four mappings live there.
            Assert.True(table.TryGetValue(method, assembly, out var data));
            return data;
        }

        [Fact]
        public void ReadsTheMappingsOfEveryHeaderInTheFolder()
        {
            var headers = MakeHeaders();
            var results = new MappingReader().ReadMapping(headers);

            // Four entries: Abs, Write and Empty from Math.h, and Max from the disabled header;
            // nothing comes from Plain.h or Notes.txt.
            Assert.Equal(4, results.Table.Count);
            Assert.Equal("Abs", Get(results.Table, AbsMethod).NativeFunctionName);
            Assert.Equal("Write", Get(results.Table, WriteMethod, "System.Console").NativeFunctionName);
            Assert.Equal("Empty", Get(results.Table, EmptyMethod).NativeFunctionName);
            Assert.Equal("Max", Get(results.Table, MaxMethod).NativeFunctionName);
            Assert.Equal("headers/Math.h", Get(results.Table, AbsMethod).HeaderInclude);
            // Without ReadNativeFunctions the function body is not kept.
            Assert.Null(Get(results.Table, AbsMethod).NativeFunctionImplementation);

            Assert.Equal(new[] { "headers/Math.h", "headers/sub/Disabled.h" }, results.OrderingTable.Keys.OrderBy(k => k));
            var math = results.OrderingTable["headers/Math.h"];
            // Indices count the mappings of one file in the order they appear: Abs 0, Write 1,
            // Empty 2.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { math[AbsMethod], math[WriteMethod], math[EmptyMethod] });
            Assert.Equal(new[] { headers.Combine("Math.h"), headers.Combine("sub", "Disabled.h") }, results.FilesWithMappings.OrderBy(f => f.ToString()));
            // FilesWithMappings and FilesWithoutMappings hold full paths, unlike the relative keys
            // of OrderingTable.
            Assert.Equal(new[] { headers.Combine("Plain.h") }, results.FilesWithoutMappings);
        }

        [Fact]
        public void ReadsTheNativeFunctionsWhenAsked()
        {
            // ReadMappingLightWeight returns only the table, here with function bodies kept.
            var table = new MappingReader(new MappingReaderOptions { ReadNativeFunctions = true }).ReadMappingLightWeight(MakeHeaders());

            var abs = Get(table, AbsMethod);
            Assert.StartsWith("static int32_t Abs(int32_t value)\n{\n    if (value < 0)\n    {\n", abs.NativeFunctionImplementation);
            Assert.EndsWith("    return value;\n}", abs.NativeFunctionImplementation);
            // The body runs from the declaration line to the closing brace, with no trailing
            // newline.
            Assert.Equal("static int32_t Abs(int32_t value)", abs.ParseNativeSignature());

            // The declarations that follow make one mapping, comment lines between them kept.
            Assert.Equal("void Write(String_t* s);\n// the narrow overload\nvoid Write(const char* s);",
                Get(table, WriteMethod, "System.Console").NativeFunctionImplementation);

            var empty = Get(table, EmptyMethod);
            Assert.Equal("template<typename T>\nT Empty()\n{\n    return T();\n}", empty.NativeFunctionImplementation);
            // For a template the signature leaves out the template<typename T> line above the
            // declaration.
            Assert.Equal("T Empty()", empty.ParseNativeSignature());
        }

        [Fact]
        public void OnlyReadEnabledSkipsCommentedOutFunctions()
        {
            var headers = MakeHeaders();
            // OnlyReadEnabled drops Max, whose body is commented out, so Disabled.h moves to
            // FilesWithoutMappings and leaves OrderingTable.
            var results = new MappingReader(new MappingReaderOptions { OnlyReadEnabled = true }).ReadMapping(headers);

            Assert.Equal(3, results.Table.Count);
            Assert.False(results.Table.TryGetValue(MaxMethod, "System.Private.CoreLib", out _));
            Assert.Equal(new[] { "headers/Math.h" }, results.OrderingTable.Keys);
            Assert.Equal(new[] { headers.Combine("Plain.h"), headers.Combine("sub", "Disabled.h") }, results.FilesWithoutMappings.OrderBy(f => f.ToString()));
        }

        /// <summary>
        /// Three faults: a block with no Method field, whose message lists the fields that were
        /// parsed; a field line with no separator; and a declaration not followed by an opening
        /// brace.
        /// </summary>
        [Theory]
        [InlineData("/* METHOD MAPPING\nAssemblyName: A\n*/\nvoid F();\n", "Missing `Method` field in header.  Parsed fields were:\nAssemblyName = A")]
        [InlineData("/* METHOD MAPPING\nMethod: N.T::F()\nfree text\n*/\nvoid F();\n", "Could not find separator in line.\nfree text")]
        [InlineData("/* METHOD MAPPING\nMethod: N.T::F()\nAssemblyName: A\n*/\nvoid F()\n    return;\n", "Expected opening brace after header")]
        public void MalformedHeadersAreRejected(string header, string expected)
        {
            var file = Directory.CreateTempSubdirectory("mapping-tests").FullName.ToNPath().Combine("Bad.h").WriteAllText(header);

            // Each fault is an ArgumentException, and its full message is compared.
            var e = Assert.Throws<ArgumentException>(() => new MappingReader().ParseFile(file, "Bad.h"));
            Assert.Equal(expected, e.Message);
        }

        [Fact]
        public void MappingDataSerializesOnlyTheFieldsItHas()
        {
            var table = new MappingReader().ReadMappingLightWeight(MakeHeaders());

            // Fields come out in a fixed order with Method and AssemblyName first, and only the
            // fields the header set; the constant-argument list [3, 1] is written sorted and
            // without spaces as [1,3].
            Assert.Equal(new[]
            {
                ("Method", AbsMethod), ("AssemblyName", "System.Private.CoreLib"), ("EmitTemplateParams", "true"), ("ConstArgumentsExpected", "[1,3]"),
            }, Get(table, AbsMethod).GetFieldsForSerialization());
            Assert.Equal(new[]
            {
                ("Method", EmptyMethod), ("AssemblyName", "System.Private.CoreLib"), ("ProvideFallbackMethod", "false"),
            }, Get(table, EmptyMethod).GetFieldsForSerialization());
        }

        [Theory]
        [InlineData("System.Int32 System.Math::Abs(System.Int32)", "System.Private.CoreLib", "System_Private_CoreLib::System::Abs")]
        [InlineData("System.Boolean N.Outer/Inner`1<T>::Abs()", "My.Lib", "My_Lib::N::Outer::Abs")]
        public void NativeNameIsQualifiedByAssemblyAndNamespace(string method, string assembly, string expected)
        {
            // Builds a mapping directly from a field dictionary. The assembly's dots become
            // underscores and :: joins it to parts taken from the type and the function name:
            // System.Math::Abs gives System::Abs, and N.Outer/Inner`1<T>::Abs gives N::Outer::Abs.
            var data = MappingData.Create("x.h", "Abs", null, new() { ["Method"] = method, ["AssemblyName"] = assembly });
            Assert.Equal(expected, data.FormatNativeFunctionNameWithNamespace());
        }
    }
}
