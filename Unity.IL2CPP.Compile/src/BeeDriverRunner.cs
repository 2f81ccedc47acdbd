/*
 * Runs an IL2CPP build through the Bee driver. ExecuteIl2Cpp pairs an in-process build program
 * that runs BuildProgram.Main with an external bee_backend process set up by BackendProgram, then
 * blocks until the build finishes. The CompileStdoutMode from the compilation request sets the
 * stdout mode of both programs, through ProgramStdoutMode and BackendStdoutMode, and also decides
 * which node outputs are echoed afterwards. After the build it prints node output, may throw when
 * compilation is blocked for testing, and hands any trace file to the profiler before returning
 * the driver result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.BeeDriver;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Common;
using NiceIO;
using Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram;
using Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram.Data;

namespace Unity.IL2CPP.Compile
{
    public static class BeeDriverRunner
    {
        public static BeeDriverResult ExecuteIl2Cpp(Unity.TinyProfiler.TinyProfiler2 tinyProfiler, Il2CppCommandLineArguments il2CppCommandLineArguments, NPath buildStateDir, out string dagFileJson, IL2CPPExeBuildProgramData dataForBuildProgram)
        {
            // Read once and used three times: for the build program's stdout mode, for the
            // backend's stdout mode, and to filter the node outputs echoed after the build.
            var compileStdoutMode = il2CppCommandLineArguments.CompilationRequest.CompileStdoutMode;
            var buildProgram = new InProcessBuildProgram(ProgramStdoutMode(compileStdoutMode), BuildProgram.Main);
            // BeeJobs becomes the backend's --threads value unless BEE_BUILD_THREADS is set; see
            // BackendProgram.
            var backendProgram = BackendProgram(BackendStdoutMode(compileStdoutMode), il2CppCommandLineArguments.CompilationRequest.BeeJobs);
            // ContinueBuildingAfterFirstFailure lets every independent node run, so the loop below
            // can print the output of all failing nodes, not only the first one.
            var request = new BuildRequest
            {
                BuildProgram = buildProgram,
                BackendProgram = backendProgram,
                BuildStateDirectory = buildStateDir,
                ProjectRoot = NPath.CurrentDirectory,
                ContinueBuildingAfterFirstFailure = true,
                ProfilerMode = il2CppCommandLineArguments.SettingsForConversionAndCompilation.ProfilerReport? ProfilerMode.GenerateTraceEvents : ProfilerMode.Disabled,
                DagName = "bee",
                DeferDagVerification = false,
                Target = BuildProgram.FinalProgramAlias,
            };
            // The data is supplied as a delegate that returns the same instance captured here.
            request.DataForBuildProgram.Add(() => dataForBuildProgram);
            // Waits synchronously; GetAwaiter().GetResult() rethrows a faulted task's exception
            // directly instead of wrapping it in an AggregateException.
            var result = BeeDriver.BuildAsync(request).TaskObject.GetAwaiter().GetResult();
            dagFileJson = result.DagJsonFile;
            // Output of a failing node is always printed. Output of a successful node is printed
            // only in Structured mode, and only when its annotation starts with "IL2CPP".
            foreach (var nodeFinishedMessage in result.NodeFinishedMessages)
            {
                if (nodeFinishedMessage.ExitCode != 0)
                {
                    ConsoleOutput.Always.WriteLine(nodeFinishedMessage.Output);
                }
                else
                {
                    if (compileStdoutMode == CompileStdoutMode.Structured)
                    {
                        //we assume the output from bee.exe is structured
                        //since we're writing output from nodes to console, we want to guarantee a newline, in case the native compiler
                        //didn't write a newline at the end of its output.
                        if (nodeFinishedMessage.Node.Annotation.StartsWith("IL2CPP"))
                            ConsoleOutput.Always.WriteLine(nodeFinishedMessage.Output);
                    }
                }
            }

            // Any finished node whose annotation does not start with "CopyFiles" counts as
            // compilation. For example, if only CopyFiles nodes ran, nothing is thrown; one IL2CPP
            // node makes the build fail and lists its annotation.
            if (il2CppCommandLineArguments.ConversionRequest.Settings.TestingOption.HasFlag(TestingOptions.BlockCompilationForTesting))
            {
                var allnodes = result.NodeFinishedMessages.Where(n => !n.Node.Annotation.StartsWith("CopyFiles")).ToArray();
                if (allnodes.Any())
                {
                    var message = $"Compilation has been blocked for testing purposes.   The following files needed to be compiled\n{string.Join("\n", allnodes.Select(r => r.Node.Annotation))}";
                    throw new CompileFailedException(message);
                }
            }

            // A null path means no trace file was written, for example when ProfilerMode is
            // Disabled.
            var tracelogPath = result.ProfileOutputWritingTask.GetAwaiter().GetResult();
            if (tracelogPath != null)
            {
                //now, let's hook that tracelog into the manager so it will take care of merging that whole thing into one big
                //trace event file.
                tinyProfiler.AddExternalTraceEventsFile(tracelogPath);
            }

            return result;
        }

        /// <summary>
        /// Maps the compile mode to the build program's stdout: Verbatim stays Verbatim and
        /// Structured attaches to the parent; any other value throws.
        /// </summary>
        private static StdOutMode ProgramStdoutMode(CompileStdoutMode compileStdoutMode)
        {
            switch (compileStdoutMode)
            {
                case CompileStdoutMode.Verbatim: return StdOutMode.Verbatim;
                case CompileStdoutMode.Structured: return StdOutMode.AttachToParent;
                default: throw new ArgumentException($"Unhandled value {compileStdoutMode}");
            }
        }

        /// <summary>
        /// In Verbatim mode the backend's output is captured but not streamed, so the console sees
        /// it only through the node messages printed in ExecuteIl2Cpp.
        /// </summary>
        private static StdOutMode BackendStdoutMode(CompileStdoutMode compileStdoutMode)
        {
            switch (compileStdoutMode)
            {
                case CompileStdoutMode.Verbatim: return StdOutMode.CaptureButDontStream;
                case CompileStdoutMode.Structured: return StdOutMode.AttachToParent;
                default: throw new ArgumentException($"Unhandled value {compileStdoutMode}");
            }
        }

        /// <summary>
        /// Finds bee_backend at
        /// &lt;AppContext.BaseDirectory&gt;/bee_backend/&lt;os&gt;-&lt;arch&gt;/bee_backend plus
        /// the platform extension. For example, a 64-bit Windows process gets
        /// bee_backend/win-x64/bee_backend.exe; macOS and Linux get no extension.
        /// </summary>
        public static SystemProcessRunnableProgram BackendProgram(StdOutMode stdOutMode, int threads)
        {
            var il2CPPDirectory = new NPath(AppContext.BaseDirectory);
            
            NPath BackendExecutableNPath(NPath directory, string beeLocation)
            {
                var extention = PlatformUtils.Pick(win: ".exe", linux: "", osx: "");
                return directory.Combine($"{beeLocation}/bee_backend{extention}");
            }

            string GetOperationSystemName()
            {
                return PlatformUtils.Pick(win: "win", osx: "mac", linux: "linux");
            }

            string GetArchitectuerName()
            {
                // Lowercased process architecture, for example X64 becomes "x64" and Arm64 becomes
                // "arm64"; on Linux "x64" is used whatever the architecture.
                var arch = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString().ToLower();
                return PlatformUtils.Pick(win: arch, osx: arch, linux: "x64");
            }
            
            bool UseLocalBeeBackend()
            {
                return false;
            }

            var backendExecutable = BackendExecutableNPath(il2CPPDirectory, $"bee_backend/{GetOperationSystemName()}-{GetArchitectuerName()}");
            var envVars = new Dictionary<string, string>();
            // This variable is given to the backend process's environment.
            envVars["CHROMETRACE_TIMEOFFSET"] = "unixepoch";

            if (UseLocalBeeBackend())
            {
                backendExecutable = "c:/bee/build/windows-x86_64/debug/bee_backend.exe";
                envVars["GIVE_DEBUGGER_CHANCE_TO_ATTACH"] = "1";
            }
            var arguments = new List<string> { "--verbose" };
            // When BEE_BUILD_THREADS has a non-empty value, no --threads argument is added and the
            // threads parameter (BeeJobs) is ignored.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BEE_BUILD_THREADS")))
            {
                arguments.Add($"--threads={threads}");    
            }
            
            return new SystemProcessRunnableProgram(backendExecutable, arguments.ToArray(), envVars, stdOutMode);
        }
    }
}
