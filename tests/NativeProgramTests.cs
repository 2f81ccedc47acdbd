/*
 * Drives the IL2CPP build logic directly for Linux, WebGL, Android and iOS, and inspects the
 * command lines of the actions it registers in Backend.Current without running them. Each test
 * lays out a minimal distribution and generated code in a temporary folder and replaces
 * Backend.Current. It then builds the GeneratedCode native program for one platform and calls
 * SetupSpecificConfiguration with a toolchain. Finally it finds single actions by name and file
 * and checks their flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Toolchain.Emscripten;
using NiceIO;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic;
using Unity.IL2CPP.Bee.BuildLogic.Android;
using Unity.IL2CPP.Bee.BuildLogic.Linux;
using Unity.IL2CPP.Bee.BuildLogic.WebGL;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, which matters because
    /// every test here replaces the static Backend.Current and reads its action list.
    /// </summary>
    [Collection("Backend.Current")]
    public class NativeProgramTests
    {
        /// <summary>
        /// A distribution the build logic compiles with the old class library (a one-file runtime,
        /// the collector's two sources, an empty prebuilt baselib), generated code of two sources
        /// and a header, and a fresh Backend.Current with its artifacts below root.
        /// </summary>
        static (EnvironmentData, NPath cpp) Prepare(NPath root, string baselibPlatform)
        {
            // Writes runtime and collector files with one function each. For both code generations
            // it also writes an archive holding only the ar signature, so baselib links as an
            // empty library.
            var environment = BuildLogicTests.NewEnvironment(root);
            var dist = root.Combine("dist");
            dist.Combine("libil2cpp/runtime.cpp").WriteAllText("extern \"C\" int il2cpp_runtime_answer() { return 42; }\n");
            dist.Combine("bdwgc/extra/gc.c").WriteAllText("int GC_stand_in(void) { return 1; }\n");
            dist.Combine("bdwgc/extra/krait_signal_handler.c").WriteAllText("int krait_stand_in(void) { return 0; }\n");
            foreach (var codeGen in new[] { "debug", "release" })
                dist.Combine($"build/baselib/{codeGen}_{baselibPlatform}/baselib.a").WriteAllText("!<arch>\n");

            var cpp = root.Combine("cpp");
            cpp.Combine("shared.h").WriteAllText("#pragma once\nint b();\nextern \"C\" int il2cpp_runtime_answer();\n");
            // a.cpp prints b(), the runtime's 42 and whether IL2CPP_DEBUG was defined; b.cpp only
            // compiles when the build defines IL2CPP_INCREMENTAL_TIME_SLICE and
            // IL2CPP_ENABLE_WRITE_BARRIERS.
            cpp.Combine("a.cpp").WriteAllText("#include <cstdio>\n#include \"shared.h\"\n#ifdef IL2CPP_DEBUG\n#define BUILT \"debug\"\n#else\n#define BUILT \"release\"\n#endif\nint main() { std::printf(\"%d %d %s\\n\", b(), il2cpp_runtime_answer(), BUILT); return 0; }\n");
            cpp.Combine("b.cpp").WriteAllText("#include \"shared.h\"\nint b() { return IL2CPP_INCREMENTAL_TIME_SLICE + IL2CPP_ENABLE_WRITE_BARRIERS; }\n");
            // A new Backend per test keeps the action list to this test's actions, so CommandFor
            // can demand exactly one match.
            Backend.Current = new Backend { ArtifactsPath = root.Combine("artifacts") };
            return (environment, cpp);
        }

        /// <summary>
        /// The values are chosen to be found again in command lines: port 4711 and time slice 3 as
        /// defines, warnings as errors as -Werror, and the two game flags passed through in order.
        /// </summary>
        static (CompilationSettings, SettingsForConversionAndCompilation) Settings(BuildConfiguration configuration, bool debugger) => (
            new CompilationSettings { Configuration = configuration, DebuggerPort = 4711, IncrementalGCTimeSlice = 3, TreatWarningsAsErrors = true, CompilerFlags = new[] { "-DGAME_FLAG=1", "-DOTHER_FLAG=2" } },
            new SettingsForConversionAndCompilation { Dotnetprofile = "unityaot-linux", EnableDebugger = debugger });

        /// <summary>
        /// Reads the conversion result from cpp with its Data and Symbols subfolders, makes the
        /// programs for an output named game, and keeps only the generated-code program.
        /// </summary>
        static NativeProgram GeneratedCode(EnvironmentData environment, PlatformBuildLogic platform, NPath cpp, SettingsForConversionAndCompilation shared) =>
            new BuildLogic(environment, new[] { platform })
                .NativeProgramsForConversionResults(ConversionResult.ConversionResultReadFromDisk(cpp, cpp.Combine("Data"), cpp.Combine("Symbols")), new CompilationRequest(), "game", shared)
                .GeneratedCode;

        /// <summary>
        /// Finds the one action with that name whose first input or first output has the file name;
        /// Single fails the test when none or several match.
        /// </summary>
        static string CommandFor(string actionName, string file) =>
            Backend.Current.Actions.Single(a => a.Name == actionName && (a.Inputs.FirstOrDefault()?.FileName == file || a.Outputs[0].FileName == file)).Shell.CommandLine;

        /// <summary>A Linux toolchain folder and sysroot made of links to this machine's clang and its root.</summary>
        static ToolChain MachineClangAsLinuxToolchain(NPath root, EnvironmentData environment)
        {
            // Links clang, clang++ and llvm-ar from /usr/bin into <root>/llvm/bin, and links the
            // x64 sysroot to the machine root, so the toolchain paths in the commands lie under
            // root.
            foreach (var tool in new[] { "clang", "clang++", "llvm-ar" })
                File.CreateSymbolicLink(root.Combine("llvm/bin").EnsureDirectoryExists().Combine(tool).ToString(), "/usr/bin/" + tool);
            File.CreateSymbolicLink(root.Combine("sdk/x86_64-unity-linux-gnu").EnsureDirectoryExists().Combine("sysroot").ToString(), "/");
            return new LinuxBuildLogic(environment).UserAvailableToolchainFor(Architecture.x64, root.Combine("llvm"), root.Combine("sdk/x86_64-unity-linux-gnu/sysroot"));
        }

        [Theory]
        [InlineData(BuildConfiguration.Debug, "-O0")]
        [InlineData(BuildConfiguration.Release, "-O2")]
        public void LinuxCompileAndLinkCommandLinesCarryTheSettings(BuildConfiguration configuration, string optimisation)
        {
            var root = BuildLogicTests.NewTempDirectory("nativeprogram");
            var (environment, cpp) = Prepare(root, "linux_x64");
            var (compilation, shared) = Settings(configuration, true);
            var toolchain = MachineClangAsLinuxToolchain(root, environment);
            var config = new CompilationRequestConfiguration(compilation, toolchain, shared, false);

            GeneratedCode(environment, new LinuxBuildLogic(environment), cpp, shared).SetupSpecificConfiguration(config, toolchain.ExecutableFormat);

            var compile = CommandFor("C_Linux_x64", "a.cpp");
            // Debug compiles with -O0 and Release with -O2; the command starts with the linked
            // clang++, the target triple and the linked sysroot.
            Assert.StartsWith($"{root}/llvm/bin/clang++ --target=x86_64-unity-linux-gnu --sysroot={root}/sdk/x86_64-unity-linux-gnu/sysroot -c -std=c++17 -fPIC {optimisation} ", compile);
            // IL2CPP_DEBUG=1 appears exactly when the configuration is Debug.
            Assert.Equal(configuration == BuildConfiguration.Debug, compile.Contains(" -DIL2CPP_DEBUG=1 "));
            // Each part is matched with spaces on both sides, so it must be a whole token; the two
            // game flags must stay adjacent and in order.
            foreach (var part in new[] { "-DIL2CPP_DEBUGGER_PORT=4711", "-DIL2CPP_ENABLE_WRITE_BARRIERS=1", "-DIL2CPP_INCREMENTAL_TIME_SLICE=3", "-DIL2CPP_MONO_DEBUGGER=1", "-Werror", "-Werror=missing-declarations", "-fexceptions", "-DGAME_FLAG=1 -DOTHER_FLAG=2", $"-I{cpp}", $"-I{root}/dist/libil2cpp" })
                Assert.Contains($" {part} ", compile);
            var library = root.Combine($"artifacts/il2cpp/{config.Identifier}/il2cpp.so");
            // The runtime objects are linked into il2cpp.so under artifacts/il2cpp/<configuration
            // identifier>.
            Assert.Contains($" -shared {root}/artifacts/il2cpp/{config.Identifier}/obj/runtime_", CommandFor("Link_Linux_x64", "il2cpp.so"));
            // The game link takes the objects of a.cpp and b.cpp, then the runtime library, any
            // rpath-link options, an $ORIGIN rpath quoted for the shell and --export-dynamic, and
            // writes artifacts/game/<identifier>/game.
            Assert.Matches($"^{Regex.Escape(root.ToString())}/llvm/bin/clang\\+\\+ --target=\\S+ --sysroot=\\S+ \\S+/[ab]_\\w+\\.o \\S+/[ab]_\\w+\\.o {Regex.Escape(library.ToString())}(?: -Wl,-rpath-link,\\S+)* '-Wl,-rpath,\\$ORIGIN' -Wl,--export-dynamic -o \\S+/artifacts/game/{config.Identifier}/game$", CommandFor("Link_Linux_x64", "game"));
        }

        /// <summary>
        /// Debug with the debugger brings threads, -O2 -g3, assertions, proxying main to a thread,
        /// a 2GB memory limit and preloading of the Data folder, but no -flto. Release without the
        /// debugger links with -O3 and no -pthread.
        /// </summary>
        [Theory]
        [InlineData(BuildConfiguration.Debug, true, new[] { "-pthread", "-O2", "-g3", "-s ASSERTIONS=1", "-s PROXY_TO_PTHREAD=1", "-s MAXIMUM_MEMORY=2GB", "--preload-file {0}/Data@/Data/" }, "-flto")]
        [InlineData(BuildConfiguration.Release, false, new[] { "-O3" }, "-pthread")]
        public void WebGLEmscriptenSettingsReachTheLink(BuildConfiguration configuration, bool debugger, string[] linkParts, string notInLink)
        {
            var root = BuildLogicTests.NewTempDirectory("nativeprogram");
            var (environment, cpp) = Prepare(root, "webgl_wasm");
            var (compilation, shared) = Settings(configuration, debugger);
            // The preload option names this folder; {0} in the expected parts is replaced by cpp.
            shared.DataFolder = cpp.Combine("Data");
            var webgl = new WebGLBuildLogic(environment);
            var toolchain = webgl.UserAvailableToolchainFor(EmscriptenArchitecture.Wasm, null);
            var config = new CompilationRequestConfiguration(compilation, toolchain, shared, false);

            GeneratedCode(environment, webgl, cpp, shared).SetupSpecificConfiguration(config, toolchain.ExecutableFormat);

            var compile = CommandFor("C_WebGL_wasm", "a.cpp");
            Assert.StartsWith("/usr/bin/em++ -c ", compile);
            // Only Release compiles with -flto.
            Assert.Equal(configuration == BuildConfiguration.Release, compile.Contains(" -flto "));
            var link = CommandFor("Link_WebGL_wasm", "game.js");
            Assert.StartsWith("/usr/bin/em++ ", link);
            Assert.Contains($"{root}/artifacts/il2cpp/{config.Identifier}/il2cpp.a", link);
            // These link settings are expected in both configurations.
            foreach (var part in linkParts.Concat(new[] { "-s TOTAL_STACK=524288", "-s MIN_CHROME_VERSION=75", "-s MIN_FIREFOX_VERSION=79", "-s ALLOW_MEMORY_GROWTH=1" }))
                Assert.Contains($" {string.Format(part, cpp)} ", link);
            Assert.DoesNotContain($" {notInLink} ", link);
            // game.wasm is an output of the same link action that writes game.js.
            Assert.Contains(root.Combine($"artifacts/game/{config.Identifier}/game.wasm"), Backend.Current.Actions.Single(a => a.Name == "Link_WebGL_wasm" && a.Outputs[0].FileName == "game.js").Outputs);
        }

        [Fact]
        public void AndroidFlagsReachTheCommands()
        {
            var root = BuildLogicTests.NewTempDirectory("nativeprogram");
            var (environment, cpp) = Prepare(root, "android_arm64");
            root.Combine("dist/external/xamarin-android").EnsureDirectoryExists();
            var ndk = root.Combine("ndk");
            // The NDK given on the command line is taken before the user's default one.
            foreach (var folder in new[] { ndk, root.Combine("ndk-default") })
            {
                // Both folders look like an NDK of revision 23.1 with a clang++ file, so either
                // one could be picked.
                folder.Combine("source.properties").WriteAllText("Pkg.Desc = Android NDK\nPkg.Revision = 23.1.7779620\n");
                folder.Combine("toolchains/llvm/prebuilt/linux-x86_64/bin/clang++").WriteAllText("");
            }
            var (compilation, shared) = Settings(BuildConfiguration.Debug, false);
            // With a static il2cpp the runtime is archived into il2cpp.a, which the archive action
            // checked below produces.
            shared.StaticLibIl2Cpp = true;
            var android = new AndroidBuildLogic(environment);
            ToolChain toolchain = null;
            // ANDROID_NDK_ROOT points at the other NDK only while the toolchain is created; the
            // bin paths checked below all lie under ndk.
            BuildLogicTests.WithEnvironmentVariable("ANDROID_NDK_ROOT", root.Combine("ndk-default").ToString(), () => toolchain = android.UserAvailableToolchainFor(Architecture.Arm64, ndk, null));
            var config = new CompilationRequestConfiguration(compilation, toolchain, shared, false);

            // The dynamic library format makes the game link write game.so.
            GeneratedCode(environment, android, cpp, shared).SetupSpecificConfiguration(config, toolchain.DynamicLibraryFormat);

            var bin = $"{ndk}/toolchains/llvm/prebuilt/linux-x86_64";
            var compile = CommandFor("C_Android_arm64", "a.cpp");
            // The target triple carries API level 21, and the sysroot is the NDK's prebuilt one.
            Assert.StartsWith($"{bin}/bin/clang++ --target=aarch64-linux-android21 --sysroot={bin}/sysroot -c -fPIC -O3 -g ", compile);
            // Sources compile against the precompiled header that the PCH action builds from
            // pch-cpp.hpp.
            Assert.Contains($" -include-pch {root}/artifacts/game/{config.Identifier}/obj/pch_cpp.pch ", compile);
            Assert.Contains(" -DFORCE_PINVOKE_libSystem_Security_Cryptography_Native_Android_INTERNAL ", compile);
            Assert.Contains($"-x c++-header -c -fPIC -O3 ", CommandFor("PCH_Android_arm64", "pch-cpp.hpp"));
            Assert.Contains(" --format=gnu rcs ", CommandFor("Archive_Android_arm64", "il2cpp.a"));
            var link = CommandFor("Link_Android_arm64", "game.so");
            // Each of these must be a whole token in the game.so link.
            foreach (var part in new[] { "-shared", "-llog", "-Wl,-z,noexecstack", "-Wl,--export-dynamic", "-Wl,--wrap=sigaction" })
                Assert.Contains($" {part} ", link);
        }

        /// <summary>
        /// With the new class library, the platform's native class-library parts get the defines of
        /// their own library and of the architecture they are built for (here the x64 simulator).
        /// </summary>
        [Theory]
        [InlineData("iOS", "x64", "C_IOS_x64", "pal_io.c", " -DHOST_64BIT -DHOST_AMD64 -DTARGET_64BIT -DTARGET_AMD64 ", "ARM64")]
        [InlineData("WebGL", "EmscriptenJavaScript", "C_WebGL_wasm", "pal_locale.c", " -DTARGET_WASM ", "ZLIB")]
        public void NewClassLibraryPartsGetTheDefinesOfTheirLibraryAndArchitecture(string platform, string architecture, string action, string source, string defines, string absent)
        {
            var root = BuildLogicTests.NewTempDirectory("nativeprogram");
            var environment = BuildLogicTests.NewEnvironment(root, "unityaot2-linux");
            // Sets the unityaot2 profile with the class-library directory under root, and the next
            // lines create the platform's il2cpp folder, named IOS for iOS.
            environment.SkipNativeDependencies = true;
            environment.BclDistributionDirectory = root.Combine("bcl").ToString();
            root.Combine($"dist/Platforms/{(platform == "iOS" ? "IOS" : platform)}/il2cpp").EnsureDirectoryExists();
            var cpp = root.Combine("cpp");
            cpp.Combine("a.cpp").WriteAllText("int main() { return 0; }\n");
            Backend.Current = new Backend { ArtifactsPath = root.Combine("artifacts") };
            var logic = PlatformBuildLogic.GetPlatformBuildLogic(platform, environment);
            // Platform and architecture are looked up by name.
            var toolchain = logic.UserAvailableToolchainFor(BeeArchitectures.For(architecture), "/xcode", "/sdk", true);
            var shared = new SettingsForConversionAndCompilation { Dotnetprofile = "unityaot2-linux" };
            var config = new CompilationRequestConfiguration(new CompilationSettings(), toolchain, shared, false);

            GeneratedCode(environment, logic, cpp, shared).SetupSpecificConfiguration(config, toolchain.DynamicLibraryFormat);

            var compile = CommandFor(action, source);
            // Defines are matched as a run of whole tokens, while absent is matched as a plain
            // substring, so ARM64 or ZLIB anywhere in the command fails the case.
            Assert.Contains(defines, compile);
            Assert.DoesNotContain(absent, compile);
        }
    }
}
