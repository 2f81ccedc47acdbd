using System;
using Unity.Api.Attributes;

namespace Unity.IL2CPP.Api
{
    /// <summary>
    /// What the converter reads and writes. The IsPath attributes tell the build graph the inputs
    /// (the assemblies) and the outputs (the generated C++ and symbols folders) of a conversion.
    /// </summary>
    public sealed class ConversionRequest
    {
        [IsPath(PathKind.File)] [HelpDetails("An assembly to convert")] public string[] Assembly;
        [IsPath(PathKind.OutputDirectory)] [HelpDetails("The directory the generated C++ is written to")] public string Generatedcppdir;
        /// <summary>
        /// When left empty, BuildLogic.SetupConversion sets it to the Symbols folder of Generatedcppdir.
        /// </summary>
        [IsPath(PathKind.OutputDirectory)] [HelpDetails("The directory the symbol files are written to")] public string SymbolsFolder;

        public ConversionSettings Settings = new ConversionSettings();
    }

    public sealed class ConversionSettings
    {
        [HideFromHelp] public TestingOptions TestingOption;
    }

    [Flags]
    public enum TestingOptions
    {
        None = 0,
        /// <summary>
        /// The compile driver fails the run when any node other than a file copy had to run.
        /// </summary>
        BlockCompilationForTesting = 1 << 0,
    }
}
