using System;
using System.Linq;
using System.Reflection;
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Serialization;
using NiceIO;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic;
using Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram.Data;

namespace Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram
{
    /// <summary>
    /// The build program the compile driver runs in process: it sets up the graph for one
    /// conversion and/or compilation and writes it as the dag the back end runs.
    /// </summary>
    public static class BuildProgram
    {
        public const string FinalProgramAlias = "FinalProgram";

        /// <summary>
        /// args are [dagJsonFile, inputDataFile, traceEventsFile], as BeeDriver.ExecuteBuildProgram
        /// passes them; paths in the graph are relative to workingDirectory, the project root.
        /// </summary>
        public static void Main(string[] args, string workingDirectory)
        {
            var data = new ObjectsFromDisk(args[1]).Get<IL2CPPExeBuildProgramData>();
            Backend.Current = new Backend();

            var platformBuildLogic = PlatformBuildLogicFor(data.CompilationRequest.Settings.Platform, data.EnvironmentData);
            var buildLogic = new BuildLogic.BuildLogic(data.EnvironmentData, new[] { platformBuildLogic });

            if (data.Mode == Mode.OnlyConvert)
            {
                var converted = buildLogic.SetupConversion(data.ConversionRequest, data.SettingsForConversionAndCompilation);
                Backend.Current.AddAliasDependency(FinalProgramAlias, converted.GeneratedCpp.Location);
                Backend.Current.WriteDag(args[0]);
                return;
            }

            // The program takes the output's name, so the linked file only needs copying to the output folder.
            var outputPath = data.CompilationRequest.Outputpath.ToNPath();
            var programName = outputPath.FileNameWithoutExtension;
            if (data.Mode == Mode.OnlyCompile)
            {
                // Compiling what an earlier conversion wrote: its Data and Symbols folders are where
                // SetupConversion puts them by default.
                if (string.IsNullOrEmpty(data.SettingsForConversionAndCompilation.DataFolder))
                    data.SettingsForConversionAndCompilation.DataFolder = $"{data.ConversionRequest.Generatedcppdir}/Data";
                if (string.IsNullOrEmpty(data.ConversionRequest.SymbolsFolder))
                    data.ConversionRequest.SymbolsFolder = $"{data.ConversionRequest.Generatedcppdir}/Symbols";
            }

            var programs = data.Mode == Mode.ConvertAndCompile
                ? buildLogic.SetupConversionAndReturnNativePrograms(data.ConversionRequest, data.CompilationRequest, data.SettingsForConversionAndCompilation, programName)
                : buildLogic.NativeProgramsForConversionResults(ConversionResult.ConversionResultReadFromDisk(data.ConversionRequest, data.SettingsForConversionAndCompilation),
                    data.CompilationRequest, programName, data.SettingsForConversionAndCompilation);

            // The back end watches the folders the sources came from: when the converter fills them,
            // the build program runs again and sees the new files.
            foreach (var folder in new[] { data.ConversionRequest.Generatedcppdir, data.SettingsForConversionAndCompilation.DataFolder, data.ConversionRequest.SymbolsFolder })
                Backend.Current.RegisterGlobSignature(folder);

            var settings = data.CompilationRequest.Settings;
            var config = new CompilationRequestConfiguration(settings, ToolChainFor(platformBuildLogic, settings, data.EnvironmentData), data.SettingsForConversionAndCompilation, false);
            var built = programs.GeneratedCode.SetupSpecificConfiguration(config, FormatFor(config.ToolChain, settings.OutputFileExtension));
            built = platformBuildLogic.PostProcessBuiltNativeProgram(built, data.ConversionRequest, config);

            var deployed = built.DeployTo(outputPath.Parent);
            buildLogic.DeployMetadataFor(deployed, programs, config);
            Backend.Current.AddAliasDependency(FinalProgramAlias, deployed.Paths.ToArray());
            Backend.Current.WriteDag(args[0]);
        }

        /// <summary>
        /// A plug-in assembly brings the build logic of a platform the distribution does not hold.
        /// </summary>
        static PlatformBuildLogic PlatformBuildLogicFor(string platform, EnvironmentData environmentData)
        {
            if (string.IsNullOrEmpty(environmentData.BuildLogicAssemblyPath))
                return PlatformBuildLogic.GetPlatformBuildLogic(platform, environmentData);

            var type = Assembly.LoadFrom(environmentData.BuildLogicAssemblyPath.ToNPath().MakeAbsolute()).GetExportedTypes()
                .FirstOrDefault(t => t.Name == $"{platform}BuildLogic" && typeof(PlatformBuildLogic).IsAssignableFrom(t))
                ?? throw new ArgumentException($"Could not find BuildLogic type \"{platform}BuildLogic\" in {environmentData.BuildLogicAssemblyPath}.");
            return (PlatformBuildLogic)Activator.CreateInstance(type, environmentData);
        }

        /// <summary>
        /// The user's toolchain when one is given, else the pinned one of the dependencies folder,
        /// else whatever the platform finds on this machine.
        /// </summary>
        static ToolChain ToolChainFor(PlatformBuildLogic platformBuildLogic, CompilationSettings settings, EnvironmentData environmentData)
        {
            var architecture = BeeArchitectures.For(settings.Architecture);
            if (string.IsNullOrEmpty(settings.ToolChainPath) && environmentData.Il2CppDepsDirectory != null)
                return platformBuildLogic.PinnedToolchainFor(architecture, environmentData.Il2CppDepsDirectory);
            return platformBuildLogic.UserAvailableToolchainFor(architecture, settings.ToolChainPath?.ToNPath(), settings.SysRootPath?.ToNPath(), settings.TargetIsSimulator);
        }

        /// <summary>
        /// The output path's extension picks a dynamic or static library; anything else is an executable.
        /// </summary>
        static NativeProgramFormat FormatFor(ToolChain toolChain, string extension)
        {
            if (extension == toolChain.DynamicLibraryFormat.Extension)
                return toolChain.DynamicLibraryFormat;
            if (extension == toolChain.StaticLibraryFormat.Extension)
                return toolChain.StaticLibraryFormat;
            return toolChain.ExecutableFormat;
        }
    }
}
