/*
 * Builds the build graph that turns managed assemblies into a native program. The constructor
 * defines the shared native libraries once: the bdwgc collector, the libil2cpp runtime, zlib, ICU,
 * the runtime's native shims and the debugger. The public methods then register shell actions for
 * code stripping and IL conversion, and they wrap the converted C++ in a native program that links
 * the runtime. Most settings are attached as predicates or lambdas over
 * CompilationRequestConfiguration, so Bee applies them per build configuration rather than at
 * once. Each PlatformBuildLogic is called after the common setup, so platform code sees the
 * finished programs. UpdateEnvironmentData has to run on the EnvironmentData before the
 * constructor, because the constructor reads AdditionalDefines from it eagerly.
 */
using System;
using System.IO;
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Toolchain.GNU;
using Bee.Toolchain.LLVM;
using Bee.Toolchain.VisualStudio;
using Bee.Toolchain.Xcode;
using NiceIO;
using Unity.IL2CPP.Api;
using Unity.Linker.Api;
using Unity.Api.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    /// <summary>
    /// One instance owns one set of reusable native programs, created in its constructor. Every
    /// generated-code program made by NativeProgramsForConversionResults links against these same
    /// instances.
    /// </summary>
    public sealed class BuildLogic
    {
        /// <summary>
        /// Cache of per-configuration platform distribution directories, filled lazily by
        /// PlatformDistributionDirectoryFor. It is static, so entries persist across every
        /// BuildLogic instance in the process. A null result is stored too, so a configuration with
        /// no platform directory is looked up only once.
        /// </summary>
        private static readonly Dictionary<CompilationRequestConfiguration, NPath> PlatformDistributionDirectories = new Dictionary<CompilationRequestConfiguration, NPath>();
        private NPath Il2CppDistributionDirectory => EnvironmentData.Il2CppDistributionDirectory;
        private Unity.IL2CPP.Api.EnvironmentData EnvironmentData { get; }
        private PlatformBuildLogic[] PlatformBuildLogics { get; }
        private ReusableNativePrograms ReusableNativePrograms { get; }
        private NPath DirectoryHoldingUnityLinker => EnvironmentData.DirectoryHoldingUnityLinker;
        private NPath DirectoryHoldingIL2CPP => EnvironmentData.DirectoryHoldingIL2CPP;
        /// <summary>
        /// Interpolated from the distribution root and a name taken from EnvironmentData, e.g. root
        /// /il2cpp and name libil2cpp give /il2cpp/libil2cpp.
        /// </summary>
        private NPath LibIL2CPPDirectory => $"{Il2CppDistributionDirectory}/{EnvironmentData.LibIL2CPPDirectoryName}";
        /// <summary>
        /// Plain substrings matched against forward-slash full source paths in
        /// CreateBigIl2CppNativeProgram; UpdateEnvironmentData appends to this list.
        /// </summary>
        private string[] LibIl2CppExcludePaths => EnvironmentData.LibIl2CppExcludePaths;
        /// <summary>
        /// UpdateEnvironmentData replaces this array rather than editing it, so any program that
        /// received the array before the update keeps the old one.
        /// </summary>
        private string[] AdditionalDefines => EnvironmentData.AdditionalDefines;

        private NPath BdwgcDirectory => $"{Il2CppDistributionDirectory}/{EnvironmentData.BdwgcDirectory}";
        /// <summary>
        /// Root of the runtime's native shim sources; the System.* library directories and minipal
        /// below are resolved relative to it.
        /// </summary>
        private NPath RuntimeNativeDirectory => Il2CppDistributionDirectory.Combine("external/runtime/src/native");
        private NPath SystemNativeDirectory => RuntimeNativeDirectory.Combine("libs/System.Native");
        private NPath SystemGlobalizationNativeDirectory => RuntimeNativeDirectory.Combine("libs/System.Globalization.Native");
        private NPath SystemSecurityCryptographyNativeAndroidDirectory => RuntimeNativeDirectory.Combine("libs/System.Security.Cryptography.Native.Android");
        private NPath SystemSecurityCryptographyNativeAppleDirectory => RuntimeNativeDirectory.Combine("libs/System.Security.Cryptography.Native.Apple");
        private NPath SystemNetSecurityNativeDirectory => RuntimeNativeDirectory.Combine("libs/System.Net.Security.Native");
        private NPath SystemIOCompressionNativeDirectory => RuntimeNativeDirectory.Combine("libs/System.IO.Compression.Native");
        private NPath MiniPALDirectory => RuntimeNativeDirectory.Combine("minipal");

        /// <summary>
        /// True when a platform logic supplied a distribution directory for this configuration. It
        /// is the condition for adding that directory's libil2cpp sources and includes.
        /// </summary>
        private bool IfPlatformHasDistributionDirectory(CompilationRequestConfiguration config)
        {
            return PlatformDistributionDirectoryFor(config) != null;
        }

        private bool IfInIl2CppRepo => EnvironmentData.Il2CppDepsDirectory != null;

        /// <summary>
        /// Only the three Windows-family platform types checked here get
        /// BASELIB_USE_DYNAMICLIBRARY=1, in both libil2cpp and the generated code program; every
        /// other platform gets no such define.
        /// </summary>
        public static bool ShouldBuildBaselibAsADynamicLibrary(global::Bee.Core.Platform platform)
        {
            return platform is WindowsPlatform || platform is UniversalWindowsPlatform || platform is WindowsGamesPlatform;
        }

        /// <summary>
        /// Creates every reusable program, then layers settings in a fixed order: GC and runtime
        /// defines first, then the settings shared by all programs, then each platform's hooks. The
        /// platform hooks run last so they work on fully configured programs; if they moved
        /// earlier, the common settings would be appended after the platform adjustments.
        /// </summary>
        public BuildLogic(Unity.IL2CPP.Api.EnvironmentData environmentData, PlatformBuildLogic[] platformBuildLogics)
        {
            EnvironmentData = environmentData;
            PlatformBuildLogics = platformBuildLogics;

            // The mono helper creates the eglib and runtime-debugger programs rooted in the same
            // distribution directory as everything else.
            var mono = new MonoBuildLogic(Il2CppDistributionDirectory);
            // Programs whose sources are whole directories also list those directories as
            // non-lumpable, so each file compiles as its own translation unit instead of being
            // merged with others. The two ICU programs share their defines except for the
            // *_IMPLEMENTATION macro, and i18n also searches common for headers.
            ReusableNativePrograms = new ReusableNativePrograms
            {
                BoehmGC = CreateBoehmNativeProgram(),
                ZLib = new NativeProgram("zlib")
                {
                    Sources = { Il2CppDistributionDirectory.Combine("external/zlib-unity") },
                    NonLumpableFiles = { Il2CppDistributionDirectory.Combine("external/zlib-unity") },
                },
                XXHash = new NativeProgram("xxhash")
                {
                    Sources = { Il2CppDistributionDirectory.Combine("external/xxHash") },
                    PublicIncludeDirectories = { Il2CppDistributionDirectory.Combine("external/xxHash") }
                },
                MonoEgLibRuntimeDebugger = mono.CreateEgLibProgram(),
                Libicuuc = new NativeProgram("icuuc")
                {
                    Defines =
                    {
                        "U_ATTRIBUTE_DEPRECATED=",
                        "U_COMMON_IMPLEMENTATION",
                        "U_ENABLE_DYLOAD=0",
                        "U_HAVE_STRTOD_L=1",
                        "U_HAVE_XLOCALE_H=1",
                        "U_HAVE_STRING_VIEW=1",
                        "U_DISABLE_RENAMING=1",
                        "U_STATIC_IMPLEMENTATION",
                    },
                    IncludeDirectories =
                    {
                        Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/common"),
                    },
                    Sources =
                    {
                        Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/common").Files(C_CPP, true),
                        Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/stubdata").Files(C_CPP, true),
                    },
                    // this exclusion is needed because our build uses a hash algorithm that considers both the file name and the relative path to the file
                    // the ICU source downloaded by our startup script contains two files named uconfig.h that need excluding (one is canonicalized from uconfig.h.in)
                    // but because these two files are located under directories in our include search path, the default hashing scheme would grab the wrong one
                    // and result in the include path putting the first found on the search path file regardless of where it is located on the disk
                    // thus we exclude this file from consideration and let normal include path ordering find the right one
                    // this could affect other libs if we ever pull any headers from one library and use them in a different one (as ICU is doing here)
                    // because the salt is only the project name, and not the library project. so sharing header files between libs will be prone to collisions in obj dir naming
                    NonLumpableFiles =
                    {
                        Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/common"),
                    }
                },
                Libicui18n = new NativeProgram("icui18n")
                {
                    Defines =
                    {
                        "U_ATTRIBUTE_DEPRECATED=",
                        "U_I18N_IMPLEMENTATION",
                        "U_ENABLE_DYLOAD=0",
                        "U_HAVE_STRTOD_L=1",
                        "U_HAVE_XLOCALE_H=1",
                        "U_HAVE_STRING_VIEW=1",
                        "U_DISABLE_RENAMING=1",
                        "U_STATIC_IMPLEMENTATION",
                    },
                    IncludeDirectories =
                    {
                        Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/i18n"),
                        Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/common"),
                    },
                    Sources =
                    {
                        Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/i18n").Files(C_CPP, true),
                    },
                    NonLumpableFiles =
                    {
                        Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/i18n"),
                    }
                },
                SystemNative = CreateSystemNativeNativeProgram(),
                SystemGlobalizationNative = CreateSystemGlobalizationNativeNativeProgram(),
                SystemIOCompressionNative = CreateSystemIOCompressionNativeNativeProgram(),
                SystemNetSecurityNative = CreateSystemNetSecurityNativeProgram(),
                SystemSecurityCryptographyNativeApple = CreateSystemSecurityCryptographyNativeAppleNativeProgram(),
                SystemSecurityCryptographyNativeAndroid = CreateSystemSecurityCryptographyNativeAndroidNativeProgram()
            };

            // Note these are created after the initial asignment to 'ReusableNativePrograms' to properly reference member variable
            // in lambdas (BoehmGcNativeProgramLibrary)
            var boehmGcNativeProgramLibrary = new NativeProgramAsLibrary(ReusableNativePrograms.BoehmGC) { BuildMode = NativeProgramLibraryBuildMode.PreferShared };
            // The debugger gets its GC library through a per-configuration callback. A platform
            // logic may return its own GC library, and only when none does is the shared bdwgc
            // program used, preferring a shared build. SingleOrDefault throws if two platform
            // logics return a library for the same configuration.
            ReusableNativePrograms.MonoRuntimeDebugger = mono.CreateRuntimeDebuggerProgram(config =>
            {
                var boehmGC =
                    PlatformBuildLogics.Select(pbl => pbl.BoehmGCLibraryFor(config)).SingleOrDefault(l => l != null) ??
                    boehmGcNativeProgramLibrary;
                return boehmGC;
            }, new NativeProgramAsLibrary(ReusableNativePrograms.MonoEgLibRuntimeDebugger) { BuildMode = NativeProgramLibraryBuildMode.PreferShared }, AdditionalDefines);

            // libil2cpp uses the same GC selection. zlib and the runtime debugger are passed in as
            // library wrappers, but CreateBigIl2CppNativeProgram links them only under its own
            // conditions: zlib with the old class library, the debugger when the debugger is
            // compiled.
            ReusableNativePrograms.LibIL2CPP = CreateBigIl2CppNativeProgram(config =>
            {
                var boehmGC =
                    PlatformBuildLogics.Select(pbl => pbl.BoehmGCLibraryFor(config)).SingleOrDefault(l => l != null) ??
                    boehmGcNativeProgramLibrary;
                return boehmGC;
            }, new NativeProgramAsLibrary(ReusableNativePrograms.ZLib) { BuildMode = NativeProgramLibraryBuildMode.PreferShared }, new NativeProgramAsLibrary(ReusableNativePrograms.MonoRuntimeDebugger) { BuildMode = NativeProgramLibraryBuildMode.PreferShared });

            // The collector and libil2cpp get identical write-barrier and incremental-GC public
            // defines, so the two agree on these settings.
            foreach (var program in new[] { ReusableNativePrograms.BoehmGC, ReusableNativePrograms.LibIL2CPP })
            {
                // With WriteBarrierValidation on, all three barrier defines are set: the two on
                // this line plus IL2CPP_ENABLE_WRITE_BARRIERS=1 from the next condition.
                program.PublicDefines.Add(config => config.SettingsForConversionAndCompilation.WriteBarrierValidation, "IL2CPP_ENABLE_STRICT_WRITE_BARRIERS=1", "IL2CPP_ENABLE_WRITE_BARRIER_VALIDATION=1");
                program.PublicDefines.Add(npc => npc.CompilationSettings.IncrementalGCTimeSlice != 0 ||
                    npc.SettingsForConversionAndCompilation.WriteBarrierValidation, "IL2CPP_ENABLE_WRITE_BARRIERS=1");

                // For a time slice of 3 this adds IL2CPP_INCREMENTAL_TIME_SLICE=3, and the
                // previous condition adds IL2CPP_ENABLE_WRITE_BARRIERS=1; a slice of 0 adds no
                // slice define.
                program.PublicDefines.Add(config => config.CompilationSettings.IncrementalGCTimeSlice != 0, compilationRequest => new[] { $"IL2CPP_INCREMENTAL_TIME_SLICE={compilationRequest.CompilationSettings.IncrementalGCTimeSlice}" });
                program.IncludeDirectories.Add($"{BdwgcDirectory}/include");

            }

            // Runs after every member of ReusableNativePrograms is assigned, including the two set
            // after the initializer. Whatever All yields therefore already has its sources and
            // defines before the shared compiler and linker settings are appended.
            foreach (var program in ReusableNativePrograms.All)
            {
                ApplySettingsValidForAllPrograms(program);
            }

            foreach (var pbl in PlatformBuildLogics)
            {
                // Platform hooks receive the complete program set. SetupBaseLib is optional and,
                // when present, receives libil2cpp only.
                pbl.ConfigureReusableNativePrograms(ReusableNativePrograms);
                pbl.SetupBaseLib?.Invoke(ReusableNativePrograms.LibIL2CPP);
            }
        }

        /// <summary>
        /// Looks up and caches the platform-supplied distribution directory for a configuration.
        /// Each platform logic is asked in turn: null answers are ignored, no answer gives null,
        /// and two non-null answers make SingleOrDefault throw. The assignment expression both
        /// stores and returns the value.
        /// </summary>
        private NPath PlatformDistributionDirectoryFor(CompilationRequestConfiguration config)
        {
            if (PlatformDistributionDirectories.TryGetValue(config, out var directory))
            {
                return directory;
            }

            return PlatformDistributionDirectories[config] = PlatformBuildLogics.Select(pbl => pbl.PlatformDistributionDirectoryFor(config)).SingleOrDefault(l => l != null);
        }

        /// <summary>
        /// Picks the baselib platform folder and prefers the platform distribution copy when it
        /// exists on disk. For a platform named Linux the sub-path is
        /// external/baselib/Platforms/Linux. If there is no platform directory, or it lacks that
        /// sub-path, the path under the libil2cpp distribution is returned without checking that it
        /// exists.
        /// </summary>
        private NPath PlatformBaselibDistributionDirectory(CompilationRequestConfiguration config)
        {
            var subPath = "external/baselib/Platforms/" + config.ToolChain.Platform.Name;
            if (PlatformDistributionDirectoryFor(config) != null)
            {
                var platformDistributionDirectoryBaseLibDirectory = PlatformDistributionDirectoryFor(config).Combine(subPath);
                if (platformDistributionDirectoryBaseLibDirectory.DirectoryExists())
                {
                    return platformDistributionDirectoryBaseLibDirectory;
                }
            }

            return EnvironmentData.Il2CppDistributionDirectory.ToNPath().Combine(subPath);
        }

        /// <summary>
        /// Adds the settings every program shares: an optimization level from the build
        /// configuration, the user's compiler flags and the user's linker flags. The constructor
        /// calls it for each reusable program, and NativeProgramsForConversionResults calls it for
        /// the generated code.
        /// </summary>
        private void ApplySettingsValidForAllPrograms(NativeProgram program)
        {
            program.CompilerSettings().Add((config, compiler) => compiler.WithOptimizationLevel(GetOptimizationLevel(config.CompilationSettings)));
            // All user compiler flags are joined with spaces into one custom flag, e.g. -g and
            // -Wall become the single entry "-g -Wall". With no flags the compiler settings are
            // returned unchanged.
            program.CompilerSettings().Add(
                (config, compiler) => config.CompilationSettings.CompilerFlags.Any()
                    ? compiler.WithCustomFlags(new[] { config.CompilationSettings.CompilerFlags.AggregateWithSpace() })
                    : compiler);
            // Inline linker flags and the optional flags file are merged by CombineLinkerFlags,
            // once per configuration.
            program.DynamicLinkerSettings().Add((config, linker) => linker.WithCustomFlags(CombineLinkerFlags(config)));

            // Each platform logic may add its own settings. Its warning policies apply only to
            // configurations for which its ForMyPlatform predicate holds.
            foreach (var pbl in PlatformBuildLogics)
            {
                pbl.ApplySettingsValidForAllPrograms(program);
                program.CompilerSettings().Add(pbl.ForMyPlatform, (config, compiler) => compiler.WithWarningPolicies(pbl.WarningPoliciesFor(config)));
            }
        }

        /// <summary>
        /// Defines the bdwgc collector program. Its C++ exceptions follow IfLibIL2CPP: they are on
        /// when libil2cpp is built from source and off when an external libil2cpp is linked. RTTI
        /// is added only in the first case, and only where the toolchain needs RTTI for exceptions.
        /// </summary>
        private NativeProgram CreateBoehmNativeProgram()
        {
            var boehmNativeProgram = new NativeProgram("bdwgc");

            boehmNativeProgram.Exceptions.Add(IfLibIL2CPP);
            boehmNativeProgram.RTTI.Add(npc => IfLibIL2CPP(npc) && npc.ToolChain.EnablingExceptionsRequiresRTTI);

            // Only these two files are compiled as sources, and marking both non-lumpable keeps
            // each in its own translation unit.
            boehmNativeProgram.Sources.Add(BdwgcDirectory.Combine("extra/gc.c"));
            boehmNativeProgram.Sources.Add(BdwgcDirectory.Combine("extra/krait_signal_handler.c"));
            boehmNativeProgram.NonLumpableFiles.Add(BdwgcDirectory.Combine("extra/gc.c"));
            boehmNativeProgram.NonLumpableFiles.Add(BdwgcDirectory.Combine("extra/krait_signal_handler.c"));
            // The libatomic_ops headers stay private to the collector build, while include/ is
            // public so programs linking the collector see its API headers.
            boehmNativeProgram.IncludeDirectories.Add($"{BdwgcDirectory}/libatomic_ops/src");
            boehmNativeProgram.PublicIncludeDirectories.Add($"{BdwgcDirectory}/include");

            boehmNativeProgram.Defines.Add("HAVE_BOEHM_GC");
            boehmNativeProgram.Defines.Add("DEFAULT_GC_NAME=\"BDWGC\"");
            boehmNativeProgram.Defines.Add("ALL_INTERIOR_POINTERS=1");
            boehmNativeProgram.Defines.Add("GC_GCJ_SUPPORT=1");
            boehmNativeProgram.Defines.Add("JAVA_FINALIZATION=1");
            boehmNativeProgram.Defines.Add("NO_EXECUTE_PERMISSION=1");
            boehmNativeProgram.Defines.Add("GC_NO_THREADS_DISCOVERY=1");
            boehmNativeProgram.Defines.Add("IGNORE_DYNAMIC_LOADING=1");
            boehmNativeProgram.Defines.Add("GC_DONT_REGISTER_MAIN_STATIC_DATA=1");
            boehmNativeProgram.Defines.Add("GC_VERSION_MAJOR=7");
            boehmNativeProgram.Defines.Add("GC_VERSION_MINOR=7");
            boehmNativeProgram.Defines.Add("GC_VERSION_MICRO=0");
            boehmNativeProgram.Defines.Add("GC_THREADS=1");
            boehmNativeProgram.Defines.Add("USE_MMAP=1");
            boehmNativeProgram.Defines.Add("USE_MUNMAP=1");
            // IL2CPP_DEVELOPMENT=1 is defined only in development-mode configurations.
            boehmNativeProgram.Defines.Add(IfDevelopmentMode, "IL2CPP_DEVELOPMENT=1");

            // GC_NOT_DLL is public, so consumers compile the collector headers with the same
            // setting as the collector itself.
            boehmNativeProgram.PublicDefines.Add("GC_NOT_DLL");

            // Warnings become errors only when the compilation settings request it.
            boehmNativeProgram.CompilerSettings().Add(s => s.CompilationSettings.TreatWarningsAsErrors,
                c => c.WithWarningsAsErrors(true));

            return boehmNativeProgram;
        }

        /// <summary>
        /// Sets only include directories and defines. Baselib headers come from the shared Include
        /// folder plus a platform folder chosen per configuration by
        /// PlatformBaselibDistributionDirectory. The inline namespace define matches the one used
        /// by libil2cpp and the generated code.
        /// </summary>
        private NativeProgram CreateSystemNativeNativeProgram()
        {
            var systemNativeProgram = new NativeProgram("systemnative");
            systemNativeProgram.IncludeDirectories.Add($"{Il2CppDistributionDirectory}/external/baselib/Include");
            systemNativeProgram.IncludeDirectories.Add(config => $"{PlatformBaselibDistributionDirectory(config)}/Include");
            systemNativeProgram.Defines.Add("BASELIB_INLINE_NAMESPACE=il2cpp_baselib");
            systemNativeProgram.Defines.Add("FEATURE_RUNTIME_SHUTDOWN");

            return systemNativeProgram;
        }

        /// <summary>
        /// Compiles a fixed list of globalization shim sources; ../Common resolves to libs/Common
        /// beside this library's directory.
        /// </summary>
        private NativeProgram CreateSystemGlobalizationNativeNativeProgram()
        {
            var systemGlobalizationNative = new NativeProgram("systemglobalizationnative");
            systemGlobalizationNative.Sources.Add(SystemGlobalizationNativeDirectory.Combine("pal_calendarData.c"));
            systemGlobalizationNative.Sources.Add(SystemGlobalizationNativeDirectory.Combine("pal_casing.c"));
            systemGlobalizationNative.Sources.Add(SystemGlobalizationNativeDirectory.Combine("pal_collation.c"));
            systemGlobalizationNative.Sources.Add(SystemGlobalizationNativeDirectory.Combine("pal_idna.c"));
            systemGlobalizationNative.Sources.Add(SystemGlobalizationNativeDirectory.Combine("pal_locale.c"));
            systemGlobalizationNative.Sources.Add(SystemGlobalizationNativeDirectory.Combine("pal_localeNumberData.c"));
            systemGlobalizationNative.Sources.Add(SystemGlobalizationNativeDirectory.Combine("pal_localeStringData.c"));
            systemGlobalizationNative.Sources.Add(SystemGlobalizationNativeDirectory.Combine("pal_normalization.c"));
            systemGlobalizationNative.IncludeDirectories.Add(RuntimeNativeDirectory);

            systemGlobalizationNative.IncludeDirectories.Add(SystemGlobalizationNativeDirectory.Combine("../Common"));

            return systemGlobalizationNative;
        }

        /// <summary>
        /// Compression shim. Exactly one zlib flavor is compiled per configuration because the two
        /// predicates are complements. Windows on x86 or x64 builds zlib-intel and defines
        /// INTERNAL_ZLIB_INTEL; every other case, e.g. Windows on ARM64 or Linux on x64, builds the
        /// plain zlib tree. The allocator source depends only on Windows versus non-Windows, not on
        /// architecture.
        /// </summary>
        private NativeProgram CreateSystemIOCompressionNativeNativeProgram()
        {
            bool IsWindowsIntel(NativeProgramConfiguration nativeProgramConfiguration)
            {
                return nativeProgramConfiguration.ToolChain.Platform is WindowsPlatform &&
                    (nativeProgramConfiguration.ToolChain.Architecture.IsX86 || nativeProgramConfiguration.ToolChain.Architecture.IsX64);
            }

            bool IsNotWindowsIntel(NativeProgramConfiguration nativeProgramConfiguration)
            {
                return !IsWindowsIntel(nativeProgramConfiguration);
            }

            // The brotli files below are added for every configuration.
            var brotliSourceDirectory = RuntimeNativeDirectory.Combine("external/brotli");
            // Both zlib trees are named up front so each can also be registered as a non-lumpable
            // directory at the end.
            var systemIOCompressionZlibSourceDirectory = RuntimeNativeDirectory.Combine("external/zlib");
            var systemIOCompressionZlibIntelSourceDirectory = RuntimeNativeDirectory.Combine("external/zlib-intel");

            var systemIOCompressionNative = new NativeProgram("systemiocompressionnative");
            // pal_zlib.c is compiled for every configuration.
            systemIOCompressionNative.Sources.Add(SystemIOCompressionNativeDirectory.Combine("pal_zlib.c"));
            systemIOCompressionNative.Sources.Add(c => c.ToolChain.Platform is WindowsPlatform, SystemIOCompressionNativeDirectory.Combine("zlib_allocator_win.c"));
            systemIOCompressionNative.Sources.Add(c => c.ToolChain.Platform is not WindowsPlatform, SystemIOCompressionNativeDirectory.Combine("zlib_allocator_unix.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("adler32.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("compress.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("crc32.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("uncompr.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("deflate.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("gzguts.h"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("trees.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("zutil.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("inflate.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("infback.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("inftrees.c"));
            systemIOCompressionNative.Sources.Add(IsNotWindowsIntel, systemIOCompressionZlibSourceDirectory.Combine("inffast.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("adler32.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("compress.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("crc_folding.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("crc32.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("deflate_medium.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("deflate_quick.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("deflate.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("inffast.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("inflate.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("inftrees.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("match.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("slide_sse.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("trees.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("x86.c"));
            systemIOCompressionNative.Sources.Add(IsWindowsIntel, systemIOCompressionZlibIntelSourceDirectory.Combine("zutil.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("common/constants.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("common/context.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("common/dictionary.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("common/platform.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("common/transform.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("dec/bit_reader.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("dec/decode.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("dec/huffman.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("dec/state.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/backward_references.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/backward_references_hq.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/bit_cost.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/block_splitter.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/brotli_bit_stream.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/cluster.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/command.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/compress_fragment.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/compress_fragment_two_pass.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/dictionary_hash.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/encode.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/encoder_dict.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/entropy_encode.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/fast_log.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/histogram.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/literal_cost.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/memory.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/metablock.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/static_dict.c"));
            systemIOCompressionNative.Sources.Add(brotliSourceDirectory.Combine("enc/utf8_util.c"));

            systemIOCompressionNative.IncludeDirectories.Add(RuntimeNativeDirectory); // for pal_utilities.h
            systemIOCompressionNative.IncludeDirectories.Add(SystemGlobalizationNativeDirectory.Combine("../Common")); // for minipal/*.h
            systemIOCompressionNative.IncludeDirectories.Add(brotliSourceDirectory.Combine("include")); // for brotli/*.h

            // INTERNAL_ZLIB and MY_ZCALLOC are set for every configuration, whichever zlib tree is
            // compiled.
            systemIOCompressionNative.Defines.Add("INTERNAL_ZLIB");
            systemIOCompressionNative.Defines.Add("MY_ZCALLOC");
            systemIOCompressionNative.Defines.Add(IsWindowsIntel, "INTERNAL_ZLIB_INTEL");

            // All three vendored trees are non-lumpable, so their files compile separately instead
            // of being merged.
            systemIOCompressionNative.NonLumpableFiles.Add(brotliSourceDirectory);
            systemIOCompressionNative.NonLumpableFiles.Add(systemIOCompressionZlibSourceDirectory);
            systemIOCompressionNative.NonLumpableFiles.Add(systemIOCompressionZlibIntelSourceDirectory);

            return systemIOCompressionNative;
        }

        /// <summary>
        /// Apple cryptography shim: a fixed source list, with the runtime native root and
        /// libs/Common on the include path.
        /// </summary>
        private NativeProgram CreateSystemSecurityCryptographyNativeAppleNativeProgram()
        {
            var systemSecurityCryptographyNativeApple = new NativeProgram("systemsecuritycryptographynativeapple");
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_digest.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_ecc.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_hmac.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_keyagree.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_keyderivation.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_random.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_rsa.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_sec.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_seckey.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_signverify.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_ssl.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_symmetric.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_x509.c"));
            systemSecurityCryptographyNativeApple.Sources.Add(SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_x509chain.c"));
            systemSecurityCryptographyNativeApple.IncludeDirectories.Add(RuntimeNativeDirectory);

            systemSecurityCryptographyNativeApple.IncludeDirectories.Add(RuntimeNativeDirectory.Combine("libs/Common")); // for Minipal/*.h
            return systemSecurityCryptographyNativeApple;
        }

        /// <summary>
        /// Android cryptography shim. Unlike the Apple one, it also puts its own directory on the
        /// include path and marks that directory non-lumpable.
        /// </summary>
        private NativeProgram CreateSystemSecurityCryptographyNativeAndroidNativeProgram()
        {
            var systemSecurityCryptographyNativeAndroid = new NativeProgram("systemsecuritycryptographynativeandroid");
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_bignum.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_dsa.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_ecdsa.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_ecc_import_export.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_eckey.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_ecdh.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_err.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_evp.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_cipher.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_hmac.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_jni.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_lifetime.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_memory.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_misc.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_rsa.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_signature.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_ssl.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_sslstream.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_trust_manager.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_x509.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_x509chain.c"));
            systemSecurityCryptographyNativeAndroid.Sources.Add(SystemSecurityCryptographyNativeAndroidDirectory.Combine("pal_x509store.c"));
            systemSecurityCryptographyNativeAndroid.IncludeDirectories.Add(RuntimeNativeDirectory);

            systemSecurityCryptographyNativeAndroid.IncludeDirectories.Add(RuntimeNativeDirectory.Combine("libs/Common")); // for Minipal/*.h
            systemSecurityCryptographyNativeAndroid.IncludeDirectories.Add(SystemSecurityCryptographyNativeAndroidDirectory); // for pal_ssl.h
            systemSecurityCryptographyNativeAndroid.NonLumpableFiles.Add(SystemSecurityCryptographyNativeAndroidDirectory);
            return systemSecurityCryptographyNativeAndroid;
        }

        /// <summary>
        /// Net security shim with a single GSSAPI source and the same two include paths as the
        /// cryptography shims.
        /// </summary>
        private NativeProgram CreateSystemNetSecurityNativeProgram()
        {
            var systemNetSecurityNativeProgram = new NativeProgram("systemnetsecuritynative");
            systemNetSecurityNativeProgram.Sources.Add(SystemNetSecurityNativeDirectory.Combine("pal_gssapi.c"));

            systemNetSecurityNativeProgram.IncludeDirectories.Add(RuntimeNativeDirectory);
            systemNetSecurityNativeProgram.IncludeDirectories.Add(RuntimeNativeDirectory.Combine("libs/Common")); // for Minipal/*.h

            return systemNetSecurityNativeProgram;
        }

        /// <summary>
        /// Holds the result of wrapping a conversion: the program for the generated C++, plus the
        /// metadata and symbol bundles from the conversion output. The setters are internal, so
        /// code outside this assembly can only read them.
        /// </summary>
        public class ConversionResultNativeProgram
        {
            public NativeProgram GeneratedCode { get; internal set; }
            public FilesBundle MetadataFiles { get; internal set; }
            public FilesBundle SymbolFiles { get; internal set; }
        }

        /// <summary>
        /// Applies only when a profiler report is requested. An absent output file, or one without
        /// the traceevents extension, is replaced by a generated path keyed by the generated C++
        /// directory. It mutates the shared settings object, so SetupConversion's later read of
        /// ProfilerOutputFile sees the replacement.
        /// </summary>
        private static void SetupProfilerOutputFileForInnerIl2CppInvocation(Il2CppCommandLineArguments il2cppArgs)
        {
            if (il2cppArgs.SettingsForConversionAndCompilation.ProfilerReport)
            {
                if ((il2cppArgs.SettingsForConversionAndCompilation.ProfilerOutputFile == null) ||
                    !il2cppArgs.SettingsForConversionAndCompilation.ProfilerOutputFile.ToNPath().HasExtension("traceevents"))
                    il2cppArgs.SettingsForConversionAndCompilation.ProfilerOutputFile = ProfilerOutputFileFor(il2cppArgs.ConversionRequest.Generatedcppdir, "il2cpp_conv");
            }
        }

        /// <summary>
        /// Registers the converter action and returns the conversion result read from the
        /// configured output locations. A missing DataFolder or SymbolsFolder is filled in on the
        /// caller's objects, e.g. Generatedcppdir out/cpp gives out/cpp/Data and out/cpp/Symbols.
        /// This has to happen before the command line and outputs are computed, or neither would
        /// include these folders.
        /// </summary>
        public ConversionResult SetupConversion(ConversionRequest conversionRequest, SettingsForConversionAndCompilation settingsForConversionAndCompilation, string[] additionalArgs = null)
        {
            if (string.IsNullOrEmpty(settingsForConversionAndCompilation.DataFolder))
            {
                settingsForConversionAndCompilation.DataFolder = $"{conversionRequest.Generatedcppdir}/Data";
            }

            if (string.IsNullOrEmpty(conversionRequest.SymbolsFolder))
            {
                conversionRequest.SymbolsFolder = $"{conversionRequest.Generatedcppdir}/Symbols";
            }

            var il2cppArgs = new Il2CppCommandLineArguments { ConversionRequest = conversionRequest, CompileCpp = false, ConvertToCpp = true, SettingsForConversionAndCompilation = settingsForConversionAndCompilation };
            SetupProfilerOutputFileForInnerIl2CppInvocation(il2cppArgs);
            // Caller arguments follow the generated ones and any IL2CPP_ADDITIONAL_ARGS value;
            // null means none.
            var commandLine = ToCommandLine(il2cppArgs).Concat(additionalArgs ?? Array.Empty<string>());
            // Converter inputs are every file in the il2cpp directory plus the files named by
            // attributes on the request and settings; no compilation request exists at this stage,
            // so null is passed.
            var inputFiles = InputFilesFrom(il2cppArgs.ConversionRequest, il2cppArgs.SettingsForConversionAndCompilation, null);
            // Declared outputs and output directories come from attributes on the request and
            // settings objects.
            var (outputFiles, outputDirectories) = ObjectsAsAPI.ExtractTargetsFromAttributesIn(il2cppArgs.ConversionRequest, il2cppArgs.SettingsForConversionAndCompilation);
            // Arguments are passed through a response file. ProfilerOutput is set only when a
            // report was requested, using the path settled above.
            Backend.Current.AddShellCommandAction(new ShellCommandArgs
            {
                Name = "IL2CPP_CodeGen",
                DisplayName = "Converting Assemblies with IL2CPP",
                Outputs = {outputFiles},
                OutputDirectories = {outputDirectories},
                Inputs = {inputFiles},
                Command = EnvironmentData.Il2CppInvocationString,
                Arguments = {commandLine},
                ResponseFile = true,
                ProfilerOutput = settingsForConversionAndCompilation.ProfilerReport ? settingsForConversionAndCompilation.ProfilerOutputFile : null
            });

            return ConversionResult.ConversionResultReadFromDisk(conversionRequest, settingsForConversionAndCompilation);
        }

        /// <summary>
        /// Builds an absolute trace path under the artifacts directory, e.g. prefix il2cpp_conv
        /// gives il2cpp_conv_&lt;hash&gt;.traceevents there. The same directory string always
        /// yields the same name. Separate output directories write separate trace files unless
        /// their hashes collide.
        /// </summary>
        private static string ProfilerOutputFileFor(string directory, string prefix)
        {
            var hashObj = new global::Bee.Tools.KnuthHash();
            hashObj.Add(directory);
            // Bee artifies the path automatically. We don't want to deal with this, or rely on other assumptions.
            return ($"{Backend.Current.ArtifactsPath}/{prefix}_{hashObj.GetStringValue(4)}.traceevents").ToNPath().MakeAbsolute().ToString();
        }
        /// <summary>
        /// Only produces the argument list for a compile-only run; no action is registered, so the
        /// caller decides how to invoke it. IL2CPP_ADDITIONAL_ARGS is appended here as it is for
        /// conversion.
        /// </summary>
        public string[] IL2CPPCompileCppCommandLineFor(CompilationRequest compilationRequest, SettingsForConversionAndCompilation sharedSettings)
        {
            return ToCommandLine(new Il2CppCommandLineArguments
            {
                ConvertToCpp = false,
                CompileCpp = true,
                CompilationRequest = compilationRequest,
                SettingsForConversionAndCompilation = sharedSettings
            }).ToArray();
        }

        /// <summary>
        /// Order is the request's option graph, then the UNITYLINKER_ADDITIONAL_ARGS value as one
        /// argument, then the caller's extra arguments. A value such as "--a --b" is appended
        /// whole, not split into two arguments, and a blank or whitespace-only value is ignored.
        /// </summary>
        private IEnumerable<string> LinkerArgsFor(LinkRequest linker, string[] additionalArgsCmdLine = null)
        {
            var additionalArgsFromEnvVar = Environment.GetEnvironmentVariable("UNITYLINKER_ADDITIONAL_ARGS");
            var args = OptionObjectsGraph.ToCommandLine(linker);

            if (!string.IsNullOrWhiteSpace(additionalArgsFromEnvVar))
            {
                args = args.Append(additionalArgsFromEnvVar);
            }

            return args.Concat(additionalArgsCmdLine ?? Array.Empty<string>());
        }

        /// <summary>
        /// Uses the input files declared by attributes on the request.
        /// </summary>
        public FilesBundle SetupLink(LinkRequest linkRequest, string[] additionalArgs = null)
        {
            return SetupLinkWithExplicitInputFiles(linkRequest, ObjectsAsAPI.ExtractInputFilesFromAttributesIn(linkRequest).ToArray(), additionalArgs);
        }

        /// <summary>
        /// Registers the code-stripping action and returns the assemblies and symbol files found in
        /// linkRequest.Out.
        /// </summary>
        public FilesBundle SetupLinkWithExplicitInputFiles(LinkRequest linkRequest, NPath[] inputFiles, string[] additionalArgs = null)
        {
            var linkerCommandLine = LinkerArgsFor(linkRequest, additionalArgs);

            // Every file directly in the linker's directory counts as an input (the false argument
            // means no recursion), so a changed linker file reruns the action.
            var fileInputs = inputFiles.Concat(DirectoryHoldingUnityLinker.Files(false));

            // Same rule as for conversion: an absent or non-traceevents profiler path is replaced
            // by one keyed by the output directory, and the request is mutated so ProfilerOutput
            // below uses it.
            if (linkRequest.ProfilerReport)
            {
                if((linkRequest.ProfilerOutputFile == null) ||
                    !linkRequest.ProfilerOutputFile.ToNPath().HasExtension("traceevents"))
                    linkRequest.ProfilerOutputFile = ProfilerOutputFileFor(linkRequest.Out, "unitylinker");
            }

            var (outputFiles, outputDirectories) = ObjectsAsAPI.ExtractTargetsFromAttributesIn(linkRequest);

            Backend.Current.AddShellCommandAction(new ShellCommandArgs
            {
                Name = "UnityLinker",
                DisplayName = "Code-stripping Assemblies with UnityLinker",
                Outputs = {outputFiles},
                OutputDirectories = {outputDirectories},
                Inputs = { fileInputs },
                Command = EnvironmentData.LinkerInvocationString,
                Arguments = { linkerCommandLine },
                ResponseFile = true,
                ProfilerOutput = linkRequest.ProfilerReport ? linkRequest.ProfilerOutputFile : null
            });

            // Reads the .dll, .exe, .winmd and .pdb files from the output directory into one
            // bundle.
            return FilesBundle.ReadFromDisk(linkRequest.Out, "dll", "exe", "winmd", "pdb");
        }


        /// <summary>
        /// Lazily yields every file in the il2cpp directory, then the attribute-declared inputs
        /// with .rsp files filtered out.
        /// </summary>
        private IEnumerable<NPath> InputFilesFrom(ConversionRequest conversionRequest, SettingsForConversionAndCompilation settingsForConversionAndCompilation, CompilationRequest compilationRequest)
        {
            foreach (var item in DirectoryHoldingIL2CPP.Files())
                yield return item;
            foreach (var file in ObjectsAsAPI.ExtractInputFilesFromAttributesIn(conversionRequest, settingsForConversionAndCompilation, compilationRequest).Where(f => !f.HasExtension(".rsp")))
                yield return file;
        }

        /// <summary>
        /// Materializes the generated arguments, then appends IL2CPP_ADDITIONAL_ARGS as a single
        /// trailing argument when it is not blank.
        /// </summary>
        private IEnumerable<string> ToCommandLine(Il2CppCommandLineArguments commandLineArguments)
        {
            var additionalArgsFromEnvVar = Environment.GetEnvironmentVariable("IL2CPP_ADDITIONAL_ARGS");
            var args = OptionObjectsGraph.ToCommandLine(commandLineArguments).ToArray();

            if (!string.IsNullOrWhiteSpace(additionalArgsFromEnvVar))
            {
                return args.Append(additionalArgsFromEnvVar);
            }
            return args;
        }

        /// <summary>
        /// Builds the data-directory define from RelativeDataPath in native slashes with each
        /// backslash doubled. On Windows, Data/Meta becomes Data\\Meta in the value; with forward
        /// slashes the path is unchanged.
        /// </summary>
        private static string DataDirDefine(CompilationRequestConfiguration compilationRequest)
            => "IL2CPP_DEFAULT_DATA_DIR_PATH=" + compilationRequest.CompilationSettings.RelativeDataPath.ToNPath().ToString(SlashMode.Native).Replace("\\", "\\\\");

        /// <summary>
        /// True only when the debugger is enabled and not switched off. It gates
        /// IL2CPP_MONO_DEBUGGER=1, while IfCompileDebugger checks EnableDebugger alone. So
        /// EnableDebugger with DebuggerOff still links the debugger and sets its port, but defines
        /// neither IL2CPP_MONO_DEBUGGER=1 nor IL2CPP_MONO_DEBUGGER_DISABLED.
        /// </summary>
        private static Func<CompilationRequestConfiguration, bool> IfEnableDebugger { get; } = compilationRequest => compilationRequest.SettingsForConversionAndCompilation.EnableDebugger && !compilationRequest.SettingsForConversionAndCompilation.DebuggerOff;
        /// <summary>
        /// Defines the libil2cpp runtime program from the distribution sources, plus a platform's
        /// own libil2cpp folder when one is supplied. Exceptions are always on and RTTI follows the
        /// toolchain. The GC library is chosen per configuration by the callback; zlib is linked
        /// only with the old class library, and the debugger only when it is compiled.
        /// </summary>
        private NativeProgram CreateBigIl2CppNativeProgram(Func<CompilationRequestConfiguration, ILibrary> boehmGc, ILibrary zLib, ILibrary monoRuntimeDebugger)
        {
            var il2cppNativeProgram = new NativeProgram("il2cpp");
            il2cppNativeProgram.Exceptions.Add(true);
            il2cppNativeProgram.RTTI.Add(configuration => configuration.ToolChain.EnablingExceptionsRequiresRTTI);
            il2cppNativeProgram.Libraries.Add(boehmGc);

            il2cppNativeProgram.Libraries.Add(_ => !EnvironmentData.UsingNewBcl, zLib);
            il2cppNativeProgram.Libraries.Add(IfCompileDebugger, monoRuntimeDebugger);

            // Takes every .c and .cpp file under libil2cpp, recursively, minus the
            // precompiled-header sources and the matches from the two lists. Both lists match as
            // plain substrings, so an exclude entry mono/ drops os/mono/x.cpp as well as
            // mono/y.cpp.
            il2cppNativeProgram.Sources.Add(LibIL2CPPDirectory.Files(C_CPP, true)
                .Where(f => f.FileName != "pch-cpp.cpp" && f.FileName != "pch-c.c") //compile pch files separately
                .Where(f => !CMakeBuildPaths.Any(p => f.RelativeTo(LibIL2CPPDirectory).ToString(SlashMode.Forward).Contains(p))) // avoid reocommpiling libil2cpp comiled during development
                .Where(f => !LibIl2CppExcludePaths.Any(p => f.ToString(SlashMode.Forward).Contains(p)))); // Certain dotnet profile build don't build some part of libil2cpp

            // The platform libil2cpp folder is added as a source path, and below as a public
            // include path, only when a platform logic supplied a distribution directory.
            il2cppNativeProgram.Sources.Add(IfPlatformHasDistributionDirectory, config => $"{PlatformDistributionDirectoryFor(config)}/libil2cpp");

            il2cppNativeProgram.PublicIncludeDirectories.Add($"{LibIL2CPPDirectory}/pch");
            il2cppNativeProgram.PublicIncludeDirectories.Add($"{LibIL2CPPDirectory}");
            il2cppNativeProgram.PublicIncludeDirectories.Add($"{Il2CppDistributionDirectory}/external/baselib/Include");
            il2cppNativeProgram.PublicIncludeDirectories.Add($"{LibIL2CPPDirectory}/os/ClassLibraryPAL/brotli/include");
            // Platform baselib headers are resolved per configuration;
            // PlatformBaselibDistributionDirectory supplies the fallback.
            il2cppNativeProgram.PublicIncludeDirectories.Add(config => $"{PlatformBaselibDistributionDirectory(config)}/Include");
            il2cppNativeProgram.PublicIncludeDirectories.Add(IfPlatformHasDistributionDirectory, config => $"{PlatformDistributionDirectoryFor(config)}/libil2cpp");

            il2cppNativeProgram.PublicDefines.Add("BASELIB_INLINE_NAMESPACE=il2cpp_baselib");
            il2cppNativeProgram.PublicDefines.Add(config => ShouldBuildBaselibAsADynamicLibrary(config.Platform), "BASELIB_USE_DYNAMICLIBRARY=1");

            il2cppNativeProgram.PublicDefines.Add(IfEnableDebugger, "IL2CPP_MONO_DEBUGGER=1");
            il2cppNativeProgram.PublicDefines.Add(IfNotCompileDebugger, "IL2CPP_MONO_DEBUGGER_DISABLED");

            il2cppNativeProgram.PublicDefines.Add("RUNTIME_IL2CPP");
            // Public defines reach programs that link libil2cpp, including the generated code; the
            // Defines entries below stay private to libil2cpp.
            il2cppNativeProgram.PublicDefines.Add(config => config.SettingsForConversionAndCompilation.GoogleBenchmark, "IL2CPP_GOOGLE_BENCHMARK");
            il2cppNativeProgram.PublicDefines.Add(config => config.SettingsForConversionAndCompilation.EnableReload, "IL2CPP_ENABLE_RELOAD");
            il2cppNativeProgram.PublicDefines.Add(config => config.ToolChain.Architecture.IsArm64, "TARGET_ARM64");
            // DataDirDefine is evaluated per configuration, so each RelativeDataPath gets its own
            // define value.
            il2cppNativeProgram.Defines.Add(DataDirDefine);
            il2cppNativeProgram.Defines.Add(IfDevelopmentMode, "IL2CPP_DEVELOPMENT=1");
            il2cppNativeProgram.Defines.Add(configuration => configuration.CodeGen == CodeGen.Debug, "IL2CPP_DEBUG=1");
            // Adds the AdditionalDefines array as it is at this moment; an UpdateEnvironmentData
            // call after this point replaces the array and does not reach this program.
            il2cppNativeProgram.Defines.Add(AdditionalDefines);

            // The brotli sources inside libil2cpp compile file by file rather than lumped.
            il2cppNativeProgram.NonLumpableFiles.Add($"{LibIL2CPPDirectory}/os/ClassLibraryPAL/brotli");

            // Leaf input caching is on for the runtime but off for the generated code program.
            il2cppNativeProgram.SupportLeafInputCaching.Add(true);

            il2cppNativeProgram.CompilerSettings().Add(s => s.CompilationSettings.TreatWarningsAsErrors,
                c => c.WithWarningsAsErrors(true));
            return il2cppNativeProgram;
        }

        /// <summary>
        /// True when ExternalLibIl2Cpp is non-empty; the generated code then links those prebuilt
        /// libraries instead of the libil2cpp program.
        /// </summary>
        private static Func<CompilationRequestConfiguration, bool> IfExternalLibIl2Cpp { get; } = npc => !string.IsNullOrEmpty(npc.SettingsForConversionAndCompilation.ExternalLibIl2Cpp);

        /// <summary>
        /// Complement of IfExternalLibIl2Cpp: the runtime is built from source.
        /// </summary>
        public static Func<CompilationRequestConfiguration, bool> IfLibIL2CPP { get; } = compilationRequest => !IfExternalLibIl2Cpp(compilationRequest);

        /// <summary>
        /// Registers the conversion action, then wraps its result as native programs in one call.
        /// </summary>
        public ConversionResultNativeProgram SetupConversionAndReturnNativePrograms(
            ConversionRequest conversionRequest, CompilationRequest compilationRequest,
            SettingsForConversionAndCompilation settingsForConversionAndCompilation, string programname, string[] additionalArgs = null)
        {
            var conversionResult = SetupConversion(conversionRequest, settingsForConversionAndCompilation, additionalArgs);

            return NativeProgramsForConversionResults(conversionResult, compilationRequest, programname, settingsForConversionAndCompilation);
        }

        /// <summary>
        /// Creates the program that compiles the generated C++ and links it, per configuration,
        /// either to the libil2cpp program or to the external libraries. Common settings and
        /// platform hooks are applied before the request's own libraries, defines, include
        /// directories and deployed files, so those request items are appended last.
        /// </summary>
        public ConversionResultNativeProgram NativeProgramsForConversionResults(
            ConversionResult conversionResult, CompilationRequest compilationRequest, string programname,
            SettingsForConversionAndCompilation settingsForConversionAndCompilation)
        {
            var generatedCode = new NativeProgram(programname);
            // Every generated file is both a source and non-lumpable, so each compiles
            // individually.
            generatedCode.Sources.Add(conversionResult.GeneratedCpp.Files);
            generatedCode.NonLumpableFiles.Add(conversionResult.GeneratedCpp.Files);

            generatedCode.IncludeDirectories.Add(conversionResult.GeneratedCpp.Location);
            // With an external libil2cpp the program is not linked, so its public include
            // directories, and below its public defines, are copied in per configuration. The
            // generated code then compiles against the same headers and settings.
            generatedCode.IncludeDirectories.Add(IfExternalLibIl2Cpp, config => ReusableNativePrograms.LibIL2CPP.PublicIncludeDirectories.For(config));

            // StaticLibIl2Cpp selects a static build of libil2cpp; otherwise a shared build is
            // preferred.
            generatedCode.Libraries.Add(IfLibIL2CPP, settings => new NativeProgramAsLibrary(ReusableNativePrograms.LibIL2CPP) { BuildMode = settings.SettingsForConversionAndCompilation.StaticLibIl2Cpp ? NativeProgramLibraryBuildMode.PreferStatic : NativeProgramLibraryBuildMode.PreferShared });
            // ExternalLibIl2Cpp is a semicolon-separated list, and each entry is linked as a
            // static library. Empty entries, such as one left by a trailing ';', are skipped.
            generatedCode.Libraries.Add(IfExternalLibIl2Cpp, settings => settings.SettingsForConversionAndCompilation.ExternalLibIl2Cpp.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(f => new StaticLibrary((DeployableFile)f)));
            // The two predicates are complements, so exceptions are enabled for every
            // configuration. RTTI, by contrast, is added only when libil2cpp is built from source
            // and the toolchain needs it.
            generatedCode.Exceptions.Add(cfg => IfLibIL2CPP(cfg) || IfExternalLibIl2Cpp(cfg));
            generatedCode.RTTI.Add(npc => IfLibIL2CPP(npc) && npc.ToolChain.EnablingExceptionsRequiresRTTI);
            generatedCode.Defines.Add(configuration => configuration.CodeGen == CodeGen.Debug, "IL2CPP_DEBUG=1");
            generatedCode.Defines.Add(IfExternalLibIl2Cpp, config => ReusableNativePrograms.LibIL2CPP.PublicDefines.For(config));
            // Follows IfCompileDebugger, e.g. port 56000 gives IL2CPP_DEBUGGER_PORT=56000.
            generatedCode.Defines.Add(IfCompileDebugger, config => new[] { $"IL2CPP_DEBUGGER_PORT={config.CompilationSettings.DebuggerPort}" });
            generatedCode.Defines.Add("HAVE_BDWGC_GC");
            // The baselib defines match the ones libil2cpp exports publicly.
            generatedCode.Defines.Add("BASELIB_INLINE_NAMESPACE=il2cpp_baselib");
            generatedCode.Defines.Add(config => ShouldBuildBaselibAsADynamicLibrary(config.Platform), "BASELIB_USE_DYNAMICLIBRARY=1");
            generatedCode.Defines.Add(AdditionalDefines);

            generatedCode.SupportLeafInputCaching.Add(false);

            generatedCode.CompilerSettings().Add(s => s.CompilationSettings.TreatWarningsAsErrors,
                c => c.WithWarningsAsErrors(true));

            // The shared optimization, flag and warning settings come after the program-specific
            // settings above.
            ApplySettingsValidForAllPrograms(generatedCode);

            // Platform logic configures the generated program and its native dependencies after
            // the shared settings, so it works on the complete program.
            foreach (var pbl in PlatformBuildLogics)
            {
                pbl.ConfigureGeneratedCodeProgram(generatedCode);
                pbl.ConfigureNativeDependencies(generatedCode);
            }

            // Each request extra is optional and a null list is skipped; each additional library
            // is linked as a static library.
            if (compilationRequest.AdditionalLibraries != null)
                foreach (var lib in compilationRequest.AdditionalLibraries)
                    generatedCode.Libraries.Add(new StaticLibrary((DeployableFile)lib));

            if (compilationRequest.AdditionalDefines != null)
                foreach (var define in compilationRequest.AdditionalDefines)
                    generatedCode.Defines.Add(define);

            if (compilationRequest.AdditionalIncludeDirectories != null)
                foreach (var includeDirectory in compilationRequest.AdditionalIncludeDirectories)
                    generatedCode.IncludeDirectories.Add(includeDirectory.ToNPath());

            // Each deployed file path becomes a support file of the generated program.
            if (compilationRequest.AdditionalDeployedFiles != null)
                foreach (var deployedFile in compilationRequest.AdditionalDeployedFiles)
                    generatedCode.SupportFiles.Add(new DeployableFile(deployedFile));

            return new ConversionResultNativeProgram { GeneratedCode = generatedCode, MetadataFiles = conversionResult.MetadataFiles, SymbolFiles = conversionResult.SymbolFiles};
        }

        /// <summary>
        /// Derives settings that depend on the class library and writes them into the environment
        /// data. It must run before BuildLogic is constructed for AdditionalDefines to reach the
        /// programs created there. Each call appends to the existing defines and exclude lists, so
        /// a second call adds the same entries again.
        /// </summary>
        public static void UpdateEnvironmentData(Unity.IL2CPP.Api.EnvironmentData environmentData, SettingsForConversionAndCompilation settingsForConversionAndCompilation)
        {
            environmentData.UsingNewBcl = UsingNewBcl(settingsForConversionAndCompilation);
            environmentData.DotnetRuntimeFeatures = settingsForConversionAndCompilation.DotnetRuntimeFeature;
            // With the new class library, MONO_NET8_BCL=1 is defined, and the
            // globalization-invariant define is added only when that runtime feature flag is set.
            // libil2cpp also drops the mono, thread-pool, icalls and os/ClassLibraryPAL paths
            // listed below.
            if (environmentData.UsingNewBcl)
            {
                var newDefines = new List<string>();
                newDefines.Add("MONO_NET8_BCL=1");
                if(settingsForConversionAndCompilation.DotnetRuntimeFeature.HasFlag(DotnetRuntimeFeatures.GlobalizationInvariant))
                {
                    newDefines.Add("IL2CPP_SYSTEM_GLOBALIZATION_INVARIANT=1");
                }
                environmentData.AdditionalDefines = environmentData.AdditionalDefines == null ? newDefines.ToArray() : environmentData.AdditionalDefines.Concat(newDefines).ToArray();

                var newExcludes = new[]
                {
                    "mono/", "mono/ThreadPool/", "mono/MonoPosixHelper.cpp",
                    "vm/ThreadPoolMs.cpp",
                    //entire directories
                    "icalls/", "os/ClassLibraryPAL/",
                };
                environmentData.LibIl2CppExcludePaths = environmentData.LibIl2CppExcludePaths == null ? newExcludes : environmentData.LibIl2CppExcludePaths.Concat(newExcludes).ToArray();
            }
            else
            {
                // With the old class library, only the intrinsics/ and icalls_monoaot/ trees are
                // excluded.
                var newExcludes = new[]
                {
                    //entire directories
                    "intrinsics/",
                    "icalls_monoaot/",
                };
                environmentData.LibIl2CppExcludePaths = environmentData.LibIl2CppExcludePaths == null ? newExcludes : environmentData.LibIl2CppExcludePaths.Concat(newExcludes).ToArray();
            }
        }

        /// <summary>
        /// A null profile counts as the new class library, as does any profile starting with
        /// unityaot2, e.g. unityaot2 or unityaot2-linux; unityaot-linux does not.
        /// </summary>
        static bool UsingNewBcl(SettingsForConversionAndCompilation settingsForConversionAndCompilation)
        {
            return settingsForConversionAndCompilation.Dotnetprofile == null || settingsForConversionAndCompilation.Dotnetprofile.StartsWith("unityaot2");
        }

        /// <summary>
        /// Adds metadata to the package by default.
        /// </summary>
        public AppPackage ConfigureAppPackage(AppPackage appPackage, ConversionResultNativeProgram conversionResult)
        {
            return ConfigureAppPackage(appPackage, conversionResult, true);
        }

        /// <summary>
        /// Platform logics configure the package first. When metadata is skipped, or there are no
        /// metadata files, the method returns before the test data files are added, so both
        /// additions depend on the same condition.
        /// </summary>
        public AppPackage ConfigureAppPackage(AppPackage appPackage, ConversionResultNativeProgram conversionResult, bool addMetadataToPackage)
        {
            foreach (var platform in PlatformBuildLogics)
                platform.ConfigureAppPackage(appPackage, conversionResult);

            if (!addMetadataToPackage || conversionResult.MetadataFiles == null)
                return appPackage;

            // Metadata goes under RelativeDataPath inside the package, evaluated per
            // configuration. The with expression copies the bundle record and changes only its
            // destination.
            appPackage.DataFiles.Add(config =>
            {
                return conversionResult.MetadataFiles with { DestinationSubDirectory = config.CompilationRequestConfiguration.CompilationSettings.RelativeDataPath.ToNPath() };
            });

            appPackage.DataFiles.Add(config =>
            {
                // Each test data path becomes a deployable file.
                return config.CompilationRequestConfiguration.CompilationSettings.TestPackageDataFiles.Select(p => new DeployableFile(p.ToNPath()));
            });

            return appPackage;
        }

        /// <summary>
        /// Copies metadata next to the deployed binary, under its RelativeDataPath, and makes the
        /// binary depend on the copies, so building the binary also deploys the data. For a binary
        /// at out/bin/game and RelativeDataPath Data the target is out/bin/Data. Nothing is copied
        /// when there is no metadata or it already sits at that path.
        /// </summary>
        public void DeployMetadataFor(BuiltNativeProgram deployed, ConversionResultNativeProgram conversionResultNativeProgram, CompilationRequestConfiguration config)
        {
            var copiedMetadataPath = $"{deployed.Path.Parent}/{config.CompilationSettings.RelativeDataPath}";
            var metadataFiles = conversionResultNativeProgram.MetadataFiles;
            if (metadataFiles != null && metadataFiles.Location != copiedMetadataPath)
            {
                // A null file list from the deploy call is treated as empty.
                Backend.Current.AddDependency(deployed.Path, metadataFiles.DeployTo(copiedMetadataPath).Files ?? Array.Empty<NPath>());
            }
        }

        /// <summary>
        /// Scans a flag string for paths of files that exist. Each flag is tried raw,
        /// URL-unescaped, after its first '=', and minus a two-character prefix, with quotes
        /// stripped each time. A file matched by more than one reading is added once per match, so
        /// the result can hold duplicates. For example, -L%2Ftmp%2Flib.a yields /tmp/lib.a through
        /// the unescaped prefix reading.
        /// </summary>
        private static NPath[] GetInputFilesFromFlags(string flagsString)
        {
            var inputs = new List<NPath>();
            var flags = Unity.IL2CPP.Api.CompilationSettings.SplitFlags(flagsString);
            foreach (var flag in flags)
            {
                var input = flag.Trim('"').ToNPath();
                if (input.FileExists())
                {
                    inputs.Add(input);
                }

                input = Uri.UnescapeDataString(flag).Trim('"').ToNPath();
                if (input.FileExists())
                {
                    inputs.Add(input);
                }

                // Leading dashes are trimmed and only the part between the first and second '=' is
                // tried, e.g. --out=a.txt gives a.txt and a=b=c gives b.
                var parts = flag.TrimStart('-').Split('=');
                if (parts.Length > 1)
                {
                    input = parts[1].Trim('"').ToNPath();
                    if (input.FileExists())
                    {
                        inputs.Add(input);
                    }

                    input = Uri.UnescapeDataString(parts[1]).Trim('"').ToNPath();
                    if (input.FileExists())
                    {
                        inputs.Add(input);
                    }
                }

                // Flags of three or more characters starting with '-' are also tried without their
                // first two characters, covering forms like -Ipath; for --x=y this gives x=y.
                if (flag.Length > 2 && flag[0] == '-')
                {
                    input = flag.Substring(2).Trim('"').ToNPath();
                    if (input.FileExists())
                    {
                        inputs.Add(input);
                    }

                    input = Uri.UnescapeDataString(flag.Substring(2)).Trim('"').ToNPath();
                    if (input.FileExists())
                    {
                        inputs.Add(input);
                    }
                }
            }

            return inputs.ToArray();
        }

        private static Func<CompilationRequestConfiguration, bool> IfDevelopmentMode { get; } = config => config.SettingsForConversionAndCompilation.DevelopmentMode;
        /// <summary>
        /// IfNotCompileDebugger reads IfCompileDebugger, which is declared after it. Static
        /// initializers run in text order, but the lambda reads the property only when invoked, and
        /// by then both are set.
        /// </summary>
        private static Func<CompilationRequestConfiguration, bool> IfNotCompileDebugger { get; } = npc => !IfCompileDebugger(npc);
        private static Func<CompilationRequestConfiguration, bool> IfCompileDebugger { get; } = npc => npc.SettingsForConversionAndCompilation.EnableDebugger;

        /// <summary>
        /// Extensions passed to Files for recursive C and C++ source collection.
        /// </summary>
        private static readonly string[] C_CPP = new[] {"c", "cpp"};
        /// <summary>
        /// Substrings matched against each source path relative to libil2cpp; build/ also matches
        /// any folder whose name ends in build, such as foobuild/.
        /// </summary>
        private static readonly string[] CMakeBuildPaths = new[] { "camke-build/", "out/build/", "build/" };

        /// <summary>
        /// Debug and FastDebug disable optimization, the three release variants optimize for speed,
        /// MinSizeRel optimizes for size, and any other value falls back to disabled.
        /// </summary>
        internal static global::Bee.NativeProgramSupport.OptimizationLevel GetOptimizationLevel(Unity.IL2CPP.Api.CompilationSettings settings)
        {
            switch (settings.Configuration)
            {
                case Unity.IL2CPP.Api.BuildConfiguration.Debug:
                case Unity.IL2CPP.Api.BuildConfiguration.FastDebug:
                    return global::Bee.NativeProgramSupport.OptimizationLevel.Disabled;
                case Unity.IL2CPP.Api.BuildConfiguration.Release:
                case Unity.IL2CPP.Api.BuildConfiguration.ReleasePlus:
                case Unity.IL2CPP.Api.BuildConfiguration.ReleaseUBSanitized:
                    // note: vs2022 clang cl seems to cause some issues with -O3, so we use -O2 here instead
                    return global::Bee.NativeProgramSupport.OptimizationLevel.FromSpeed;
                case Unity.IL2CPP.Api.BuildConfiguration.MinSizeRel:
                    return global::Bee.NativeProgramSupport.OptimizationLevel.FromSize;
                default:
                    return global::Bee.NativeProgramSupport.OptimizationLevel.Disabled;
            }
        }

        /// <summary>
        /// Delegates to Utils with both the inline linker flags and the linker flags file from the
        /// compilation settings.
        /// </summary>
        internal static string[] CombineLinkerFlags(CompilationRequestConfiguration config)
        {
            return Utils.CombineLinkerFlags(config.CompilationSettings.LinkerFlags, config.CompilationSettings.LinkerFlagsFile);
        }
    }
}
