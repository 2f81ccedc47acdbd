/*
 * Configures how native programs are compiled and linked when the toolchain is MSVC-based, and
 * each setting is registered under the ForMyPlatform filter. The constructor builds LackeyLibrary
 * once, using the same shared compiler settings that ApplySettingsValidForAllPrograms gives every
 * program. ConfigureReusableNativePrograms then attaches LackeyLibrary to LibIL2CPP, but only for
 * executable outputs. It also adds defines and sources to the runtime libraries.
 * ConfigureGeneratedCodeProgram adds linker rules for the generated code and then hands over to
 * the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Toolchain.VisualStudio;
using NiceIO;
using Unity.Api.Attributes;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public abstract class MsvcBasedPlatformBuildLogic : PlatformBuildLogic
    {
        /// <summary>
        /// Built once in the constructor and reused on every ConfigureReusableNativePrograms call,
        /// so every configuration links the same program.
        /// </summary>
        NativeProgramAsLibrary LackeyLibrary { get; }

        /// <summary>
        /// An output counts as an executable when its extension equals the toolchain's executable
        /// extension, so the check follows the toolchain rather than a fixed string.
        /// </summary>
        protected static bool IsWindowsExecutable(CompilationRequestConfiguration npc)
        {
            return npc.CompilationSettings.OutputFileExtension == npc.ToolChain.ExecutableFormat.Extension;
        }

        protected static bool IsWindowsDll(CompilationRequestConfiguration npc)
        {
            return npc.CompilationSettings.OutputFileExtension == npc.ToolChain.DynamicLibraryFormat.Extension;
        }

        protected static bool GenerateUSymFile(CompilationRequestConfiguration npc)
        {
            return npc.SettingsForConversionAndCompilation.GenerateUsymFile;
        }

        /// <summary>
        /// Defaults to false, and subclasses may override it.
        /// </summary>
        protected virtual bool PlatformUsesLibSystemNativeInternalizedPInvoke => false;

        protected MsvcBasedPlatformBuildLogic(EnvironmentData environmentData) : base(environmentData)
        {
            // The program is built from a single DllMain.cpp source with C++ exceptions turned
            // off.
            var lackey = new NativeProgram("Libil2cppLackey")
            {
                Sources = { $"{environmentData.Il2CppDistributionDirectory}/Libil2cppLackey/DllMain.cpp" },
                Exceptions = { false },
            };
            ApplySettingsValidForAllPrograms(lackey);
            // The three linker additions give DllMain as the entry point, skip the default
            // libraries and keep symbols unstripped.
            lackey.DynamicLinkerSettingsForMsvc().Add(l => l.WithEntryPoint("DllMain"));
            lackey.DynamicLinkerSettingsForMsvc().Add(l => l.WithCustomFlags("/NODEFAULTLIB"));
            lackey.DynamicLinkerSettingsForMsvc().Add(l => l.WithStrippedSymbolsFile(false));
            LackeyLibrary = new NativeProgramAsLibrary(lackey)
            {
                // We intentionally dont use an import lib,
                // because we want the resulting executable to not depend
                // on any DLLs of its own (e.g. gamecode.exe must not depend on lackey.dll)
                BuildMode = NativeProgramLibraryBuildMode.BagOfObjects,
                ConfigurationCustomizationCallback = c => c.WithCodeGen(CodeGen.Debug)
            };
        }

        public override void ApplySettingsValidForAllPrograms(NativeProgram program)
        {
            var c = program.CompilerSettingsForMsvc();
            // Every program on this platform gets C++ exceptions, Unicode, disabled iterator
            // debugging and the base Win32 defines. The Windows SDK build version is read by
            // casting the toolchain SDK to VisualStudioSdk.
            c.Add(ForMyPlatform, (config, settings) => settings.WithDebugInformationFormat(DebugInformationFormat.None).
                WithExceptionSettings(ExceptionSettings.Cpp).
                WithUnicode(true).
                WithIteratorDebugging(IteratorDebugging.Disabled).
                WithDefines(new[] { $"WINDOWS_SDK_BUILD_VERSION={((VisualStudioSdk)config.ToolChain.Sdk).SdkBuildVersion}" }).
                WithDefines(new[] { "WIN32", "NOMINMAX", "_CRT_SECURE_NO_WARNINGS", "_SCL_SECURE_NO_WARNINGS" }));

            // Additional security checks apply only to Release builds that still link the CRT; a
            // Release build with DontLinkCrt set skips them.
            c.Add(ForMyPlatform, c => c.CodeGen == CodeGen.Release && !c.CompilationSettings.DontLinkCrt, settings => settings.WithAdditionalSecurityChecks(true));
            c.Add(ForMyPlatform, c => c.CodeGen == CodeGen.Release, settings => settings.WithCustomFlags("/Zc:inline"));
            // The /Oi flag is added to every non-Release configuration, so Debug builds get it
            // too.
            c.Add(ForMyPlatform, c => c.CodeGen != CodeGen.Release, settings => settings.WithCustomFlags("/Oi"));
        }

        public override void ConfigureReusableNativePrograms(ReusableNativePrograms reusableNativePrograms)
        {
            // Everything in this block is added only when the new BCL is used; otherwise only the
            // LackeyLibrary, define, Mono and Boehm settings below apply.
            if (EnvironmentData.UsingNewBcl)
            {
                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.SystemIOCompressionNative) { BuildMode = NativeProgramLibraryBuildMode.Static });

                string[] platformDefines = { "HOST_WINDOWS", "PALEXPORT=EXTERN_C", "TARGET_WINDOWS", "_FILE_OFFSET_BITS=64", "WIN32", "_WINDOWS" };
                string[] bitizeDefine32 = { "HOST_32BIT", "HOST_X86", "TARGET_32BIT", "TARGET_X86" };
                string[] bitizeDefine64 = { "HOST_64BIT", "HOST_AMD64", "TARGET_64BIT", "TARGET_AMD64" };
                string[] bitizeDefineArm64 = { "HOST_64BIT", "HOST_ARM64", "TARGET_64BIT", "TARGET_ARM64" };

                // When SlimGlobalization is set, SystemGlobalizationNative is not linked into
                // LibIL2CPP and gets none of these defines or sources.
                if (!EnvironmentData.DotnetRuntimeFeatures.HasFlag(DotnetRuntimeFeatures.SlimGlobalization))
                {
                    reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.SystemGlobalizationNative) { BuildMode = NativeProgramLibraryBuildMode.Static });
                    reusableNativePrograms.SystemGlobalizationNative.Defines.Add(ForMyPlatform, platformDefines);
                    // At most one architecture-specific define set applies per configuration: x86
                    // gets the 32-bit HOST/TARGET set, x64 gets AMD64 and ARM64 gets ARM64.
                    reusableNativePrograms.SystemGlobalizationNative.Defines.Add(ForMyPlatform, c => c.ToolChain.Architecture.IsX86, bitizeDefine32);
                    reusableNativePrograms.SystemGlobalizationNative.Defines.Add(ForMyPlatform, c => c.ToolChain.Architecture.IsX64, bitizeDefine64);
                    reusableNativePrograms.SystemGlobalizationNative.Defines.Add(ForMyPlatform, c => c.ToolChain.Architecture.IsArm64, bitizeDefineArm64);
                    reusableNativePrograms.SystemGlobalizationNative.CompilerSettingsForMsvc().Add(ForMyPlatform, c => c.WithLanguage(Language.CPlusPlus));
                    reusableNativePrograms.SystemGlobalizationNative.Sources.Add(ForMyPlatform, SystemGlobalizationNativeDirectory.Combine("pal_timeZoneInfo.c"));
                }

                // This sits outside the SlimGlobalization check, so x86 SystemGlobalizationNative
                // builds get /Gz either way.
                reusableNativePrograms.SystemGlobalizationNative.CompilerSettings().Add(ForMyPlatform, c => c.ToolChain.Architecture.IsX86, c => c.WithCustomFlags("/Gz"));

                reusableNativePrograms.SystemIOCompressionNative.Defines.Add(ForMyPlatform, platformDefines);
                reusableNativePrograms.SystemIOCompressionNative.Defines.Add(ForMyPlatform, c => c.ToolChain.Architecture.IsX86, bitizeDefine32);
                reusableNativePrograms.SystemIOCompressionNative.Defines.Add(ForMyPlatform, c => c.ToolChain.Architecture.IsX64, bitizeDefine64);
                reusableNativePrograms.SystemIOCompressionNative.Defines.Add(ForMyPlatform, c => c.ToolChain.Architecture.IsArm64, bitizeDefineArm64);
                reusableNativePrograms.SystemIOCompressionNative.CompilerSettings().Add(ForMyPlatform, c => c.ToolChain.Architecture.IsX86, c => c.WithCustomFlags("/Gz"));
            }


            // The lackey objects and the LIBIL2CPP_IS_IN_EXECUTABLE=1 define are added only when
            // IsWindowsExecutable is true, so a DLL output gets neither.
            reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, IsWindowsExecutable, LackeyLibrary);
            reusableNativePrograms.LibIL2CPP.Defines.Add(ForMyPlatform, IsWindowsExecutable, "LIBIL2CPP_IS_IN_EXECUTABLE=1");


            reusableNativePrograms.MonoEgLibRuntimeDebugger.Sources.Add(ForMyPlatform, $"{MonoSourcesDirectory}/eglib/gunicode-win32.c");
            reusableNativePrograms.MonoRuntimeDebugger.Sources.Add(ForMyPlatform, $"{MonoSourcesDirectory}/utils/mono-os-wait-win32.c");

            // The four silenced warnings are appended to the existing policies with Concat, so
            // earlier policies are kept.
            reusableNativePrograms.MonoRuntimeDebugger.CompilerSettingsForMsvc().Add(
                ForMyPlatform,
                s => s.WithWarningPolicies(
                        s.WarningPolicies.Concat(new WarningAndPolicy[]
                        {
                            new("4244", WarningPolicy.Silent),
                            new("4267", WarningPolicy.Silent),
                            new("4047", WarningPolicy.Silent),
                            new("4197", WarningPolicy.Silent)
                        }).ToArray()
                    )
            );

            reusableNativePrograms.BoehmGC.PublicDefines.Add(ForMyPlatform, "WIN32_THREADS");
        }

        public override void ConfigureGeneratedCodeProgram(NativeProgram generatedCodeProgram)
        {
            var s = generatedCodeProgram.DynamicLinkerSettingsForMsvc();
            // The settings below are added in order after incremental linking, and
            // base.ConfigureGeneratedCodeProgram runs only after all of them.
            s.Add(ForMyPlatform, c => c.WithIncrementalLinking(IncrementalLinkingMode.Yes));


            // Drops uuid.lib from the default libraries and ignores linker warnings 4104 and 4206.
            s.Add(ForMyPlatform, l =>
            {
                l = l.WithNoDefaultLibs(new[] { "uuid.lib" });
                return l.WithCustomFlags("/IGNORE:4104", "/IGNORE:4206");
            });
            // /WX is added only when the compilation settings ask for warnings to be treated as
            // errors.
            s.Add(ForMyPlatform, config => config.CompilationSettings.TreatWarningsAsErrors, l =>  l.WithCustomFlags("/WX"));


            // Used to set subsystem and entry point. Library modes should not overwrite this setting as they're part of the executable
            s.Add(ForMyPlatform, IsWindowsDll, l => l.WithSubSystemType(SubSystemType.Windows));
            // Without the CRT the entry point is wWinMain, and with the CRT it is
            // wWinMainCRTStartup. Both use the Console subsystem.
            s.Add(ForMyPlatform, IsWindowsExecutable, (config, l) => l.WithEntryPoint(config.CompilationSettings.DontLinkCrt ? "wWinMain" : "wWinMainCRTStartup").WithSubSystemType(SubSystemType.Console));

            // Linker debug info is turned off only when all of these hold: the platform matches,
            // no usym file is requested, the config is Release and the SDK major version is 14 or
            // 15. For example, a Release build on SDK 16 keeps its debug mode.
            s.Add(c => ForMyPlatform(c) && !GenerateUSymFile(c) && c.Config == CodeGen.Release, c => c.ToolChain.Sdk.Version.Major is 15 or 14, l => l.WithDebugMode(LinkerDebugMode.Off));
            // Keeps symbols unstripped for the generated program, as the constructor does for the
            // lackey.
            s.Add(ForMyPlatform, l => l.WithStrippedSymbolsFile(false));

            base.ConfigureGeneratedCodeProgram(generatedCodeProgram);
        }

        /// <summary>
        /// Yields no paths, so this platform adds no native BCL dependencies.
        /// </summary>
        public override IEnumerable<NPath> GetNativeBclDependencies()
        {
            yield break;
        }

        public override WarningAndPolicy[] WarningPoliciesFor(CompilationRequestConfiguration config)
        {
            // Builds a new array on each call that silences the same eleven warning codes.
            return new List<string> { "4102", "4800", "4056", "4190", "4723", "4467", "4503", "4996" , "4200", "4834", "4722"}.Select(s => new WarningAndPolicy(s, WarningPolicy.Silent)).ToArray();
        }

        protected override PrecompiledLibrary[] GetBaseLibLibrariesForBaselibDirPath(NPath baseLibDir, NativeProgramConfiguration config)
        {
            // The DLL and its PDB are paired, and the import library is named baselib.dll.lib in
            // the same directory.
            return
            [
                new MsvcDynamicLibrary($"{baseLibDir}/baselib.dll", $"{baseLibDir}/baselib.pdb"),
                new StaticLibrary($"{baseLibDir}/baselib.dll.lib"),
            ];
        }

        protected override NPath SymbolFileForUsymFrom(BuiltNativeProgram builtNativeProgram)
        {
            // The usym file is built from the PDB next to the binary, so game.exe maps to
            // game.pdb.
            return builtNativeProgram.Path.ChangeExtension("pdb");
        }

        protected override string[] GetIntrinsicsCompilerArgs(IntrinsicsFeatureFlags[] flags)
        {
            // Returns an empty array whatever flags are passed, so no extra intrinsics arguments
            // reach the compiler.
            return Array.Empty<string>();
        }
    }
}
