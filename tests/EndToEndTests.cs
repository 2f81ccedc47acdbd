/*
 * Runs the built compiler front end as a separate dotnet process, in a fresh temporary folder per
 * test, and judges it only by exit code, combined output and the files it leaves. Linux runs use
 * the host's clang with the host root linked in as the sysroot. Each Linux or WebGL run first
 * builds baselib with a shell script. The tests cover compiling and running a program, incremental
 * rebuilds, compile errors, conversion inside and outside the build graph, WebGL output, rejected
 * requests, and a command-line round trip.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Api.Attributes;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program as a user runs it: `dotnet Unity.IL2CPP.dll …` (the start, copied beside the
    /// tests with the back end and the stand-in distribution), in a fresh folder per test.
    /// </summary>
    public class EndToEndTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder, which
        /// Dispose deletes recursively.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("e2e").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void LinuxCompilesOnceRebuildsOnRequestAndReportsCompileErrors()
        {
            Write("cpp/greeting.h", "#pragma once\nconst char* Greeting();\nconst char* Name();\n");
            Write("cpp/greeting.cpp", "#include \"greeting.h\"\nconst char* Greeting() { return \"hello\"; }\n");
            Write("cpp/name.cpp", "#include \"greeting.h\"\nconst char* Name() { return \"two sources\"; }\n");
            Write("cpp/main.cpp", "#include <cstdio>\n#include \"greeting.h\"\nint main() { std::printf(\"%s from %s\\n\", Greeting(), Name()); return 0; }\n");
            // Kept as one argument list so the later runs repeat the same request, differing only
            // in the options appended to it.
            var compile = Linux("--compile-cpp", "--generatedcppdir=cpp");
            const string block = "--testing-option=BlockCompilationForTesting";

            AssertSucceeds(compile);
            // The program is run from the output path that Linux() gives, relative to the test
            // folder; the printed line needs Greeting from greeting.cpp and Name from name.cpp.
            Assert.Equal((0, "hello from two sources\n"), Run(Path.Combine(_dir, "out/game")));
            // With nothing changed the build is already up to date, so the blocking option is
            // never reached; forcing a rebuild makes compilation happen, so that run fails with
            // the block message.
            AssertSucceeds(compile.Append(block).ToArray());
            Assert.Contains("Compilation has been blocked for testing purposes", Fails(compile.Append(block).Append("--forcerebuild").ToArray()));

            Write("cpp/name.cpp", "const char* Name() { return undeclared_name; }\n");
            Assert.Contains("cpp/name.cpp:1:29: error: use of undeclared identifier 'undeclared_name'", Fails(compile));
        }

        [Fact]
        public void ConversionInTheGraphIsCompiledIntoTheProgram()
        {
            // Converts the assembly holding ConversionRequest and compiles the result in one run,
            // with the conversion done inside the build graph.
            AssertSucceeds(Linux("--convert-to-cpp", "--compile-cpp", "--convert-in-graph", $"--assembly={typeof(ConversionRequest).Assembly.Location}", "--generatedcppdir=gen"));

            // The converter wrote the sources while the graph ran, so the build program ran again to compile them.
            var (exitCode, output) = Run(Path.Combine(_dir, "out/game"));
            Assert.Equal(0, exitCode);
            Assert.Contains("assembly: Unity.IL2CPP.Api\n", output);
            Assert.Contains("metadata: ", output);
        }

        [Fact]
        public void ConvertOnlyWritesTheSourcesAndMetadataAndBuildsNothing()
        {
            var assemblies = new[] { typeof(ConversionRequest).Assembly.GetName().Name, typeof(OptionObjectsGraph).Assembly.GetName().Name };
            // Passes each of the two assemblies by its file in the test's own output folder.
            AssertSucceeds(new[] { "--convert-to-cpp", "--generatedcppdir=gen" }.Concat(assemblies.Select(a => $"--assembly={Path.Combine(AppContext.BaseDirectory, a + ".dll")}")).ToArray());

            // Exactly three sources appear, sorted by name: the entry point and one per assembly,
            // with the dots of its name turned into underscores.
            Assert.Equal(new[] { "Il2CppEntryPoint.cpp", "Unity_Api_Attributes.cpp", "Unity_IL2CPP_Api.cpp" }, Directory.GetFiles(Path.Combine(_dir, "gen"), "*.cpp").Select(Path.GetFileName).Order());
            // The metadata file must contain each assembly name followed by a space.
            Assert.All(assemblies, a => Assert.Contains(a + " ", File.ReadAllText(Path.Combine(_dir, "gen/Data/Metadata/global-metadata.dat"))));
            // No artifacts folder means nothing was built.
            Assert.False(Directory.Exists(Path.Combine(_dir, "artifacts")));
        }

        [Fact]
        public void WebGLMakesTheScriptAndWasmPair()
        {
            Write("cpp/main.cpp", "#include <cstdio>\nint main() { std::printf(\"hello wasm\\n\"); return 0; }\n");
            AssertSucceeds("--compile-cpp", "--platform=WebGL", "--architecture=EmscriptenJavaScript", "--dotnetprofile=UnityAot-Linux", "--generatedcppdir=cpp",
                "--outputpath=out/game.js", "--cachedirectory=cache", $"--baselib-directory={Baselib("webgl")}");

            // With --outputpath ending in .js, the link leaves game.wasm beside game.js.
            Assert.True(File.Exists(Path.Combine(_dir, "out/game.js")) && File.Exists(Path.Combine(_dir, "out/game.wasm")));
        }

        /// <summary>
        /// The two unityaot2 cases show the rule works both ways: giving neither the BCL
        /// distribution directory nor the skip option fails, and so does giving both.
        /// </summary>
        [Theory]
        [InlineData("Unable to detect any compatible Android NDK installation", "--platform=Android", "--architecture=arm64", "--dotnetprofile=UnityAot-Linux", "--cachedirectory=cache")]
        [InlineData("iOS builds are not supported on this platform", "--platform=iOS", "--architecture=arm64", "--dotnetprofile=UnityAot-Linux", "--cachedirectory=cache")]
        [InlineData("Mac builds are not supported on this platform", "--platform=MacOSX", "--architecture=x64", "--dotnetprofile=UnityAot-Linux", "--cachedirectory=cache")]
        [InlineData("Cachedirectory needs to be set", "--platform=Linux", "--architecture=x64", "--dotnetprofile=UnityAot-Linux")]
        [InlineData("Exactly one of BclDistributionDirectory or SkipNativeDependencies", "--dotnetprofile=unityaot2", "--cachedirectory=cache")]
        [InlineData("Exactly one of BclDistributionDirectory or SkipNativeDependencies", "--dotnetprofile=unityaot2", "--cachedirectory=cache", "--bcl-distribution-directory=bcl", "--skip-native-dependencies")]
        [InlineData("Unknown option '--colour=blue'", "--colour=blue")]
        public void BadRequestsFailWithTheirReason(string reason, params string[] args)
        {
            // Creates the folder that every case names with --generatedcppdir; all cases share the
            // three leading options and add their own.
            Directory.CreateDirectory(Path.Combine(_dir, "cpp"));
            Assert.Contains(reason, Fails(new[] { "--compile-cpp", "--generatedcppdir=cpp", "--outputpath=out/game" }.Concat(args).ToArray()));
        }

        [Fact]
        public void TheStartReadsWhatTheCommandLineWriterWrites()
        {
            // Sets array, flag-combination and enum values so the round trip covers more than
            // plain switches.
            var arguments = new Il2CppCommandLineArguments { CompileCpp = true };
            arguments.CompilationRequest.AdditionalDefines = new[] { "A=1", "B" };
            arguments.CompilationRequest.Settings.IntrinsicsFeatures = new[] { IntrinsicsFeatureFlags.AVX2 | IntrinsicsFeatureFlags.FMA };
            arguments.CompilationRequest.Settings.Configuration = BuildConfiguration.Release;
            arguments.ConversionRequest.Settings.TestingOption = TestingOptions.BlockCompilationForTesting;
            var commandLine = OptionObjectsGraph.ToCommandLine(arguments).ToArray();

            // Writing the arguments, parsing that command line with the program's own parser and
            // writing the result again must give the same list, so writer and parser agree on
            // these fields.
            Assert.Equal(commandLine, OptionObjectsGraph.ToCommandLine(Unity.IL2CPP.Program.Parse(commandLine)));
        }

        /// <summary>
        /// The host's clang and its own root as the sysroot, for the machine's own architecture, laid
        /// out as the Linux build logic expects a sysroot: &lt;folder&gt;/&lt;target triple&gt;/sysroot.
        /// </summary>
        string[] Linux(params string[] args)
        {
            // Any operating-system architecture other than Arm64 is taken as x64.
            var (architecture, triple) = RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64
                ? ("arm64", "aarch64-unity-linux-gnu")
                : ("x64", "x86_64-unity-linux-gnu");
            var sysroot = Path.Combine(_dir, $"sdk/{triple}/sysroot");
            Directory.CreateDirectory(Path.GetDirectoryName(sysroot));
            // The link's parent folder must exist before the link is created.
            Directory.CreateSymbolicLink(sysroot, "/");
            // The fixed Linux options follow the caller's, and the output, cache and baselib paths
            // all sit inside the test folder.
            return args.Concat(new[] { "--platform=Linux", $"--architecture={architecture}", "--tool-chain-path=/usr", $"--sys-root-path={sysroot}", "--dotnetprofile=UnityAot-Linux",
                "--outputpath=out/game", "--cachedirectory=cache", $"--baselib-directory={Baselib("linux")}" }).ToArray();
        }

        // Baselib comes prebuilt with the product; the stand-in distribution builds it from its source.
        string Baselib(string target)
        {
            var folder = Path.Combine(_dir, "baselib-" + target);
            // Runs build-baselib.sh from the distribution root with the target and destination,
            // and fails the test unless the script exits with 0.
            Assert.Equal(0, Run("sh", CommonPaths.Il2CppRoot.Combine("build-baselib.sh"), target, folder).ExitCode);
            return folder;
        }

        void Write(string file, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_dir, file)));
            File.WriteAllText(Path.Combine(_dir, file), text);
        }

        void AssertSucceeds(params string[] args)
        {
            var (exitCode, output) = Start(args);
            // The process output becomes the failure message, so a failed run shows why.
            Assert.True(exitCode == 0, output);
        }

        string Fails(string[] args)
        {
            var (exitCode, output) = Start(args);
            // Callers get the combined output to search for the expected reason.
            Assert.NotEqual(0, exitCode);
            return output;
        }

        (int ExitCode, string Output) Start(string[] args) => Run("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Unity.IL2CPP.dll") }.Concat(args).ToArray());

        (int ExitCode, string Output) Run(string program, params string[] args)
        {
            // The working directory is the test folder, so relative options such as out/game and
            // cache land inside it.
            var info = new ProcessStartInfo(program, args) { WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true };
            using var process = Process.Start(info);
            // Standard error is drained asynchronously while standard output is read to its end,
            // so neither pipe can fill and stall the child; the result is stdout followed by
            // stderr, not interleaved.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd() + error.Result;
            // WaitForExit comes before ExitCode, which is only available once the process has
            // ended.
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }
}
