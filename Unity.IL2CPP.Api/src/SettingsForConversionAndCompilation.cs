using Unity.Api.Attributes;

namespace Unity.IL2CPP.Api
{
    /// <summary>
    /// Settings both the converter and the compile step read, so both command lines carry them.
    /// </summary>
    public sealed class SettingsForConversionAndCompilation
    {
        /// <summary>
        /// Not a path of the conversion: the build state lives in its "buildstate" folder.
        /// </summary>
        [HelpDetails("The directory holding the build state")] public string Cachedirectory;
        /// <summary>
        /// Null counts as the new class library (BuildLogic.UsingNewBcl).
        /// </summary>
        [HelpDetails("The class library profile")] public string Dotnetprofile;
        [HelpDetails("The features of the runtime the code will run on")] public DotnetRuntimeFeatures DotnetRuntimeFeature;
        /// <summary>
        /// When left empty, BuildLogic.SetupConversion sets it to the Data folder of Generatedcppdir.
        /// </summary>
        [IsPath(PathKind.OutputDirectory)] [HelpDetails("The directory the metadata is written to")] public string DataFolder;
        [HelpDetails("Write a profile of the run")] public bool ProfilerReport;
        [IsPath(PathKind.OutputFile)] [HelpDetails("The location where to write the profiler output")] public string ProfilerOutputFile;
        [HelpDetails("Build with development checks")] public bool DevelopmentMode;
        [HelpDetails("Build with the managed debugger")] public bool EnableDebugger;
        [HelpDetails("Link the debugger but leave it turned off")] public bool DebuggerOff;
        [HelpDetails("Allow the runtime to be reloaded")] public bool EnableReload;
        [HelpDetails("Link with Google Benchmark")] public bool GoogleBenchmark;
        [HelpDetails("Validate the write barriers of the garbage collector")] public bool WriteBarrierValidation;
        [HelpDetails("Link libil2cpp statically")] public bool StaticLibIl2Cpp;
        /// <summary>
        /// Semicolon separated; each entry is linked as a static library instead of libil2cpp.
        /// </summary>
        [HelpDetails("Prebuilt libil2cpp libraries to link instead of building libil2cpp")] public string ExternalLibIl2Cpp;
        [HelpDetails("Generate a usym file for the program")] public bool GenerateUsymFile;
        [HelpDetails("Keep the debug symbols of Android libraries")] public bool AndroidKeepDebugSymbols;
    }
}
