/*
 * Tests how BuildLogic sets up converter and linker actions on a fresh Backend.Current, its
 * compile command line, its environment updates that depend on the class library, and the
 * optimisation level it chooses for each build configuration. NewEnvironment lays out a minimal
 * distribution on disk and runs UpdateEnvironmentData on it. LinuxConfig builds a clang
 * configuration for a toolchain that need not exist, and WithEnvironmentVariable sets a variable
 * around a single call. Tests that assign Backend.Current share a collection with parallel runs
 * turned off, because that property is shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bee.Core;
using Bee.NativeProgramSupport;
using NiceIO;
using Unity.Api.Attributes;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic;
using Unity.IL2CPP.Bee.BuildLogic.Linux;
using Unity.Linker.Api;
using Xunit;

namespace Tests
{
    /// <summary>Tests that install their own Backend.Current run one at a time.</summary>
    [CollectionDefinition("Backend.Current", DisableParallelization = true)]
    public class BackendCollection { }

    [Collection("Backend.Current")]
    public class BuildLogicTests
    {
        /// <summary>
        /// Each call creates a new, uniquely named folder under the system temporary path.
        /// </summary>
        internal static NPath NewTempDirectory(string name) => Directory.CreateTempSubdirectory(name).FullName.ToNPath();

        /// <summary>
        /// A distribution with the folders BuildLogic lists when it is created, a converter folder
        /// and a linker folder, prepared for the given class library profile.
        /// </summary>
        internal static EnvironmentData NewEnvironment(NPath root, string profile = "unityaot-linux")
        {
            // Creates the listed distribution folders and empty converter and linker files, so the
            // paths that BuildLogic checks exist.
            foreach (var folder in new[] { "libil2cpp", "external/icu/icu/icu4c/source/common", "external/icu/icu/icu4c/source/stubdata", "external/icu/icu/icu4c/source/i18n" })
                root.Combine("dist", folder).EnsureDirectoryExists();
            root.Combine("il2cpp/il2cpp.dll").CreateFile();
            root.Combine("linker/UnityLinker.dll").CreateFile();
            var environment = new EnvironmentData
            {
                Il2CppDistributionDirectory = root.Combine("dist"),
                DirectoryHoldingIL2CPP = root.Combine("il2cpp"),
                DirectoryHoldingUnityLinker = root.Combine("linker"),
                Il2CppInvocationString = "il2cpp-run",
                LinkerInvocationString = "linker-run",
                LibIL2CPPDirectoryName = "libil2cpp",
            };
            // Applying the profile here gives each test an environment that is already updated for
            // that class library.
            BuildLogic.UpdateEnvironmentData(environment, new SettingsForConversionAndCompilation { Dotnetprofile = profile });
            return environment;
        }

        /// <summary>A Linux clang configuration over a toolchain and sysroot below root (they need not exist).</summary>
        internal static CompilationRequestConfiguration LinuxConfig(NPath root, EnvironmentData environment, BuildConfiguration configuration = BuildConfiguration.Release, SettingsForConversionAndCompilation settings = null, CompilationSettings compilationSettings = null)
        {
            var toolchain = new LinuxBuildLogic(environment).UserAvailableToolchainFor(Architecture.x64, root.Combine("llvm"), root.Combine("sdk/x86_64-unity-linux-gnu/sysroot"));
            // A settings object passed in is changed in place: its Configuration is overwritten
            // with the requested one.
            compilationSettings ??= new CompilationSettings();
            compilationSettings.Configuration = configuration;
            return new CompilationRequestConfiguration(compilationSettings, toolchain, settings ?? new SettingsForConversionAndCompilation(), false);
        }

        internal static void WithEnvironmentVariable(string name, string value, Action action)
        {
            Environment.SetEnvironmentVariable(name, value);
            try { action(); }
            finally { Environment.SetEnvironmentVariable(name, null); }
        }

        [Fact]
        public void SetupConversionRecordsTheConverterRun()
        {
            var root = NewTempDirectory("buildlogic");
            var environment = NewEnvironment(root);
            var game = root.Combine("in/Game.dll").CreateFile();
            var responseFile = root.Combine("in/more.rsp").CreateFile();
            var cpp = root.Combine("out/cpp");
            var request = new ConversionRequest { Assembly = new[] { game.ToString(), responseFile.ToString() }, Generatedcppdir = cpp };
            var settings = new SettingsForConversionAndCompilation { Dotnetprofile = "unityaot-linux" };
            // SetupConversion records its action on Backend.Current, so the test installs a fresh
            // backend and inspects only that action.
            Backend.Current = new Backend();

            // The environment variable is set only while SetupConversion runs, so the setup must
            // read it then.
            WithEnvironmentVariable("IL2CPP_ADDITIONAL_ARGS", "--from-env a", () => new BuildLogic(environment, Array.Empty<PlatformBuildLogic>()).SetupConversion(request, settings, new[] { "--given" }));

            var action = Assert.Single(Backend.Current.Actions);
            Assert.Equal("IL2CPP_CodeGen", action.Name);
            Assert.Equal("il2cpp-run", action.Shell.Command);
            Assert.True(action.Shell.ResponseFile);
            var arguments = action.Shell.Arguments;
            Assert.Equal("--convert-to-cpp", arguments[0]);
            Assert.DoesNotContain("--compile-cpp", arguments);
            Assert.Contains($"--assembly={game}", arguments);
            Assert.Contains($"--generatedcppdir={cpp}", arguments);
            // The variable's value stays a single, unsplit argument and comes before the caller's
            // extra arguments.
            Assert.Equal(new[] { "--from-env a", "--given" }, arguments.TakeLast(2));

            // Data and Symbols default to folders of the generated C++ folder, and are outputs.
            Assert.Equal($"{cpp}/Data", settings.DataFolder);
            Assert.Equal($"{cpp}/Symbols", request.SymbolsFolder);
            Assert.Equal(new NPath[] { cpp, $"{cpp}/Data", $"{cpp}/Symbols" }, action.OutputDirectories.OrderBy(p => p.ToString()));
            Assert.Contains(root.Combine("il2cpp/il2cpp.dll"), action.Inputs);
            Assert.Contains(game, action.Inputs);
            // A .rsp entry in Assembly is not declared as an input, although the .dll passed
            // alongside it is.
            Assert.DoesNotContain(responseFile, action.Inputs);
        }

        [Theory]
        [InlineData("mine.traceevents", true)]
        [InlineData("mine.json", false)]
        public void ConversionKeepsOnlyATraceEventsProfilerFile(string given, bool kept)
        {
            var root = NewTempDirectory("buildlogic");
            // A profiler path that does not end in .traceevents is replaced by a generated name
            // under the artifacts folder.
            var settings = new SettingsForConversionAndCompilation { ProfilerReport = true, ProfilerOutputFile = root.Combine(given) };
            Backend.Current = new Backend { ArtifactsPath = root.Combine("artifacts") };

            new BuildLogic(NewEnvironment(root), Array.Empty<PlatformBuildLogic>()).SetupConversion(new ConversionRequest { Generatedcppdir = root.Combine("cpp") }, settings);

            var action = Assert.Single(Backend.Current.Actions);
            if (kept)
                Assert.Equal(root.Combine(given).ToString(), settings.ProfilerOutputFile);
            else
                Assert.Matches($"^{root}/artifacts/il2cpp_conv_[0-9a-f]{{4}}\\.traceevents$", settings.ProfilerOutputFile);
            // Whichever path is kept is written back into the settings and used both as the
            // action's profiler output and as a declared output.
            Assert.Equal(settings.ProfilerOutputFile, action.Shell.ProfilerOutput);
            Assert.Contains(settings.ProfilerOutputFile.ToNPath(), action.Outputs);
        }

        [Fact]
        public void SetupLinkRecordsTheLinkerRun()
        {
            var root = NewTempDirectory("buildlogic");
            var game = root.Combine("in/Game.dll").CreateFile();
            var linked = root.Combine("linked");
            var request = new LinkRequest { IncludeAssembly = new[] { game.ToString() }, Out = linked };
            Backend.Current = new Backend();

            FilesBundle bundle = null;
            // The linker reads its extra arguments the same way as the converter: the environment
            // variable's value, then the caller's arguments.
            WithEnvironmentVariable("UNITYLINKER_ADDITIONAL_ARGS", "--from-env", () => bundle = new BuildLogic(NewEnvironment(root), Array.Empty<PlatformBuildLogic>()).SetupLink(request, new[] { "--given" }));

            var action = Assert.Single(Backend.Current.Actions);
            Assert.Equal("UnityLinker", action.Name);
            Assert.Equal("linker-run", action.Shell.Command);
            Assert.Contains($"--include-assembly={game}", action.Shell.Arguments);
            Assert.Equal(new[] { "--from-env", "--given" }, action.Shell.Arguments.TakeLast(2));
            // The inputs are exactly the assembly and the linker dll, in that order, and the
            // single output folder is also the location of the returned bundle.
            Assert.Equal(new[] { game, root.Combine("linker/UnityLinker.dll") }, action.Inputs);
            Assert.Equal(new[] { linked }, action.OutputDirectories);
            Assert.Equal(linked, bundle.Location);
        }

        [Fact]
        public void CompileCommandLineAsksForCompilingOnly()
        {
            var root = NewTempDirectory("buildlogic");
            // The nested initializer assigns into the request's existing Settings object instead
            // of replacing it.
            var request = new CompilationRequest { Outputpath = "out/game", Settings = { Configuration = BuildConfiguration.Release } };

            // The command line is built without any Backend; flags from the settings, such as the
            // debugger flag, appear alongside the request's own flags.
            var arguments = new BuildLogic(NewEnvironment(root), Array.Empty<PlatformBuildLogic>()).IL2CPPCompileCppCommandLineFor(request, new SettingsForConversionAndCompilation { EnableDebugger = true });

            Assert.Equal("--compile-cpp", arguments[0]);
            Assert.DoesNotContain("--convert-to-cpp", arguments);
            Assert.Contains("--outputpath=out/game", arguments);
            Assert.Contains("--configuration=Release", arguments);
            Assert.Contains("--enable-debugger", arguments);
        }

        /// <summary>
        /// A null profile is treated as the new class library, and invariant globalization adds its
        /// define; the unityaot-linux profile adds no define even with invariant globalization.
        /// </summary>
        [Theory]
        [InlineData(null, DotnetRuntimeFeatures.GlobalizationInvariant, true, new[] { "KEEP", "MONO_NET8_BCL=1", "IL2CPP_SYSTEM_GLOBALIZATION_INVARIANT=1" }, "icalls/")]
        [InlineData("unityaot2-linux", DotnetRuntimeFeatures.FullGlobalization, true, new[] { "KEEP", "MONO_NET8_BCL=1" }, "mono/")]
        [InlineData("unityaot-linux", DotnetRuntimeFeatures.GlobalizationInvariant, false, new[] { "KEEP" }, "intrinsics/")]
        public void UpdateEnvironmentDataAppendsForTheClassLibrary(string profile, DotnetRuntimeFeatures features, bool newBcl, string[] defines, string excluded)
        {
            // Existing defines and exclude paths are appended to, not replaced, so KEEP and keep/
            // stay first.
            var environment = new EnvironmentData { AdditionalDefines = new[] { "KEEP" }, LibIl2CppExcludePaths = new[] { "keep/" } };

            BuildLogic.UpdateEnvironmentData(environment, new SettingsForConversionAndCompilation { Dotnetprofile = profile, DotnetRuntimeFeature = features });

            Assert.Equal(newBcl, environment.UsingNewBcl);
            Assert.Equal(features, environment.DotnetRuntimeFeatures);
            Assert.Equal(defines, environment.AdditionalDefines);
            Assert.Equal("keep/", environment.LibIl2CppExcludePaths[0]);
            // Each case adds a different libil2cpp folder to the exclusions.
            Assert.Contains(excluded, environment.LibIl2CppExcludePaths);
        }

        /// <summary>
        /// Debug and Development compile the generated code unoptimised, Release optimises it for
        /// speed and MinSizeRel for size.
        /// </summary>
        [Theory]
        [InlineData(BuildConfiguration.Debug, OptimizationLevel.Disabled)]
        [InlineData(BuildConfiguration.Release, OptimizationLevel.FromSpeed)]
        [InlineData(BuildConfiguration.MinSizeRel, OptimizationLevel.FromSize)]
        [InlineData(BuildConfiguration.Development, OptimizationLevel.Disabled)]
        public void GeneratedCodeIsOptimisedPerConfiguration(BuildConfiguration configuration, OptimizationLevel expected)
        {
            var root = NewTempDirectory("buildlogic");
            var environment = NewEnvironment(root);
            var conversion = ConversionResult.ConversionResultReadFromDisk(root.Combine("cpp"), root.Combine("data"), root.Combine("symbols"));

            // Only the GeneratedCode program is inspected, and its compiler settings are resolved
            // for the configuration that LinuxConfig builds.
            var program = new BuildLogic(environment, Array.Empty<PlatformBuildLogic>())
                .NativeProgramsForConversionResults(conversion, new CompilationRequest(), "game", new SettingsForConversionAndCompilation()).GeneratedCode;

            Assert.Equal(expected, program.CompilerSettingsFor(LinuxConfig(root, environment, configuration)).OptimizationLevel);
        }
    }
}
