using System;
using Unity.Api.Attributes;

namespace Unity.IL2CPP.Api
{
    /// <summary>
    /// What the compile step builds and how the build is run. The Additional* lists may stay null;
    /// BuildLogic skips a null list.
    /// </summary>
    public sealed class CompilationRequest
    {
        /// <summary>
        /// Its extension decides the kind of program built (CompilationSettings.OutputFileExtension).
        /// </summary>
        [IsPath(PathKind.OutputFile)] [HelpDetails("The program or library to build")] public string Outputpath;
        [HelpDetails("The number of build jobs run at once")] public int BeeJobs = Environment.ProcessorCount;
        [HelpDetails("How the output of the build is written to the console")] public CompileStdoutMode CompileStdoutMode;
        [HelpDetails("Empty the build state so that everything is built again")] public bool Forcerebuild;
        [IsPath(PathKind.Directory)] [HelpDetails("The directory holding a prebuilt baselib, instead of the one in the distribution")] public string BaselibDirectory;
        [IsPath(PathKind.File)] [HelpDetails("The assembly holding the build logic of a platform")] public string Plugin;
        /// <summary>
        /// With the unityaot2 profile exactly one of this and SkipNativeDependencies must be set.
        /// </summary>
        [IsPath(PathKind.Directory)] [HelpDetails("The directory of the class library distribution")] public string BclDistributionDirectory;
        [HelpDetails("Do not deploy the native libraries of the class library")] public bool SkipNativeDependencies;
        [IsPath(PathKind.File)] [HelpDetails("A static library to link with the generated code")] public string[] AdditionalLibraries;
        [HelpDetails("A define for the generated code")] public string[] AdditionalDefines;
        [IsPath(PathKind.Directory)] [HelpDetails("An include directory for the generated code")] public string[] AdditionalIncludeDirectories;
        [IsPath(PathKind.File)] [HelpDetails("A file deployed beside the output program")] public string[] AdditionalDeployedFiles;

        public CompilationSettings Settings = new CompilationSettings();
    }

    /// <summary>
    /// Verbatim streams the build program and echoes only failed nodes; Structured passes
    /// everything through and echoes the output of the nodes whose annotation starts with IL2CPP.
    /// </summary>
    public enum CompileStdoutMode
    {
        Verbatim,
        Structured,
    }
}
