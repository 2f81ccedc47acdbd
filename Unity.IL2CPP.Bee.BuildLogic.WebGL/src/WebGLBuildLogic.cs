/*
 * Configures IL2CPP native builds for the WebGL target on top of the clang-based platform logic,
 * choosing an Emscripten toolchain and adding compiler, linker and library settings per build
 * configuration. When the new BCL is used, the .NET native shim programs (System.Native,
 * compression, and globalization when static ICU is available) are set up and linked statically
 * into libil2cpp. Settings shared by every program switch on compiler multithreading when the
 * debugger is enabled and turn link-time optimization on or off per configuration. The
 * generated-code program then receives linker options, preloaded files and optimization levels
 * before the base class adds its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Core;
using Bee.Toolchain.Emscripten;
using NiceIO;
using Bee.NativeProgramSupport;
using Bee.Tools;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic.WebGL
{
    public class WebGLBuildLogic : ClangBasedPlatformBuildLogic
    {
        /// <summary>
        /// Each read of this property builds a new WebGLPlatform instance.
        /// </summary>
        public override Platform Platform => new WebGLPlatform();
        /// <summary>
        /// Optional SDK set by the constructor; when non-null it decides the toolchain in
        /// UserAvailableToolchainFor for every architecture.
        /// </summary>
        public EmscriptenSdk m_Sdk { get; }

        /// <summary>
        /// Passes a null SDK, so toolchain selection falls back to located or store-provided SDKs.
        /// </summary>
        public WebGLBuildLogic(EnvironmentData data)
                   : this(data, null)
        {
        }

        public WebGLBuildLogic(EnvironmentData data, EmscriptenSdk sdk)
            : base(data)
        {
            m_Sdk = sdk;
        }

        /// <summary>
        /// Yields exactly one static baselib archive, named "baselib." plus the extension of the
        /// configured toolchain's static library format.
        /// </summary>
        protected override PrecompiledLibrary[] GetBaseLibLibrariesForBaselibDirPath(NPath baseLibDir, NativeProgramConfiguration configuration)
        {
            return new PrecompiledLibrary[] {
                new StaticLibrary ($"{baseLibDir}/baselib.{configuration.ToolChain.StaticLibraryFormat.Extension}")
            };
        }

        public override void ConfigureReusableNativePrograms(ReusableNativePrograms reusableNativePrograms)
        {
            // The .NET native shims are only wired up with the new BCL; the BoehmGC flags and the
            // test source below are applied in both cases.
            if (EnvironmentData.UsingNewBcl)
            {
                // Globalization native is added only when ConfigureStaticIcu reports success;
                // otherwise libil2cpp links without it.
                if (ConfigureStaticIcu(reusableNativePrograms))
                {
                    // PreferStatic makes the shim link into libil2cpp as a static library.
                    reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.SystemGlobalizationNative) { BuildMode = NativeProgramLibraryBuildMode.PreferStatic });
                    ApplyCommonDefines(reusableNativePrograms.SystemGlobalizationNative);

                    // Added as a public include directory, so programs that depend on the
                    // globalization library also see the polyfill headers.
                    reusableNativePrograms.SystemGlobalizationNative.PublicIncludeDirectories.Add(ForMyPlatform, PlatformDistributionDirectory.Combine("polyfill"));
                    reusableNativePrograms.SystemGlobalizationNative.IncludeDirectories.Add(ForMyPlatform, (config) => new NPath[]
                    {
                        PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/System.Globalization.Native")
                    });
                }

                //System.Native
                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.SystemNative) { BuildMode = NativeProgramLibraryBuildMode.PreferStatic });
                // The compression shim is linked here, but its defines are only set further down.
                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.SystemIOCompressionNative) { BuildMode = NativeProgramLibraryBuildMode.PreferStatic });

                //Needed so pal_time.c can find minipal.h, and internals.h.
                reusableNativePrograms.SystemNative.IncludeDirectories.Add(ForMyPlatform,
                    RuntimeNativeDirectory,
                    PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/Common"),
                    RuntimeNativeDirectory.Combine("libs/Common"),
                    PlatformDistributionDirectory.Combine("external/runtime/src/native/minipal")
                );
                // The same target defines go to the globalization and compression programs, so all
                // three shims compile for the same target.
                ApplyCommonDefines(reusableNativePrograms.SystemNative);

                reusableNativePrograms.SystemNative.Sources.Add(ForMyPlatform,
                    MiniPALDirectory.Combine("random.c"),

                    //The rest of system.native's source files.
                    //We have to keep these in sync with the GLOBs that we're using for non-wasm targets in Unity.IL2CPP.Bee.BuildLogic/ReusableNativePrograms.cs
                    SystemNativeDirectory.Combine("pal_errno.c"),
                    SystemNativeDirectory.Combine("pal_interfaceaddresses.c"),
                    SystemNativeDirectory.Combine("pal_io.c"),
                    SystemNativeDirectory.Combine("pal_maphardwaretype.c"),
                    SystemNativeDirectory.Combine("pal_memory.c"),
                    SystemNativeDirectory.Combine("pal_networkstatistics.c"),
                    SystemNativeDirectory.Combine("pal_random.c"),
                    SystemNativeDirectory.Combine("pal_runtimeinformation.c"),
                    SystemNativeDirectory.Combine("pal_string.c"),
                    SystemNativeDirectory.Combine("pal_tcpstate.c"),
                    SystemNativeDirectory.Combine("pal_time.c"),
                    SystemNativeDirectory.Combine("pal_datetime.c"),
                    SystemNativeDirectory.Combine("pal_sysctl.c"),
                    SystemNativeDirectory.Combine("pal_networking.c"),
                    SystemNativeDirectory.Combine("pal_signal.c"),
                    SystemNativeDirectory.Combine("pal_threading.c"),
                    SystemNativeDirectory.Combine("pal_log.c"),
                    SystemNativeDirectory.Combine("pal_uid.c"),
                    SystemNativeDirectory.Combine("pal_dynamicload.c"),
                    SystemNativeDirectory.Combine("pal_mount.c"),
                    SystemNativeDirectory.Combine("pal_process.c"),
                    SystemNativeDirectory.Combine("pal_autoreleasepool.c"),
                    SystemNativeDirectory.Combine("pal_environment.c"),
                    SystemNativeDirectory.Combine("pal_searchpath.c"),
                    PlatformDistributionDirectory.Combine("external/runtime/src/mono/mono/metadata/bundled_resources.c")
                ); //This one is not in system.native

                // Attaches a JavaScript library file from the WebGL distribution to System.Native;
                // the path is built from Il2CppDistributionDirectory, not
                // PlatformDistributionDirectory.
                reusableNativePrograms.SystemNative.Libraries.Add(ForMyPlatform, c => new JavascriptLibrary(Il2CppDistributionDirectory.Combine("Platforms/WebGL/il2cpp/external/runtime/src/native/libs/System.Native/pal_random.UNITY_HACK.lib.js")));

                ApplyCommonDefines(reusableNativePrograms.SystemIOCompressionNative);
                // Adds INTERNAL_ZLIB; MY_ZCALLOC is already in the common defines and is added
                // again here.
                reusableNativePrograms.SystemIOCompressionNative.Defines.Add(ForMyPlatform, "INTERNAL_ZLIB", "MY_ZCALLOC");
            }

            // Undefines the thread and mmap/munmap switches for the Boehm collector on this
            // platform.
            reusableNativePrograms.BoehmGC.CompilerSettingsForEmscripten().Add(ForMyPlatform, settings => settings.WithCustomFlags("-UGC_THREADS", "-UUSE_MMAP", "-UUSE_MUNMAP"));

            // Only the test package on this platform compiles the extra C helper, taken from
            // PlatformTestCode.
            reusableNativePrograms.LibIL2CPP.Sources.Add(ForTestPackageOnMyPlatform, $"{PlatformTestCode}/webgl-tool-util.c");
        }

        /// <summary>
        /// Defines describing a 32-bit wasm browser target with Unix/Linux semantics and 64-bit
        /// file offsets, shared by the native shim programs.
        /// </summary>
        void ApplyCommonDefines(NativeProgram nativeProgram)
        {
            nativeProgram.Defines.Add(ForMyPlatform,
                "COMPILER_SUPPORTS_W_RESERVED_IDENTIFIER", "DISABLE_CONTRACTS", "HOST_32BIT=1", "HOST_UNIX",
                "HOST_WASM", "MY_ZCALLOC", "TARGET_32BIT", "TARGET_BROWSER", "TARGET_LINUX", "TARGET_UNIX",
                 "TARGET_WASM", "_FILE_OFFSET_BITS=64");
            // The debug defines apply only to the Debug configuration, not to Development.
            nativeProgram.Defines.Add(ForMyPlatform, c => c.CompilationSettings.Configuration == BuildConfiguration.Debug, "BUILDENV_DEBUG=1", "DEBUG", "_DBG", "_DEBUG", "URTBLDENV_FRIENDLY=Debug");
        }

        public override void ApplySettingsValidForAllPrograms(NativeProgram program)
        {
            // Base settings come first, so the WebGL additions follow them.
            base.ApplySettingsValidForAllPrograms(program);

            // With the debugger enabled, code compiles with multithreading; the generated-code
            // linker enables multithreading under the same condition, keeping compile and link
            // consistent.
            program.CompilerSettingsForEmscripten().Add(ForMyPlatform, c => c.SettingsForConversionAndCompilation.EnableDebugger, settings => settings.WithMultithreading_Compiler(EmscriptenMultithreadingMode.Enabled));

            //We disable LTO on Debug and Development builds.
            program.CompilerSettingsForEmscripten().Add(ForMyPlatform, c => c.CompilationSettings.Configuration == BuildConfiguration.Debug || c.CompilationSettings.Configuration == BuildConfiguration.Development, compiler => compiler.WithLinkTimeOptimization(false));

            //un-disable LLTO for Release and Release Minsize
            program.CompilerSettingsForEmscripten().Add(ForMyPlatform, c => c.CompilationSettings.Configuration == BuildConfiguration.Release || c.CompilationSettings.Configuration == BuildConfiguration.ReleaseMinSize, compiler => compiler.WithLinkTimeOptimization(true));
        }

        public override void ConfigureGeneratedCodeProgram(NativeProgram generatedCodeProgram)
        {
            // Marks the generated code with IL2CPP_DRIVER_PLATFORM_CONFIG on this platform.
            generatedCodeProgram.Defines.Add(ForMyPlatform, "IL2CPP_DRIVER_PLATFORM_CONFIG");

            // Debugger builds link with threads, proxy the main function to a pthread, proxy POSIX
            // sockets and cap memory at 2GB; since the predicate already requires the debugger,
            // the thread profiler is on and WEBSOCKET_DEBUG is "1" here.
            generatedCodeProgram.DynamicLinkerSettingsForEmscripten().Add(ForMyPlatform, c => c.SettingsForConversionAndCompilation.EnableDebugger, (c, settings) => settings
                .WithMultithreading_Linker(EmscriptenMultithreadingMode.Enabled)
                .WithThreadProfiler(c.SettingsForConversionAndCompilation.EnableDebugger)
                .WithEmscriptenSetting("ASSERTIONS", "1")
                .WithEmscriptenSetting("WEBSOCKET_DEBUG", c.SettingsForConversionAndCompilation.EnableDebugger ? "1" : "0")
                .WithEmscriptenSetting("PROXY_TO_PTHREAD", "1")
                .WithEmscriptenSetting("PROXY_POSIX_SOCKETS", "1")
                .WithEmscriptenSetting("MAXIMUM_MEMORY", "2GB")
            );

            // The data folder is preloaded into the virtual filesystem at "/Data/" for debugger
            // builds or when metadata embedding is requested.
            generatedCodeProgram.DynamicLinkerSettingsForEmscripten().Add(ForMyPlatform, c => c.SettingsForConversionAndCompilation.EnableDebugger || c.CompilationSettings.Emscripten.EmscriptenEmbedMetadata,
                (c, settings) => settings.WithPreloadFile(c.SettingsForConversionAndCompilation.DataFolder.ToNPath(), "/Data/"));

            // May be null, in which case no ICU data file is preloaded.
            var icuDatabaseFile = GetIcuDatabaseFile();

            if (icuDatabaseFile != null)
            {
                // The ICU database is preloaded under its bare file name.
                generatedCodeProgram.DynamicLinkerSettingsForEmscripten().Add(ForMyPlatform, config => config.WithPreloadFile(icuDatabaseFile, icuDatabaseFile.FileName));
            }

            // Aggregate folds each test package data file into the settings; for example files
            // "x/a.dat" and "y/b.dat" become two preloads named "a.dat" and "b.dat", and an empty
            // list leaves the settings unchanged.
            generatedCodeProgram.DynamicLinkerSettingsForEmscripten().Add(ForMyPlatform, (c, settings) => c.CompilationSettings.TestPackageDataFiles.Aggregate(settings, (s, f) => s.WithPreloadFile(f, f.ToNPath().FileName)));

            // The websocket.js system library is linked only when the debugger is enabled.
            generatedCodeProgram.Libraries.Add(ForMyPlatform, c => c.SettingsForConversionAndCompilation.EnableDebugger, new SystemLibrary("websocket.js"));

            // Static linking bundles the dependencies of static libraries into the output.
            generatedCodeProgram.StaticLinkerSettings().Add(ForMyPlatform, linker => linker.WithBundledStaticLibraryDependencies(true));

            // Debug links at O2 with debug level 3, Development and Release at O3, ReleaseMinSize
            // at "z" with debug level 0; any other configuration gets none of these four.
            generatedCodeProgram.DynamicLinkerSettingsForEmscripten().Add(ForMyPlatform, c => c.CompilationSettings.Configuration == BuildConfiguration.Debug, settings => settings.WithOptLevel("2").WithDebugLevel("3"));
            generatedCodeProgram.DynamicLinkerSettingsForEmscripten().Add(ForMyPlatform, c => c.CompilationSettings.Configuration == BuildConfiguration.Development, settings => settings.WithOptLevel("3"));
            generatedCodeProgram.DynamicLinkerSettingsForEmscripten().Add(ForMyPlatform, c => c.CompilationSettings.Configuration == BuildConfiguration.Release, settings => settings.WithOptLevel("3"));
            generatedCodeProgram.DynamicLinkerSettingsForEmscripten().Add(ForMyPlatform, c => c.CompilationSettings.Configuration == BuildConfiguration.ReleaseMinSize, settings => settings.WithOptLevel("z").WithDebugLevel("0"));

            // Applied to every configuration: 524288 bytes (512 KiB) of stack, minimum browser
            // versions and growable memory.
            generatedCodeProgram.DynamicLinkerSettingsForEmscripten().Add(ForMyPlatform, settings => settings
                .WithEmscriptenSetting("TOTAL_STACK", "524288")
                .WithEmscriptenSetting("MIN_CHROME_VERSION", "75")
                .WithEmscriptenSetting("MIN_FIREFOX_VERSION", "79")
                .WithEmscriptenSetting("ALLOW_MEMORY_GROWTH", "1")
            );
            // Called last, so the base settings are added after the WebGL ones.
            base.ConfigureGeneratedCodeProgram(generatedCodeProgram);
        }

        public override WarningAndPolicy[] WarningPoliciesFor(CompilationRequestConfiguration config)
        {
            // Silences "#warnings" and puts it ahead of the base class policies.
            return new List<string> { "#warnings" }.Select(s => new WarningAndPolicy(s, WarningPolicy.Silent)).Concat(base.WarningPoliciesFor(config)).ToArray();
        }

        /// <summary>
        /// Resolution order: explicit SDK, then the user default wasm SDK, then the first
        /// system-installed one, then the store-provided SDK.
        /// </summary>
        public override ToolChain UserAvailableToolchainFor(Architecture architecture, NPath toolChainPath, NPath sysRootPath = null, bool targetIsSimulator = false)
        {
            // An explicit SDK wins even when the architecture is not wasm.
            if (m_Sdk != null)
                return new EmscriptenToolchain(m_Sdk);

            if (architecture is WasmArchitecture)
            {
                if (EmscriptenSdk.LocatorWasm.UserDefault != null)
                {
                    return new EmscriptenToolchain(EmscriptenSdk.LocatorWasm.UserDefault);
                }

                if (EmscriptenSdk.LocatorWasm.SystemInstalledSdks.FirstOrDefault() != null)
                {
                    return new EmscriptenToolchain(EmscriptenSdk.LocatorWasm.SystemInstalledSdks.FirstOrDefault());
                }

                // With no user or installed SDK, the toolchain comes from the store at its fixed
                // SDK version.
                return ToolChain.Store.Emscripten().Sdk_2_0_19_6().Wasm();
            }

            // Any non-wasm architecture without an explicit SDK ends here.
            throw new ArgumentException($"Unsupported architecture {architecture}");
        }

        public override ToolChain PinnedToolchainFor(Architecture architecture, NPath il2cpp_deps)
        {
            // The SDK directory under il2cpp_deps is picked by host platform from four names, for
            // Linux x64, macOS x64, macOS arm64 and Windows x64.
            return new EmscriptenToolchain(new EmscriptenSdk($"{il2cpp_deps}/{HostPlatform.Pick("emscripten-linux-x64", "emscripten-mac-x64", "emscripten-mac-arm64", "emscripten-win-x64")}", architecture));
        }

        /// <summary>
        /// Uses the distribution's WebGL test folder when no platform directory is set, otherwise
        /// Tools/il2cpp_tests under the platform directory.
        /// </summary>
        NPath PlatformTestCode => EnvironmentData.PlatformDirectory == null ? EnvironmentData.Il2CppDistributionDirectory + "/Platforms/WebGL/il2cpp_tests" : EnvironmentData.PlatformDirectory.ToNPath().Combine("Tools/il2cpp_tests");
    }
}
