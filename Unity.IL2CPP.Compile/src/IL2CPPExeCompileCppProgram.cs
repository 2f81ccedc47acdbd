/*
 * Drives IL2CPP's C++ conversion and compilation stage. CompilationDriver.Run checks the
 * command-line arguments, picks a build-program Mode, prepares the build-state directory and
 * environment data, and passes them all to BeeDriverRunner.ExecuteIl2Cpp. A failed result is
 * summarised on the error console and raised as CompileFailedException, the same type the runner
 * throws when compilation is blocked for testing. InProcessBuildProgram lets Bee treat a delegate
 * as a program: it runs the delegate synchronously when started and returns a program that has
 * already finished, holding captured output and an exit code.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bee.BeeDriver;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Common;
using Unity.IL2CPP.Common.Profiles;
using Unity.IL2CPP.Bee.BuildLogic;
using Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram.Data;
using NiceIO;

namespace Unity.IL2CPP.Compile
{
    public static class CompilationDriver
    {
        public static void Run(Unity.TinyProfiler.TinyProfiler2 tinyProfiler, Il2CppCommandLineArguments il2CppCommandLineArguments,
            string il2CppInvocationString,
            string directoryHoldingIl2Cpp, string distributionDirectory)
        {
            // This runs first, so an invalid combination of convert and compile flags throws
            // before any directory is created or cleared.
            var buildProgramMode = DetermineModeForBuildProgram(il2CppCommandLineArguments);

            // For example, a Cachedirectory of "cache" gives "cache/buildstate". A null
            // Cachedirectory propagates null and triggers the ArgumentException below.
            NPath beeCacheDirectory = il2CppCommandLineArguments.SettingsForConversionAndCompilation.Cachedirectory?.ToNPath().Combine("buildstate");
            var buildStateDir = beeCacheDirectory?.MakeAbsolute().EnsureDirectoryExists()
                                ?? throw new ArgumentException("Cachedirectory needs to be set");
            string dagFileJson;
            BeeDriverResult beeResult;
            using (tinyProfiler.Section("BeeDriverRunner.ExecuteIl2Cpp"))
            {
                // Forcerebuild empties the build-state directory but keeps the directory itself.
                if (il2CppCommandLineArguments.CompilationRequest.Forcerebuild && buildStateDir.DirectoryExists())
                    buildStateDir.DeleteContents();

                if (il2CppCommandLineArguments.CompileCpp)
                {
                    // The output extension is taken from the output path without its dot, so
                    // "out/Game.dll" gives "dll".
                    il2CppCommandLineArguments.CompilationRequest.Settings.OutputFileExtension =
                        il2CppCommandLineArguments.CompilationRequest.Outputpath.ToNPath().ExtensionWithDot.TrimStart('.');
                }

                var runtimeProfile = Profile.GetRuntimeProfile(il2CppCommandLineArguments.SettingsForConversionAndCompilation.Dotnetprofile);
                // Only the UnityAot2Profile needs this check. Both flags set or both unset fail;
                // for example, an empty BclDistributionDirectory with SkipNativeDependencies false
                // gives false == false and throws.
                if (runtimeProfile is UnityAot2Profile)
                {
                    var bclConfigured = !string.IsNullOrEmpty(il2CppCommandLineArguments.CompilationRequest.BclDistributionDirectory);
                    var nativeDependenciesSkipped = il2CppCommandLineArguments.CompilationRequest.SkipNativeDependencies;

                    if (bclConfigured == nativeDependenciesSkipped)
                    {
                        throw new ArgumentException("Exactly one of BclDistributionDirectory or SkipNativeDependencies has to be set.");
                    }
                }

                var environmentData = new EnvironmentData
                {
                    Il2CppDistributionDirectory = distributionDirectory,
                    BaselibDirectory = il2CppCommandLineArguments.CompilationRequest.BaselibDirectory,
                    Il2CppDepsDirectory = CommonPaths.Il2CppDependenciesAvailable ? CommonPaths.Il2CppDependencies : null,
                    DirectoryHoldingIL2CPP = directoryHoldingIl2Cpp,
                    Il2CppInvocationString = il2CppInvocationString,
                    BuildLogicAssemblyPath = il2CppCommandLineArguments.CompilationRequest.Plugin,
                    AdditionalDefines = runtimeProfile.AdditionalNativeDefines,
                    LibIL2CPPDirectoryName = runtimeProfile.LibIl2CppDirectoryName,
                    PlatformDirectory = il2CppCommandLineArguments.CustomPlatformRoot,
                    BclDistributionDirectory = il2CppCommandLineArguments.CompilationRequest.BclDistributionDirectory,
                    SkipNativeDependencies = il2CppCommandLineArguments.CompilationRequest.SkipNativeDependencies,
                    IntrinsicsFeatures = il2CppCommandLineArguments.CompilationRequest.Settings.IntrinsicsFeatures
                };
                // Called after the initializer and before environmentData is packed into
                // buildProgramData, so the settings it applies reach the build program.
                BuildLogic.UpdateEnvironmentData(environmentData, il2CppCommandLineArguments.SettingsForConversionAndCompilation);
                
            var buildProgramData = new IL2CPPExeBuildProgramData()
            {
                Mode = buildProgramMode,
                EnvironmentData = environmentData,
                ConversionRequest = il2CppCommandLineArguments.ConversionRequest,
                CompilationRequest = il2CppCommandLineArguments.CompilationRequest,
                SettingsForConversionAndCompilation = il2CppCommandLineArguments.SettingsForConversionAndCompilation
            };
                beeResult = BeeDriverRunner.ExecuteIl2Cpp(tinyProfiler, il2CppCommandLineArguments, beeCacheDirectory, out dagFileJson, buildProgramData);
            }

            // The result is printed at info level whether the build succeeded or failed.
            ConsoleOutput.Info.WriteLine(beeResult.ToString());
            if (!beeResult.Success)
            {
                using (var failureReasonWriter = new StringWriter())
                {
                    // The summary lists at most one failed node; output of every failing node has
                    // already been printed by BeeDriverRunner.
                    beeResult.WriteSummary(failureReasonWriter, maxFailedNodesToReport: 1);
                    ConsoleOutput.Error.WriteLine(failureReasonWriter.ToString());
                    throw new CompileFailedException(beeResult.ToString());
                }
            }
        }

        /// <summary>
        /// Convert without compile gives OnlyConvert, and neither flag throws. Convert and compile
        /// with ConvertInGraph gives ConvertAndCompile. Compile alone, or convert and compile
        /// without ConvertInGraph, gives OnlyCompile.
        /// </summary>
        private static Mode DetermineModeForBuildProgram(Il2CppCommandLineArguments il2CppCommandLineArguments)
        {
            if (il2CppCommandLineArguments.ConvertToCpp && !il2CppCommandLineArguments.CompileCpp)
                return Mode.OnlyConvert;

            if (!il2CppCommandLineArguments.CompileCpp)
                throw new InvalidOperationException("CompileCpp should always be true from here on");

            if (il2CppCommandLineArguments.ConvertToCpp && il2CppCommandLineArguments.ConvertInGraph) 
                return Mode.ConvertAndCompile;

            return Mode.OnlyCompile;
        }
    }
    
    /// <summary>
    /// Thrown for a failed Bee build and for compilation blocked during testing; the message
    /// carries the failure text.
    /// </summary>
    public class CompileFailedException : Exception
    {
        public CompileFailedException(string failureReason) : base(failureReason)
        {
        }
    }
    
    /// <summary>
    /// Runs a build-program delegate inside the current process and reports it to Bee as a program
    /// that has already exited.
    /// </summary>
    public class InProcessBuildProgram : RunnableProgram
    {
        /// <summary>
        /// Wraps a result that is already known: HasExited always returns true and WaitForExitAsync
        /// returns a completed task.
        /// </summary>
        private class FinishedProgram : RunningProgram
        {
            private readonly Result _result;

            public FinishedProgram(Result result, StdOutMode stdOutMode) : base(stdOutMode)
            {
                _result = result;
            }

            public override Task<Result> WaitForExitAsync(CancellationToken cancellationToken = default)
            {
                return Task.FromResult(_result);
            }

            public override bool HasExited(out Result result)
            {
               result = _result;
               return true;
            }
        }

        public Action<string[], string> BuildProgram { get; }

        private StdOutMode StdOutMode { get; }

        public InProcessBuildProgram(StdOutMode stdOutMode, Action<string[], string> buildProgram)
        {
            StdOutMode = stdOutMode;
            BuildProgram = buildProgram;
        }

        /// <summary>
        /// Runs the delegate synchronously on the calling thread before returning. An exception is
        /// not propagated; its text becomes the program output with exit code 1, so Bee sees an
        /// ordinary failed run.
        /// </summary>
        protected override RunningProgram StartImpl(string workingDirectory, String[] arguments, Dictionary<string, string> envVars)
        {
            var writer = new StringWriter();
            var exitCode = 0;
            try
            {
                // Remove surrounding quotes, bee already quotes these arguments, which causes double quoting
                var unquotedArgs = arguments.Select(a => a.Trim('"')).ToArray();
                BuildProgram(unquotedArgs, workingDirectory);
            }
            // ReSharper disable once CatchAllClause
            catch (Exception e)
            {
                writer.WriteLine(e.ToString());
                exitCode = 1;
            }

            return new FinishedProgram(new RunningProgram.Result()
            {
                Output = writer.ToString(),
                ExitCode = exitCode
            }, StdOutMode);
        }
    }
}
