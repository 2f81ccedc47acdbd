using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Api.Attributes;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic;
using Unity.IL2CPP.Common;
using Unity.IL2CPP.Compile;
using Unity.IL2CPP.ConverterStandIn;
using Unity.TinyProfiler;

namespace Unity.IL2CPP
{
    /// <summary>
    /// The start: reads the command line that OptionObjectsGraph writes, converts outside the graph
    /// with the converter, and hands everything else to the compile driver.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                var arguments = Parse(args);
                // A conversion node of the build graph runs this program with ConvertToCpp alone.
                if (arguments.ConvertToCpp && !arguments.ConvertInGraph)
                    Converter.Convert(arguments.ConversionRequest, arguments.SettingsForConversionAndCompilation);
                if (arguments.CompileCpp || (arguments.ConvertToCpp && arguments.ConvertInGraph))
                    CompilationDriver.Run(new TinyProfiler2(), arguments, InvocationString(), AppContext.BaseDirectory, CommonPaths.Il2CppRoot.ToString());
                return 0;
            }
            catch (Exception e) when (e is CompileFailedException || e is ToolchainNotFoundException || e is ArgumentException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// How the conversion nodes run this same program: the apphost, or the dotnet host with this
        /// assembly when started as `dotnet Unity.IL2CPP.dll`.
        /// </summary>
        static string InvocationString()
        {
            var host = Environment.ProcessPath;
            return Path.GetFileNameWithoutExtension(host) == "dotnet"
                ? $"\"{host}\" \"{typeof(Program).Assembly.Location}\""
                : $"\"{host}\"";
        }

        /// <summary>
        /// `--name=value` sets a field, a bare `--name` a bool, a repeated option adds to an array,
        /// flags enums take comma-joined names and `@file` reads more arguments from a response file.
        /// </summary>
        public static Il2CppCommandLineArguments Parse(IEnumerable<string> args)
        {
            var result = new Il2CppCommandLineArguments();
            var options = new Dictionary<string, (FieldInfo Field, object Owner)>();
            AddOptions(result, options);
            foreach (var arg in args.SelectMany(a => a.StartsWith("@") ? ResponseFileArguments(a.Substring(1)) : new[] { a }))
            {
                var nameAndValue = arg.Split('=', 2);
                if (!arg.StartsWith("--") || !options.TryGetValue(nameAndValue[0].Substring(2), out var option))
                    throw new ArgumentException($"Unknown option '{arg}'");
                var (field, owner) = option;
                if (field.FieldType == typeof(bool) && nameAndValue.Length == 1)
                    field.SetValue(owner, true);
                else if (nameAndValue.Length == 1)
                    throw new ArgumentException($"Option '{arg}' needs a value");
                else if (field.FieldType.IsArray)
                {
                    var items = (Array)field.GetValue(owner) ?? Array.CreateInstance(field.FieldType.GetElementType(), 0);
                    var more = Array.CreateInstance(field.FieldType.GetElementType(), items.Length + 1);
                    items.CopyTo(more, 0);
                    more.SetValue(ValueOf(field.FieldType.GetElementType(), nameAndValue[1]), items.Length);
                    field.SetValue(owner, more);
                }
                else
                    field.SetValue(owner, ValueOf(field.FieldType, nameAndValue[1]));
            }
            return result;
        }

        // The options of nested option objects are the outer object's own, as ToCommandLine writes them.
        static void AddOptions(object optionObject, Dictionary<string, (FieldInfo, object)> options)
        {
            foreach (var field in optionObject.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType.IsClass && field.FieldType != typeof(string) && !field.FieldType.IsArray)
                    AddOptions(field.GetValue(optionObject), options);
                else
                    options.Add(OptionObjectsGraph.OptionNameFor(field), (field, optionObject));
            }
        }

        static object ValueOf(Type type, string text) => type.IsEnum
            ? Enum.Parse(type, text, ignoreCase: true)
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        static IEnumerable<string> ResponseFileArguments(string path) => File.ReadAllLines(path).Where(l => l.Length > 0);
    }
}
