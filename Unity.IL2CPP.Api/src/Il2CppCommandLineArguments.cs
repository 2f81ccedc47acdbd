using Unity.Api.Attributes;

namespace Unity.IL2CPP.Api
{
    /// <summary>
    /// The whole command line of one run. OptionObjectsGraph writes the fields of this object and
    /// of the three nested requests as one flat list of options, and the start parses them back.
    /// The nested requests start as empty objects, because the driver reads them in every mode
    /// (a compile-only run still asks the conversion request for its testing options).
    /// </summary>
    public sealed class Il2CppCommandLineArguments
    {
        [HelpDetails("Convert the assemblies to C++")] public bool ConvertToCpp;
        [HelpDetails("Compile the generated C++ into the output program")] public bool CompileCpp;
        /// <summary>
        /// With CompileCpp, the conversion becomes a node of the build graph instead of a step run
        /// before the build.
        /// </summary>
        [HelpDetails("Run the conversion as part of the build graph")] public bool ConvertInGraph;
        [IsPath(PathKind.Directory)] [HelpDetails("The root directory of a platform that is not part of the distribution")] public string CustomPlatformRoot;

        public ConversionRequest ConversionRequest = new ConversionRequest();
        public CompilationRequest CompilationRequest = new CompilationRequest();
        public SettingsForConversionAndCompilation SettingsForConversionAndCompilation = new SettingsForConversionAndCompilation();
    }
}
