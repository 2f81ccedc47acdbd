/*
 * Per-platform base class that configures IL2CPP native build programs. Subclasses supply
 * toolchains, warning policies, native BCL dependencies and intrinsics compiler arguments. The
 * base class adds baselib libraries, P/Invoke defines, SIMD settings, static ICU linking and usym
 * post-processing. Most settings are registered with the ForMyPlatform predicate, so they apply
 * only to configurations whose toolchain platform equals this instance's Platform.
 * GetPlatformBuildLogic finds a concrete subclass by name through reflection and builds it with an
 * EnvironmentData, whose flags gate most of the configuration. ReusableNativePrograms holds the
 * shared native programs that ConfigureStaticIcu wires together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.NativeProgramSupport.Building;
using NiceIO;
using Unity.Api.Attributes;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public abstract class PlatformBuildLogic
    {
        /// <summary>
        /// Compared against each configuration's toolchain platform in ForMyPlatform, which filters
        /// almost every setting this class registers.
        /// </summary>
        public abstract Platform Platform { get; }

        public abstract void ApplySettingsValidForAllPrograms(NativeProgram program);

        public abstract IEnumerable<NPath> GetNativeBclDependencies();

        public abstract void ConfigureReusableNativePrograms(ReusableNativePrograms reusableNativePrograms);

        public abstract WarningAndPolicy[] WarningPoliciesFor(CompilationRequestConfiguration config);

        public abstract ToolChain UserAvailableToolchainFor(Architecture architecture, NPath toolChainPath, NPath sysRootPath = null, bool targetIsSimulator = false);
        public abstract ToolChain PinnedToolchainFor(Architecture architecture, NPath il2cpp_deps);
        /// <summary>
        /// Receives only the flags kept by StripSimdFlags, which are those at or above AVX2 by enum
        /// value, and returns raw compiler arguments for them.
        /// </summary>
        protected abstract string[] GetIntrinsicsCompilerArgs(IntrinsicsFeatureFlags[] flags);

        protected EnvironmentData EnvironmentData { get; }
        /// <summary>
        /// Bound to AddBaseLibLibraries in the constructor, so callers can pass the baselib setup
        /// wherever an Action&lt;NativeProgram&gt; is expected.
        /// </summary>
        public Action<NativeProgram> SetupBaseLib { get; }

        protected PlatformBuildLogic(EnvironmentData environmentData)
        {
            EnvironmentData = environmentData;
            SetupBaseLib = AddBaseLibLibraries;
        }

        /// <summary>
        /// Without a configured BaselibDirectory, the legacy path is built from code generation
        /// mode and platform name. For example, a Debug build whose platform name is P gives
        /// "&lt;distribution&gt;/build/baselib/debug_P". Any mode other than Debug gives
        /// "release_P".
        /// </summary>
        PrecompiledLibrary[] GetBaseLibLibraries(CompilationRequestConfiguration config)
        {
            if (string.IsNullOrEmpty(EnvironmentData.BaselibDirectory))
            {
                var baseLibPath = ((config.CodeGen == CodeGen.Debug) ? "debug" : "release") + "_" + Il2CppBaselibPlatformNameFor(config);
                var legacyBaselibDir = EnvironmentData.Il2CppDistributionDirectory + $"/build/baselib/" + baseLibPath;

                return GetBaseLibLibrariesForBaselibDirPath(legacyBaselibDir, config);
            }
            return GetBaseLibLibrariesForBaselibDirPath(EnvironmentData.BaselibDirectory, config);
        }

        /// <summary>
        /// By default returns a single static library named baselib, with the toolchain's static
        /// library extension. Overrides can return more libraries or different ones.
        /// </summary>
        protected virtual PrecompiledLibrary[] GetBaseLibLibrariesForBaselibDirPath(NPath baseLibDir, NativeProgramConfiguration configuration)
        {
            return new PrecompiledLibrary[] {
                new StaticLibrary($"{baseLibDir}/baselib.{configuration.ToolChain.StaticLibraryFormat.Extension}")
            };
        }

        /// <summary>
        /// Returns null for configurations of other platforms, so a caller can ask every platform
        /// logic and keep the non-null answer.
        /// </summary>
        public NPath PlatformDistributionDirectoryFor(CompilationRequestConfiguration config)
        {
            if (!ForMyPlatform(config))
                return null;
            return PlatformDistributionDirectory;
        }

        /// <summary>
        /// Tries "&lt;distribution&gt;/Platforms/&lt;Name&gt;/il2cpp" first, then
        /// "&lt;PlatformDirectory&gt;/Tools/il2cpp" when PlatformDirectory is set. Returns null if
        /// neither exists. The file system is checked on every read.
        /// </summary>
        protected virtual NPath PlatformDistributionDirectory
        {
            get
            {
                NPath result = $"{EnvironmentData.Il2CppDistributionDirectory}/Platforms/{Platform.Name}/il2cpp";
                if (result.DirectoryExists())
                {
                    return result;
                }

                if (!string.IsNullOrEmpty(EnvironmentData.PlatformDirectory))
                {
                    result = $"{EnvironmentData.PlatformDirectory}/Tools/il2cpp";

                    if (result.DirectoryExists())
                    {
                        return result;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns null in the base class; subclasses may override to supply a library.
        /// </summary>
        public virtual ILibrary BoehmGCLibraryFor(CompilationRequestConfiguration config)
        {
            return null;
        }

        protected string Il2CppBaselibPlatformNameFor(CompilationRequestConfiguration config)
        {
            return Il2CppBaselibPlatformNameFor(config.ToolChain);
        }

        /// <summary>
        /// The default uses the toolchain's LegacyPlatformIdentifier; overrides can map a toolchain
        /// to a different baselib directory name.
        /// </summary>
        protected virtual string Il2CppBaselibPlatformNameFor(ToolChain toolChain)
        {
            return toolChain.LegacyPlatformIdentifier;
        }

        /// <summary>
        /// Gives the baselib platform name without a configuration, by building the pinned
        /// toolchain from the architecture string and the deps path.
        /// </summary>
        public string Il2CppBaselibPlatformNameForPinnedToolChain(string il2cppArchitecture, string il2cpp_deps)
        {
            return Il2CppBaselibPlatformNameFor(PinnedToolchainFor(BeeArchitectures.For(il2cppArchitecture), il2cpp_deps));
        }

        /// <summary>
        /// The casts make == resolve at compile time to the operator of
        /// ClassInsteadOfEnumPatternBase, not to any operator of the derived static types.
        /// </summary>
        public bool ForMyPlatform(CompilationRequestConfiguration c) => (ClassInsteadOfEnumPatternBase)c.ToolChain.Platform == (ClassInsteadOfEnumPatternBase)Platform;
        public bool ForMyPlatform(Il2CppAppPackageConfiguration c) => ForMyPlatform(c.CompilationRequestConfiguration);

        /// <summary>
        /// True only when the platform matches and the configuration is building a package for
        /// testing.
        /// </summary>
        public bool ForTestPackageOnMyPlatform(CompilationRequestConfiguration c) => ForMyPlatform(c) && c.CompilationSettings.BuildPackageForTesting;
        public bool ForTestPackageOnMyPlatform(Il2CppAppPackageConfiguration c) => ForTestPackageOnMyPlatform(c.CompilationRequestConfiguration);
        /// <summary>
        /// The cast throws InvalidCastException if the wrapped package configuration is not an
        /// Il2CppAppPackageConfiguration.
        /// </summary>
        public bool ForTestPackageOnMyPlatform(AppPackageConfigurationWithSpecificArchitecture c) => ForTestPackageOnMyPlatform((Il2CppAppPackageConfiguration)c.AppPackageConfiguration);
        protected NPath Il2CppDistributionDirectory => EnvironmentData.Il2CppDistributionDirectory;
        /// <summary>
        /// These paths join relative directory names taken from EnvironmentData onto the
        /// distribution directory.
        /// </summary>
        protected NPath MonoSourcesDirectory => $"{Il2CppDistributionDirectory}/{EnvironmentData.MonoSourcesDirectory}";
        protected NPath LibIL2CPPDirectory => $"{Il2CppDistributionDirectory}/{EnvironmentData.LibIL2CPPDirectoryName}";
        protected NPath BdwgcDirectory => $"{Il2CppDistributionDirectory}/{EnvironmentData.BdwgcDirectory}";
        /// <summary>
        /// The runtime native directories are fixed relative paths under the distribution
        /// directory, and each library directory below is derived from this one.
        /// </summary>
        public NPath RuntimeNativeDirectory => Il2CppDistributionDirectory.Combine("external/runtime/src/native");
        public NPath MiniPALDirectory => RuntimeNativeDirectory.Combine("minipal");

        public NPath RuntimeNativeLibsDirectory => RuntimeNativeDirectory.Combine("libs");
        public NPath SystemNativeDirectory => RuntimeNativeLibsDirectory.Combine("System.Native");
        public NPath SystemGlobalizationNativeDirectory => RuntimeNativeLibsDirectory.Combine("System.Globalization.Native");
        public NPath SystemIOCompressionNativeDirectory => RuntimeNativeLibsDirectory.Combine("System.IO.Compression.Native");
        public NPath SystemIOPortsNativeDirectory => RuntimeNativeLibsDirectory.Combine("System.IO.Ports.Native");
        public NPath SystemNetSecurityNativeDirectory => RuntimeNativeLibsDirectory.Combine("System.Net.Security.Native");
        public NPath SystemSecurityCryptographyNativeAndroidDirectory => RuntimeNativeLibsDirectory.Combine("System.Security.Cryptography.Native.Android");
        public NPath SystemSecurityCryptographyNativeAppleDirectory => RuntimeNativeLibsDirectory.Combine("System.Security.Cryptography.Native.Apple");
        public NPath SystemSecurityCryptographyNativeOpenSslDirectory => RuntimeNativeLibsDirectory.Combine("System.Security.Cryptography.Native");

        /// <summary>
        /// Does nothing unless the new BCL is in use. Platforms with their own
        /// System.IO.Compression.Native implementation override this to skip the compression
        /// defines.
        /// </summary>
        public virtual void ConfigureGeneratedCodeProgram(NativeProgram generatedCodeProgram)
        {
            // if using dotnet bcl, add these defines only to platforms which should
            // not contain per-platform implementation of System.IO.Compression.Native.
            // Conversely, platforms with own implementation use their own overrides
            if (EnvironmentData.UsingNewBcl)
            {
                generatedCodeProgram.Defines.Add(
                    ForMyPlatform,
                    "FORCE_PINVOKE_libSystem_IO_Compression_Native_INTERNAL",
                    "FORCE_PINVOKE_System_IO_Compression_Native_INTERNAL");

                // The globalization P/Invoke defines are skipped when invariant globalization is
                // enabled, because no ICU-backed native library is used then.
                generatedCodeProgram.Defines.Add(
                    c => ForMyPlatform(c) && !EnvironmentData.DotnetRuntimeFeatures.HasFlag(DotnetRuntimeFeatures.GlobalizationInvariant),
                    "FORCE_PINVOKE_libSystem_Globalization_Native_INTERNAL", "FORCE_PINVOKE_System_Globalization_Native_INTERNAL");

                // The SIMD level and the remaining intrinsics are applied as compiler settings
                // without a ForMyPlatform filter, so they reach every configuration of this
                // program.
                if (EnvironmentData.IntrinsicsFeatures.Length > 0)
                {
                    // For example, with flags {SSE2, SSE4_1} where SSE4_1 has the higher value,
                    // the SSE level becomes SSE4_1. If every flag lies above AVX2, the result is
                    // null and no SSE setting is added.
                    var simdFlag = GetLatestSimdFlag(EnvironmentData.IntrinsicsFeatures);
                    if (simdFlag != null)
                    {
                        generatedCodeProgram.CompilerSettings().Add(c => c.WithSSE(ToSimd(simdFlag.Value)));
                    }

                    // AVX2 passes both filters, so it sets the SSE level and is also handed to
                    // GetIntrinsicsCompilerArgs.
                    var strippedFlags = StripSimdFlags(EnvironmentData.IntrinsicsFeatures);
                    if (strippedFlags.Length > 0)
                    {
                        var strippedFlagsArgs = GetIntrinsicsCompilerArgs(strippedFlags);
                        // An empty argument array means the platform maps these features to no
                        // flags, so no custom flags are added.
                        if (strippedFlagsArgs.Length > 0)
                        {
                            generatedCodeProgram.CompilerSettings().Add(c => c.WithCustomFlags(strippedFlagsArgs));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each native BCL file returned by the subclass becomes a deployable support file for
        /// matching configurations. Nothing is added for the old BCL or when native dependencies
        /// are skipped.
        /// </summary>
        public void ConfigureNativeDependencies(NativeProgram generatedCodeProgram)
        {
            if (EnvironmentData.UsingNewBcl && !EnvironmentData.SkipNativeDependencies)
            {
                var nativeLibs = GetNativeBclDependencies();
                foreach (var nativeLib in nativeLibs)
                {
                    generatedCodeProgram.SupportFiles.Add(ForMyPlatform, new DeployableFile(nativeLib));
                }
            }
        }

        /// <summary>
        /// Returns "&lt;BclDistributionDirectory&gt;/native/icudt.dat" only when the new BCL is
        /// used, globalization is not invariant and the file exists. Otherwise it returns null.
        /// </summary>
        protected NPath GetIcuDatabaseFile()
        {
            if (EnvironmentData.UsingNewBcl && !EnvironmentData.DotnetRuntimeFeatures.HasFlag(DotnetRuntimeFeatures.GlobalizationInvariant))
            {
                var icuData = EnvironmentData.BclDistributionDirectory.ToNPath().Combine("native").Combine("icudt.dat");
                if (icuData.Exists())
                {
                    return icuData;
                }
            }

            return null;
        }

        /// <summary>
        /// The default returns the package unchanged; platforms override this to adjust the app
        /// package for a conversion.
        /// </summary>
        protected internal virtual AppPackage ConfigureAppPackage(AppPackage appPackage,
            BuildLogic.ConversionResultNativeProgram conv) => appPackage;

        public virtual bool RequiresSystemDotNetForAppPackage() => false;

        public string ObjectFileExtensionForPinnedToolchain(string il2cppArchitecture, string il2cpp_deps)
        {
            return PinnedToolchainFor(BeeArchitectures.For(il2cppArchitecture), il2cpp_deps).CppCompiler.ObjectExtension;
        }

        /// <summary>
        /// Platforms that support usym generation must override this. Otherwise
        /// PostProcessBuiltNativeProgram throws whenever GenerateUsymFile is set.
        /// </summary>
        protected virtual NPath SymbolFileForUsymFrom(BuiltNativeProgram builtNativeProgram)
        {
            throw new ArgumentException("Unsupported feature '--generate-usym-file'");
        }

        /// <summary>
        /// By default the output goes to a "build" sibling of the generated C++ directory, for
        /// example ".../out/cpp" gives ".../out/build".
        /// </summary>
        protected virtual NPath OutputDirectoryForUsym(BuiltNativeProgram builtNativeProgram, ConversionRequest conv, CompilationRequestConfiguration config)
        {
            return conv.Generatedcppdir.ToNPath().Parent.Combine("build");
        }

        /// <summary>
        /// Selects whether the il2cpp file root passed to the usym tool is relative to the current
        /// directory or absolute.
        /// </summary>
        protected virtual bool UseRelativeIl2CppFileRoot => false;

        /// <summary>
        /// Returns the input unchanged unless usym generation is requested. In that case it returns
        /// a new instance with the usym tool step appended to its support files, so callers must
        /// use the returned value.
        /// </summary>
        public virtual BuiltNativeProgram PostProcessBuiltNativeProgram(BuiltNativeProgram builtNativeProgram, ConversionRequest conv, CompilationRequestConfiguration config)
        {
            if (config.SettingsForConversionAndCompilation.GenerateUsymFile)
            {
                var cppDir = conv.Generatedcppdir.ToNPath();

                // The il2cpp_file variable that drives the relativization of paths in usym is the same variable that drives the relativization of paths in il2cpp-file-mapping.json file generation.
                // it's relative to either unity root or project folder, depending on the platform
                var il2cppFileRootDir = UseRelativeIl2CppFileRoot ?
                    cppDir.MakeAbsolute().RelativeTo(NPath.CurrentDirectory) :
                    cppDir.MakeAbsolute();

                // The with-expression creates a new instance and leaves the passed-in object
                // untouched.
                builtNativeProgram = builtNativeProgram with
                {
                    SupportFiles = builtNativeProgram.SupportFiles.Append(Usymtool.Setup(
                        SymbolFileForUsymFrom(builtNativeProgram), EnvironmentData,
                        config.SettingsForConversionAndCompilation, cppDir,
                        OutputDirectoryForUsym(builtNativeProgram, conv, config), il2cppFileRootDir
                    ))
                };
            }

            return builtNativeProgram;
        }

        /// <summary>
        /// Default fixed port for the debugger; platforms may override it.
        /// </summary>
        public virtual int DebuggerFixedPort => 56000;
        /// <summary>
        /// Predicate that is true for every configuration.
        /// </summary>
        protected static Func<CompilationRequestConfiguration, bool> IfLibIL2CPP { get; } = settings => true;

        void AddBaseLibLibraries(NativeProgram program)
        {
            // The libraries are resolved lazily, per configuration, through GetBaseLibLibraries
            // and only for this platform.
            program.Libraries.Add(ForMyPlatform, GetBaseLibLibraries);
        }

        [UnconditionalSuppressMessage("ILLinker", "IL2072", Justification = "We'll make sure it holds together by another mechanism.")]
        [UnconditionalSuppressMessage("ILLinker", "IL2070", Justification = "We'll make sure it holds together by another mechanism.")]
        public static PlatformBuildLogic GetPlatformBuildLogic(string platformName, EnvironmentData data = null)
        {
            if (platformName.Equals("WinRT", StringComparison.InvariantCultureIgnoreCase))
            {
                platformName = "UWP";
            }

            var allTypes = DynamicLoader.GetAllTypesInAssemblies("Unity.IL2CPP.Bee.BuildLogic*.dll")
                .Where(a =>
                {
                    if (!typeof(PlatformBuildLogic).IsAssignableFrom(a))
                        return false;

                    if (a.FullName == null || !a.FullName.Contains("BuildLogic"))
                        return false;

                    return a.GetConstructor(new[] { typeof(EnvironmentData) })?.IsPublic == true;
                })
                .ToArray();

            var type = data == null || data.Il2CppDepsDirectory != null ? allTypes.FirstOrDefault(a => a.Name == $"{platformName}TestBuildLogic") : null;
            type ??= allTypes.FirstOrDefault(a => a.Name == $"{platformName}BuildLogic");
            if (type == null)
                throw new ArgumentException($"Could not find BuildLogic type for \"{platformName}\". Expected to find type \"{platformName}BuildLogic\".");

            // A default EnvironmentData is created only after the type lookup, so a null argument
            // still allows the test variant to be chosen above.
            data ??= new EnvironmentData();

            var buildLogic = (PlatformBuildLogic)Activator.CreateInstance(type, data);
            if (buildLogic == null)
                throw new ArgumentException($"Could not instantiate PlatformBuildLogic class for \"{platformName}\". Attempt to instantiate type \"{platformName}BuildLogic\" failed.");
            return buildLogic;
        }

        /// <summary>
        /// Returns false and changes nothing when globalization is invariant. Otherwise it links
        /// the two ICU programs statically into LibIL2CPP, turns RTTI on for them, adds static-ICU
        /// defines, compiles pal_icushim_static.c as C++ with the ICU headers, and returns true.
        /// </summary>
        protected bool ConfigureStaticIcu(ReusableNativePrograms reusableNativePrograms)
        {
            if (EnvironmentData.DotnetRuntimeFeatures.HasFlag(DotnetRuntimeFeatures.GlobalizationInvariant))
            {
                // Only available in dotnet / .NET builds
                return false;
            }

            // Pass bits of icu to linker
            reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.Libicuuc)
            {
                BuildMode = NativeProgramLibraryBuildMode.Static
            });
            reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.Libicui18n)
            {
                BuildMode = NativeProgramLibraryBuildMode.Static
            });

            // Reset icu to use rtti.
            reusableNativePrograms.Libicuuc.CompilerSettings().Add(ForMyPlatform, s => s.WithRTTI(true));
            // RTTI is enabled here for both ICU libraries, for this platform only.
            reusableNativePrograms.Libicui18n.CompilerSettings().Add(ForMyPlatform, s => s.WithRTTI(true));

            // pal_icushim_static.c does not guard against ICU_ENABLE_RENAMING (U_DISABLE_RENAMING) which it need to.
            reusableNativePrograms.SystemGlobalizationNative.Defines.Add(ForMyPlatform, _ => new[] { "STATIC_ICU=1" });
            // Both the globalization library and libil2cpp get a define, so each side compiles its
            // static-ICU code path.
            reusableNativePrograms.LibIL2CPP.Defines.Add(ForMyPlatform, _ => new[] { "IL2CPP_STATIC_ICU=1" });

            reusableNativePrograms.SystemGlobalizationNative.Sources.Add(ForMyPlatform, SystemGlobalizationNativeDirectory.Combine("pal_icushim_static.c"));
            // The C++ language setting is scoped to pal_icushim_static.c alone; the other sources
            // keep their language.
            reusableNativePrograms.SystemGlobalizationNative.CompilerSettings().Add(ForMyPlatform, s => s.WithLanguage(Language.CPlusPlus), SystemGlobalizationNativeDirectory.Combine("pal_icushim_static.c"));
            reusableNativePrograms.SystemGlobalizationNative.IncludeDirectories.Add(ForMyPlatform,
                Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/common"), Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/i18n")
            );

            return true;
        }

        /// <summary>
        /// Skips flags above AVX2 and any flag not greater than the current best, so the result is
        /// the highest flag up to AVX2 whatever the input order. It is null for an empty array.
        /// </summary>
        static IntrinsicsFeatureFlags? GetLatestSimdFlag(IntrinsicsFeatureFlags[] flags)
        {
            IntrinsicsFeatureFlags? result = null;

            foreach (var flag in flags)
            {
                if (flag > IntrinsicsFeatureFlags.AVX2 || (result is not null && flag <= result))
                {
                    continue;
                }

                result = flag;
            }

            return result;
        }

        /// <summary>
        /// Keeps AVX2 and every flag above it, compared by enum value.
        /// </summary>
        static IntrinsicsFeatureFlags[] StripSimdFlags(IntrinsicsFeatureFlags[] flags) => flags.Where(f => f >= IntrinsicsFeatureFlags.AVX2).ToArray();

        /// <summary>
        /// Maps each intrinsics level from NoIntrinsics through AVX2 to the same SIMD level; any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        static SIMD ToSimd(IntrinsicsFeatureFlags featureFlag)
        {
            return featureFlag switch
            {
                IntrinsicsFeatureFlags.NoIntrinsics => SIMD.None,
                IntrinsicsFeatureFlags.SSE => SIMD.SSE,
                IntrinsicsFeatureFlags.SSE2 => SIMD.SSE2,
                IntrinsicsFeatureFlags.SSE3 => SIMD.SSE3,
                IntrinsicsFeatureFlags.SSSE3 => SIMD.SSSE3,
                IntrinsicsFeatureFlags.SSE4_1 => SIMD.SSE4_1,
                IntrinsicsFeatureFlags.SSE4_2 => SIMD.SSE4_2,
                IntrinsicsFeatureFlags.AVX => SIMD.AVX,
                IntrinsicsFeatureFlags.AVX2 => SIMD.AVX2,
                _ => throw new ArgumentOutOfRangeException(nameof(featureFlag), featureFlag, null)
            };
        }
    }

    public class ReusableNativePrograms
    {
        /// <summary>
        /// A new array is built on every read, so it shows the current property values, including
        /// nulls for programs not yet assigned. It holds twelve of the sixteen programs: both ICU
        /// programs, SystemIOPortsNative and SystemSecurityCryptographyNativeOpenSsl are not
        /// included.
        /// </summary>
        public NativeProgram[] All => new[]
        {
            LibIL2CPP, BoehmGC, ZLib, XXHash, MonoEgLibRuntimeDebugger, MonoRuntimeDebugger, SystemNative, SystemGlobalizationNative,
            SystemIOCompressionNative, SystemNetSecurityNative, SystemSecurityCryptographyNativeAndroid, SystemSecurityCryptographyNativeApple
        };

        /// <summary>
        /// The setters are internal, so these programs can only be assigned from within this
        /// assembly.
        /// </summary>
        public NativeProgram LibIL2CPP { get; internal set; }
        public NativeProgram BoehmGC { get; internal set; }
        public NativeProgram ZLib { get; internal set; }
        public NativeProgram XXHash { get; internal set; }
        public NativeProgram MonoRuntimeDebugger { get; internal set; }
        public NativeProgram MonoEgLibRuntimeDebugger { get; internal set; }
        public NativeProgram Libicuuc { get; internal set; }
        public NativeProgram Libicui18n { get; internal set; }
        public NativeProgram SystemNative { get; internal set; }
        public NativeProgram SystemGlobalizationNative { get; internal set; }
        public NativeProgram SystemIOCompressionNative { get; internal set; }
        public NativeProgram SystemIOPortsNative { get; internal set; }
        public NativeProgram SystemNetSecurityNative { get; internal set; }
        public NativeProgram SystemSecurityCryptographyNativeAndroid { get; internal set; }
        public NativeProgram SystemSecurityCryptographyNativeApple { get; internal set; }
        public NativeProgram SystemSecurityCryptographyNativeOpenSsl { get; internal set; }
    }
}
