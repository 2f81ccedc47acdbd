using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Bee.NativeProgramSupport;
using Bee.Toolchain.Android;
using Bee.Toolchain.GNU;
using NiceIO;
using Unity.Api.Attributes;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic.Android
{
    public class AndroidBuildLogic : ClangBasedPlatformBuildLogic
    {
        public override global::Bee.Core.Platform Platform => new global::Bee.Core.AndroidPlatform();

        static readonly Version NdkSupportedVersion = new Version(23, 1);

        public AndroidBuildLogic(EnvironmentData data) : base(data)
        {
        }

        const string SystemRequirements = $"IL2CPP C++ code builder is unable to build C++ code. In order to build C++ code for Android, you must have the " +
                                          $"following NDK version installed:\n" +
                                          $" * Android NDK r23b\n\n";

        public override void ConfigureReusableNativePrograms(ReusableNativePrograms reusableNativePrograms)
        {
            if (EnvironmentData.UsingNewBcl)
            {
                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform,
                    new NativeProgramAsLibrary(reusableNativePrograms.SystemNative)
                    {
                        BuildMode = NativeProgramLibraryBuildMode.Object
                    }
                );

                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform,
                    new NativeProgramAsLibrary(reusableNativePrograms.SystemIOCompressionNative)
                    {
                        BuildMode = NativeProgramLibraryBuildMode.Object
                    }
                );

                reusableNativePrograms.LibIL2CPP.Libraries.Add(c =>
                    ForMyPlatform(c) &&
                    !EnvironmentData.DotnetRuntimeFeatures.HasFlag(DotnetRuntimeFeatures.Invariant),
                    new NativeProgramAsLibrary(reusableNativePrograms.SystemGlobalizationNative)
                    {
                        BuildMode = NativeProgramLibraryBuildMode.Object
                    }
                );

                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform,
                    new NativeProgramAsLibrary(reusableNativePrograms.SystemSecurityCryptographyNativeAndroid)
                    {
                        BuildMode = NativeProgramLibraryBuildMode.Object
                    }
                );

                reusableNativePrograms.SystemNative.IncludeDirectories.Add(
                    ForMyPlatform,
                    RuntimeNativeDirectory,
                    RuntimeNativeDirectory.Combine("libs/Common"),
                    Il2CppDistributionDirectory.Combine("Platforms/Android/il2cpp/external/runtime/src/native/minipal")
                );

                reusableNativePrograms.SystemNative.IncludeDirectories.Add(
                    ForMyPlatform,
                    Il2CppDistributionDirectory.Combine("Platforms/Android/il2cpp/external/runtime/src/native/libs/Common")
                );

                ApplyCommonDefines(reusableNativePrograms.SystemNative);

                reusableNativePrograms.SystemNative.Defines.Add(
                    ForMyPlatform,
                    "ANDROID_GETIFADDRS_WORKAROUND",
                    "HAS_CONSOLE_SIGNALS"
                );

                reusableNativePrograms.SystemNative.Sources.Add(ForMyPlatform,
                    MiniPALDirectory.Combine("random.c"),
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
                    SystemNativeDirectory.Combine("pal_uid.c"),
                    SystemNativeDirectory.Combine("pal_dynamicload.c"),
                    SystemNativeDirectory.Combine("pal_mount.c"),
                    SystemNativeDirectory.Combine("pal_process.c"),
                    SystemNativeDirectory.Combine("pal_autoreleasepool.c"),
                    SystemNativeDirectory.Combine("pal_environment.c"),
                    SystemNativeDirectory.Combine("pal_searchpath.c"),
                    SystemNativeDirectory.Combine("pal_log.c"),
                    SystemNativeDirectory.Combine("pal_iossupportversion.c"),
                    SystemNativeDirectory.Combine("pal_console.c"),
                    SystemNativeDirectory.Combine("pal_ifaddrs.c")
                    );

                ApplyCommonDefines(reusableNativePrograms.SystemGlobalizationNative);

                reusableNativePrograms.SystemGlobalizationNative.IncludeDirectories.Add(
                    ForMyPlatform,
                    Il2CppDistributionDirectory.Combine("Platforms/Android/il2cpp/external/runtime/src/native/libs/System.Globalization.Native")
                );

                reusableNativePrograms.SystemGlobalizationNative.Sources.Add(
                    ForMyPlatform,
                    SystemGlobalizationNativeDirectory.Combine("pal_timeZoneInfo.c"),
                    SystemGlobalizationNativeDirectory.Combine("pal_icushim.c")
                );

                ApplyCommonDefines(reusableNativePrograms.SystemIOCompressionNative);
                reusableNativePrograms.SystemIOCompressionNative.IncludeDirectories.Add(
                    ForMyPlatform,
                    Il2CppDistributionDirectory.Combine("Platforms/Android/il2cpp/external/runtime/src/native/libs/Common")
                );

                ApplyCommonDefines(reusableNativePrograms.SystemSecurityCryptographyNativeAndroid);
                reusableNativePrograms.SystemSecurityCryptographyNativeAndroid.Defines.Add(
                    ForMyPlatform,
                    "PAL_JNI_EXPLICIT_ONLOAD"
                );
                reusableNativePrograms.SystemSecurityCryptographyNativeAndroid.IncludeDirectories.Add(
                    ForMyPlatform,
                    Il2CppDistributionDirectory.Combine("Platforms/Android/il2cpp/external/runtime/src/native/libs/Common")
                );
            }

            reusableNativePrograms.MonoRuntimeDebugger.Sources.Add(ForMyPlatform,
                $"{MonoSourcesDirectory}/utils/mono-log-android.c"
            );


            // Xamarin extensions for the IL2CPP C++ code to use Android specific functionality.
            reusableNativePrograms.LibIL2CPP.Sources.Add(Il2CppDistributionDirectory.Combine("external/xamarin-android").Files("c", "cpp"));
        }

        void ApplyCommonDefines(global::Bee.NativeProgramSupport.NativeProgram nativeProgram)
        {
            nativeProgram.Defines.Add(ForMyPlatform,
                "DISABLE_CONTRACTS",
                "HOST_UNIX",
                "TARGET_ANDROID",
                "TARGET_UNIX",
                "_FILE_OFFSET_BITS=64",
                "ANDROID",
                "_GNU_SOURCE"
            );

            nativeProgram.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsArmv7, "HOST_32BIT", "HOST_ARM", "TARGET_32BIT", "TARGET_ARM");
            nativeProgram.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsArm64, "HOST_64BIT", "HOST_ARM64", "TARGET_64BIT", "TARGET_ARM64");
            nativeProgram.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsX64, "HOST_64BIT", "HOST_AMD64", "TARGET_64BIT", "TARGET_AMD64");
        }

        public override void ApplySettingsValidForAllPrograms(global::Bee.NativeProgramSupport.NativeProgram program)
        {
            base.ApplySettingsValidForAllPrograms(program);

            // Even for the Debug Configuration we want to enable optimizations, because
            // FullGenericSharing cannot be supported without it. This is because the linker
            // finally removes some function calls which allow the Resolve*ForGenericMethod
            // functions assume that shared generic methods always have a non-null instParam
            // which means we would always crash.
            program.CompilerSettingsForAndroid()
                .Add(ForMyPlatform, c => c.CodeGen == global::Bee.NativeProgramSupport.CodeGen.Debug, (configuration, compiler) => compiler.WithOptimizationLevel(global::Bee.NativeProgramSupport.OptimizationLevel.O3));

            program.CompilerSettingsForAndroid()
                .Add(ForMyPlatform, c => c.CodeGen == global::Bee.NativeProgramSupport.CodeGen.Master, (configuration, compiler) => compiler.WithAndroidLinkTimeOptimization(global::Bee.Toolchain.Android.AndroidLinkTimeOptimization.Thin).WithOptimizationLevel(global::Bee.NativeProgramSupport.OptimizationLevel.O1));

            program.CompilerSettingsForAndroid()
                .Add(ForMyPlatform, compiler => compiler.WithThumb(false));

            // Krait CPUs have broken instruction support so we need to turn off instructions like VFPMLAS for those files
            if (EnvironmentData.BdwgcDirectory != null)
                program.CompilerSettingsForAndroid()
                    .Add(ForMyPlatform, compiler => compiler.WithThumb(true), $"{BdwgcDirectory}/extra/krait_signal_handler.c");

            // LLVM can inject some data into the artifacts that will make the final file bigger, this can be turned off by the following.
            program.CompilerSettingsForClang()
                .Add(ForMyPlatform, (config, settings) => settings.WithEmbedBitcode(config.CompilationSettings.TargetBitcode));

            // By default, ld will want to link with "exec-stack", which then confuses the Android SDK when packaging the
            // .so file into a Android package.
            program.DynamicLinkerSettingsForLd()
                .Add(ForMyPlatform, (config, settings) => settings.WithDisableExecStack(!config.CompilationSettings.TargetBitcode));

            // For older API versions and 32bit ARM platforms it's possible that the size of the .so generated is too large.
            // Adding the additional flags will help make a smaller file.
            program.DynamicLinkerSettings()
                .Add(c => c.CompilationSettings.TargetBitcode && c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsArmv7,
                    settings => settings.WithCustomFlags("-Wl,--long-plt"));

            // 64bit ARM Devices support PAC and BTI through feature code flags which ensure the integrity of pointer and branch addresses.
            program.CompilerSettingsForAndroid()
                .Add(c => c.CompilationSettings.EnableArmPacBti && c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsArm64,
                    compiler => compiler.WithPacBti(true));

            // Format is needed for the ar tool in order to read the bitcode the IL2CPP CodeGen program generates.
            program.StaticLinkerSettings().Add(ForMyPlatform, settings => settings.WithCustomFlags("--format=gnu"));
        }

        public override void ConfigureGeneratedCodeProgram(global::Bee.NativeProgramSupport.NativeProgram generatedCodeProgram)
        {
           generatedCodeProgram.PerLanguagePchs.Add(ForMyPlatform, PlatformBuildLogic.IfLibIL2CPP, $"{LibIL2CPPDirectory}/pch/pch-c.h", Language.C);
           generatedCodeProgram.PerLanguagePchs.Add(ForMyPlatform, PlatformBuildLogic.IfLibIL2CPP, $"{LibIL2CPPDirectory}/pch/pch-cpp.hpp", Language.Cpp);

            // Android works a bit differently and does not include the symbols in its default exports so we should tell the linker 
            // to make them all visible.
            generatedCodeProgram.DynamicLinkerSettingsForAndroid()
                .Add(ForMyPlatform, linker => linker.WithExportAllDynamicSymbols(true));

            // The libsigchain.a library requires symbol wrapping to segregate the signal handling from the Mono Runtime 
            generatedCodeProgram.DynamicLinkerSettingsForAndroid()
                .Add(ForMyPlatform, linker => linker.WithWrappedSymbol("sigaction"));

            // Several library dependencies on the Android platform are provided by the OS as part of the a log and atomic binaries
            generatedCodeProgram.Libraries.Add(ForMyPlatform, new global::Bee.NativeProgramSupport.SystemLibrary("log"));
            generatedCodeProgram.Libraries.Add(ForMyPlatform, c => c.ToolChain.Architecture.IsX86, new global::Bee.NativeProgramSupport.SystemLibrary("atomic"));

            // Generated code is loaded as a external shared object when tests are built, so we need to update the load path.
            generatedCodeProgram.DynamicLinkerSettingsForLd().Add(ForMyPlatform, c => c.CompilationSettings.BuildPackageForTesting, linker =>
                linker.WithDynamicLibraryLoadPath("."));

             generatedCodeProgram.Defines.Add(ForMyPlatform, "FORCE_PINVOKE_libSystem_Security_Cryptography_Native_Android_INTERNAL");

             base.ConfigureGeneratedCodeProgram(generatedCodeProgram);
        }

        public override global::Bee.NativeProgramSupport.BuiltNativeProgram PostProcessBuiltNativeProgram(
            global::Bee.NativeProgramSupport.BuiltNativeProgram builtNativeProgram,
            ConversionRequest conv,
            CompilationRequestConfiguration config)
        {
            // The Mono .so files are packaged by android via AAR
            var packagedByAar = builtNativeProgram is global::Bee.NativeProgramSupport.DynamicLibrary;

            if (config.SettingsForConversionAndCompilation.AndroidKeepDebugSymbols)
                return base.PostProcessBuiltNativeProgram(builtNativeProgram, conv, config);

            var hash = global::Bee.Tools.KnuthHash.Create();
            hash.Add(builtNativeProgram.Paths);
            hash.Add(config.Identifier);

            var path = $"{(global::Bee.Core.Backend.Current.ArtifactsPath)}/objcopy_{hash.GetStringValue(4)}";

            var debugFilePath = global::Bee.Core.CopyTool.Instance().Setup($"{path}/{builtNativeProgram.Path.FileNameWithoutExtension}{(packagedByAar ? ".dbg.so" : ".dbg")}", builtNativeProgram.Path);
            var debugStrippedPath = global::Bee.Toolchain.Android.ObjCopy.Setup(config.ToolChain, debugFilePath, $"{path}/stripped/{builtNativeProgram.Path.FileName}",
                config.CodeGen is global::Bee.NativeProgramSupport.CodeGen.Release or global::Bee.NativeProgramSupport.CodeGen.Master ? global::Bee.Toolchain.Android.StripOptions.StripDebugSymbols : global::Bee.Toolchain.Android.StripOptions.KeepAll);

            var destinationNativeDebugSymFile = ObjCopySetupWithRemoveSection(config.ToolChain, debugFilePath, $"{path}/{builtNativeProgram.Path.FileNameWithoutExtension}{(packagedByAar ? ".sym.so" : ".sym")}",
                global::Bee.Toolchain.Android.StripOptions.Sections, ".debug_*");

            builtNativeProgram = builtNativeProgram with
            {
                MainBinary = ObjCopySetupWithAddDebugLink(config.ToolChain, debugStrippedPath, $"{path}/{builtNativeProgram.Path.FileName}", destinationNativeDebugSymFile)
            };

            builtNativeProgram.Symbols = new global::Bee.Core.DeployablesCollection<global::Bee.Core.IDeployable>
            {
                builtNativeProgram.Symbols,
                new global::Bee.Core.DeployableFile(debugFilePath),
                new global::Bee.Core.DeployableFile(destinationNativeDebugSymFile)
            };

            return base.PostProcessBuiltNativeProgram(builtNativeProgram, conv, config);
        }

        public override global::Bee.NativeProgramSupport.ToolChain UserAvailableToolchainFor(global::Bee.Core.Architecture architecture, global::NiceIO.NPath toolChainPath, global::NiceIO.NPath sysRootPath, bool targetIsSimulator = false)
        {
            var locator = global::Bee.Toolchain.Android.AndroidNdk.Locator(architecture);
            global::Bee.Toolchain.Android.AndroidNdk userDefinedNdk = null;
            if (toolChainPath is not null)
            {
                userDefinedNdk = locator.UseSpecific(toolChainPath);
            }

            var ndks = locator.SystemInstalledSdks.OrderByDescending(s => s)
                .Prepend(locator.UserDefault)
                .Where(s => s != null)
                .Prepend(userDefinedNdk)
                .Where(s => s != null)
                .Distinct()
                .ToArray();

            var selectedNdk = ndks.FirstOrDefault(s => s.CanBuild);

            if (selectedNdk == null)
            {
                var sb = new StringBuilder(SystemRequirements);
                sb.AppendLine($"Unable to detect any compatible Android NDK installation!");
                foreach (var ndk in ndks)
                {
                    if (!ndk.CanBuild)
                        sb.AppendLine($" * Found Android NDK installation at \"{ndk.Path}\" but building is not supported on this host");
                }

                sb.AppendLine();
                sb.AppendLine("The correct Android NDK can be installed through Unity Hub.");
                sb.AppendLine();
                throw new ToolchainNotFoundException(sb.ToString());
            }

            Console.WriteLine($"Using Android NDK version {selectedNdk.Version} " +
                $"(Recommended version: {NdkSupportedVersion})");
            Console.WriteLine($" found at path \"{selectedNdk.Path}\"");

            return new global::Bee.Toolchain.Android.AndroidNdkToolchain(selectedNdk);
        }

        public override global::Bee.NativeProgramSupport.ToolChain PinnedToolchainFor(global::Bee.Core.Architecture architecture, global::NiceIO.NPath il2cpp_deps)
        {
            return new global::Bee.Toolchain.Android.AndroidNdkToolchain(
                new global::Bee.Toolchain.Android.AndroidNdkR23B(architecture,
                    $"{il2cpp_deps}/{(global::Bee.Tools.HostPlatform.Pick("android-ndk-linux", "android-ndk-mac", "android-ndk-win"))}",
                    global::Bee.Toolchain.Android.AndroidNdkR23B.k_Version, false));
        }

        protected override NPath SymbolFileForUsymFrom(global::Bee.NativeProgramSupport.BuiltNativeProgram builtNativeProgram)
        {
            if (builtNativeProgram.Symbols.Deployables.Count == 0)
                return builtNativeProgram.Path;

            var extension = ".dbg";
            if (builtNativeProgram is global::Bee.NativeProgramSupport.DynamicLibrary)
            {
                extension = ".dbg.so";
            }

            return builtNativeProgram.Path.ChangeExtension(extension);
        }

        protected override NPath OutputDirectoryForUsym(global::Bee.NativeProgramSupport.BuiltNativeProgram builtNativeProgram, ConversionRequest conv, CompilationRequestConfiguration config)
        {
            var path = base.OutputDirectoryForUsym(builtNativeProgram, conv, config);
            if (builtNativeProgram is global::Bee.NativeProgramSupport.DynamicLibrary)
            {
                return path.Combine(config.PlatformName);
            }

            return path;
        }

        static NPath ObjCopySetupWithRemoveSection(global::Bee.NativeProgramSupport.ToolChain toolchain, NPath inputFile, NPath targetFile, global::Bee.Toolchain.Android.StripOptions options, string sectionName)
        {
            var ndk = (global::Bee.Toolchain.Android.AndroidNdk)toolchain.Sdk;
            var toolChain = ndk.Version.Major >= 23 ? new NPath($"{ndk.LlvmTools}/llvm-objcopy") : new NPath($"{ndk.GNUTools}/objcopy");

            var nativeInput = new List<NPath> { inputFile };
            var arguments = new List<string>
            {
                global::Bee.Toolchain.Android.ObjCopy.FlagForOptions(options),
                inputFile.InQuotes(SlashMode.Native),
                targetFile.InQuotes(SlashMode.Native)
            };

            if (sectionName != null)
            {
                arguments.Add("--remove-section=" + sectionName);
            }

            global::Bee.Core.Backend.Current.AddShellCommandAction(new global::Bee.Core.ShellCommandArgs()
            {
                Name = "NdkObjCopy",
                Outputs = { targetFile },
                Inputs = { nativeInput },
                Command = toolChain.InQuotes(SlashMode.Native),
                Arguments = { arguments },
            });

            return targetFile;
        }

        static NPath ObjCopySetupWithAddDebugLink(global::Bee.NativeProgramSupport.ToolChain toolchain, NPath inputFile, NPath targetFile, NPath debugFile)
        {
            var ndk = (global::Bee.Toolchain.Android.AndroidNdk)toolchain.Sdk;
            var toolChain = ndk.Version.Major >= 23 ? new NPath($"{ndk.LlvmTools}/llvm-objcopy") : new NPath($"{ndk.GNUTools}/objcopy");
            var nativeInput = new List<NPath> {inputFile, debugFile};

            var arguments = new List<string>
            {
                inputFile.InQuotes(SlashMode.Native),
                targetFile.InQuotes(SlashMode.Native),
                "--add-gnu-debuglink=" + debugFile.InQuotes(SlashMode.Native)
            };

            global::Bee.Core.Backend.Current.AddShellCommandAction(new global::Bee.Core.ShellCommandArgs
            {
                Name = "NdkObjCopy",
                Outputs = {targetFile},
                Inputs = {nativeInput},
                Command = toolChain.InQuotes(SlashMode.Native),
                Arguments = {arguments},
            });

            return targetFile;
        }
    }
}
