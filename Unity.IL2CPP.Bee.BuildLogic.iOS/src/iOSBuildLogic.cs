/*
 * Sets up IL2CPP builds for iOS on the Bee build system: the native class-library programs,
 * settings for every program and for test packages, and how the Xcode toolchain is found. When the
 * new class library is in use, ConfigureReusableNativePrograms fills in the defines, include
 * directories, sources and frameworks of several native libraries and links them to LibIL2CPP. The
 * globalization library is added only if static ICU is configured. A toolchain comes from explicit
 * paths, from a pinned Xcode under the dependencies directory, or from scanning installed Xcode
 * versions and SDKs against minimum versions. The remaining overrides create dSYM symbol files,
 * choose the baselib platform directory name and list native dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Toolchain.IOS;
using Unity.IL2CPP.Bee.BuildLogic;
using Bee.Toolchain.Xcode;
using Unity.IL2CPP.Api;
using System.IO;
using Bee.Toolchain.GNU;
using Bee.Tools;
using NiceIO;
using Bee.Toolchain.LLVM;
using System.Text;
using System.Security.Cryptography;

namespace Unity.IL2CPP.Bee.BuildLogic.iOS
{
    /// <summary>
    /// Each member overrides or extends a hook of AppleClangBasedPlatformBuildLogic. Several
    /// overrides call the base implementation so that the iOS settings are added to the shared
    /// Apple configuration rather than replacing it.
    /// </summary>
    public class iOSBuildLogic : AppleClangBasedPlatformBuildLogic
    {
        /// <summary>
        /// A new IosPlatform instance is created on every read of this property.
        /// </summary>
        public override Platform Platform => new IosPlatform();

        /// <summary>
        /// The environment data goes to the base class, which exposes it as EnvironmentData;
        /// ConfigureReusableNativePrograms later reads UsingNewBcl from it.
        /// </summary>
        public iOSBuildLogic(EnvironmentData data)
            : base(data)
        {
        }

        /// <summary>
        /// Beyond the base configuration, this only does work when UsingNewBcl is set. It always
        /// registers four native libraries with LibIL2CPP, and a fifth (globalization) only when
        /// ConfigureStaticIcu returns true. Every setting is keyed by ForMyPlatform, and none is
        /// removed here.
        /// </summary>
        public override void ConfigureReusableNativePrograms(ReusableNativePrograms reusableNativePrograms)
        {
            // The base runs first so that the iOS defines, sources and libraries below are added
            // on top of what it sets.
            base.ConfigureReusableNativePrograms(reusableNativePrograms);

            // When this is false the method leaves the base configuration unchanged and no native
            // class-library program gets iOS settings.
            if (EnvironmentData.UsingNewBcl)
            {
                // IL2CPP depends on the system native library.
                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform,
                    new NativeProgramAsLibrary(reusableNativePrograms.SystemNative)
                    {
                        BuildMode =
                            NativeProgramLibraryBuildMode.PackageAlways // The SystemNative library is dynamically linked at runtime and thus needs to always be packaged with the application
                    });
                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform,
                    new NativeProgramAsLibrary(reusableNativePrograms.SystemIOCompressionNative)
                    {
                        BuildMode =
                            NativeProgramLibraryBuildMode.PackageAlways // The SystemIOCompressionNative library is dynamically linked at runtime and thus needs to always be packaged with the application
                    });
                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform,
                    new NativeProgramAsLibrary(reusableNativePrograms.SystemSecurityCryptographyNativeApple)
                    {
                        BuildMode =
                            NativeProgramLibraryBuildMode.PackageAlways // The SystemSecurityCryptographyNativeApple library is dynamically linked at runtime and thus needs to always be packaged with the application
                    });
                reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform,
                    new NativeProgramAsLibrary(reusableNativePrograms.SystemNetSecurityNative)
                    {
                        BuildMode =
                            NativeProgramLibraryBuildMode.PackageAlways // The SystemNetSecurityNative library is dynamically linked at runtime and thus needs to always be packaged with the application
                    });

                // These defines are used by the code imported from dotnet/runtime
                Func<CompilationRequestConfiguration, string[]> definesForSystemNative = c => new[]
                {
                    "COMPILER_SUPPORTS_W_RESERVED_IDENTIFIER",
                    "DISABLE_CONTRACTS",
                    "HOST_APPLE",
                    "HOST_IOS",
                    "HOST_UNIX",
                    "TARGET_APPLE",
                    "TARGET_IOS",
                    "TARGET_UNIX",
                    "_DARWIN_C_SOURCE",
                    "_FILE_OFFSET_BITS=64",
                    "_XOPEN_SOURCE",
                    "__APPLE_USE_RFC_3542",
                    "HOST_64BIT",
                    c.ToolChain.Architecture.IsX64 ? "HOST_AMD64" : "HOST_ARM64",
                    "TARGET_64BIT",
                    c.ToolChain.Architecture.IsX64 ? "TARGET_AMD64" : "TARGET_ARM64",
                };
                // The host and target architecture defines follow the toolchain: AMD64 for the x64
                // simulator, ARM64 otherwise.
                reusableNativePrograms.SystemNative.Defines.Add(ForMyPlatform, definesForSystemNative);

                // This is normally enabled if you specify -d:Release to IL2CPP, but it is easy to forget, so just always enable it for production environments.
                reusableNativePrograms.SystemNative.Defines.Add(ForMyPlatform, "NDEBUG");

                // Headers for SystemNative are looked up under RuntimeNativeDirectory, its
                // libs/Common subfolder and the minipal folder of the platform distribution.
                reusableNativePrograms.SystemNative.IncludeDirectories.Add(ForMyPlatform,
                    RuntimeNativeDirectory,
                    RuntimeNativeDirectory.Combine("libs/Common"),
                    PlatformDistributionDirectory.Combine("external/runtime/src/native/minipal"));

                // A second libs/Common folder, this one under PlatformDistributionDirectory, is
                // added as well. Both stay on the include path.
                reusableNativePrograms.SystemNative.IncludeDirectories.Add(ForMyPlatform,
                    PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/Common"));

                // Compile the native library that contains the os version checks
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
                    SystemNativeDirectory.Combine("pal_datetime.m"),
                    SystemNativeDirectory.Combine("pal_log.m"),
                    SystemNativeDirectory.Combine("pal_iossupportversion.c"),
                    SystemNativeDirectory.Combine("pal_autoreleasepool.m"),
                    SystemNativeDirectory.Combine("pal_environment.m"),
                    SystemNativeDirectory.Combine("pal_searchpath.m")
                    );
                // ARC is turned off for SystemNative's Objective-C (.m) sources, while
                // SystemGlobalizationNative below turns it on. Moving a .m file from one library
                // to the other therefore changes whether its retain/release calls are written by
                // hand or inserted by the compiler.
                reusableNativePrograms.SystemNative.CompilerSettingsForIosOrTvosOrVisionos()
                    .Add(ForMyPlatform, s => s.WithObjcArc(false));

                // SystemIOCompressionNative configuration
                reusableNativePrograms.SystemIOCompressionNative.Defines.Add(ForMyPlatform, definesForSystemNative);
                // The compression library uses the same shared define set plus this single extra
                // define. Its only other setting here is the libs/Common include folder.
                reusableNativePrograms.SystemIOCompressionNative.Defines.Add(ForMyPlatform, "BROTLI_SHARED_COMPILATION");

                // Some files use common macros
                reusableNativePrograms.SystemIOCompressionNative.IncludeDirectories.Add(
                    ForMyPlatform,
                    PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/Common"));

                // SystemSecurityCryptographyNativeApple configuration
                reusableNativePrograms.SystemSecurityCryptographyNativeApple.Defines.Add(ForMyPlatform, definesForSystemNative);
                // The library's own directory is put on the include path next to libs/Common so
                // that its local headers resolve.
                reusableNativePrograms.SystemSecurityCryptographyNativeApple.IncludeDirectories.Add(
                    ForMyPlatform,
                    PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/Common"),
                    SystemSecurityCryptographyNativeAppleDirectory);
                // Only the two iOS-specific sources, keychain and X.509, are added here.
                reusableNativePrograms.SystemSecurityCryptographyNativeApple.Sources.Add(
                    ForMyPlatform,
                    SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_keychain_ios.c"),
                    SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_x509_ios.c"));


                // SystemNetSecurityNative configuration
                reusableNativePrograms.SystemNetSecurityNative.Defines.Add(ForMyPlatform, definesForSystemNative);
                // The network security library gets the shared defines and the libs/Common
                // headers, as the other libraries do.
                reusableNativePrograms.SystemNetSecurityNative.IncludeDirectories.Add(
                    ForMyPlatform,
                    PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/Common"));
                // The GSS and Security system frameworks are linked into this library, not into
                // LibIL2CPP.
                reusableNativePrograms.SystemNetSecurityNative.Libraries.Add(ForMyPlatform,
                    new SystemFramework("GSS"),
                    new SystemFramework("Security")
                );

                // The result of ConfigureStaticIcu decides everything in this block. When it is
                // false, SystemGlobalizationNative is neither linked to LibIL2CPP nor given any of
                // the settings below.
                if(ConfigureStaticIcu(reusableNativePrograms)) // Enable only for App Store, as Runtime relies on ICU dylib
                {
                    // IL2CPP depends on the System.Globalization.Native native library.
                    reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform,
                        new NativeProgramAsLibrary(reusableNativePrograms.SystemGlobalizationNative)
                        {
                            BuildMode =
                                NativeProgramLibraryBuildMode
                                    .PackageAlways // The SystemGlobalizationNative library is dynamically linked at runtime and thus needs to always be packaged with the application
                        });

                    // These defines are used by the code imported from dotnet/runtime
                    var definesForSystemGlobalizationNative = new[]
                    {
                        "OSX_ICU_LIBRARY_PATH=\\\"\\\"", // Avoid loading OS ICU at runtime
                        "U_ENABLE_DYLOAD=0", // Avoid manual dynamic loading of libraries (not supported in static builds)
                        "U_HAVE_STRTOD_L=1",
                        "U_HAVE_XLOCALE_H=1",
                        "U_HAVE_STRING_VIEW=1",
                        "U_DISABLE_RENAMING=1"
                    };

                    // The shared define set is added first, then the ICU-specific array. The C#
                    // literal of the first ICU define keeps its backslashes, so the text passed on
                    // is OSX_ICU_LIBRARY_PATH=\"\".
                    reusableNativePrograms.SystemGlobalizationNative.Defines.Add(ForMyPlatform, definesForSystemNative);
                    // Both define sets apply to the same program. A define added to either array
                    // reaches all of its sources.
                    reusableNativePrograms.SystemGlobalizationNative.Defines.Add(ForMyPlatform, definesForSystemGlobalizationNative);

                    // This include folder is the library's directory inside the platform
                    // distribution, which is separate from the directory its sources are read from
                    // below.
                    reusableNativePrograms.SystemGlobalizationNative.IncludeDirectories.Add(ForMyPlatform,
                        PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/System.Globalization.Native"));

                    // Four of the five sources are Objective-C (.m) files. That is why the ARC
                    // setting that follows matters for this library.
                    reusableNativePrograms.SystemGlobalizationNative.Sources.Add(ForMyPlatform,
                        SystemGlobalizationNativeDirectory.Combine("pal_timeZoneInfo.c"),
                        SystemGlobalizationNativeDirectory.Combine("pal_locale.m"),
                        SystemGlobalizationNativeDirectory.Combine("pal_collation.m"),
                        SystemGlobalizationNativeDirectory.Combine("pal_casing.m"),
                        SystemGlobalizationNativeDirectory.Combine("pal_calendarData.m"));

                    // ARC is enabled here, the opposite of SystemNative. Code compiled under ARC
                    // must not call retain or release itself.
                    reusableNativePrograms.SystemGlobalizationNative.CompilerSettingsForIosOrTvosOrVisionos()
                        .Add(ForMyPlatform, s => s.WithObjcArc(true));
                }
            }
        }

        /// <summary>
        /// Runs for every native program after the base settings are applied, so the clang override
        /// below wins over any link-time optimization set by the base.
        /// </summary>
        public override void ApplySettingsValidForAllPrograms(NativeProgram program)
        {
            base.ApplySettingsValidForAllPrograms(program);

            // Link-time optimization is switched off for every clang-compiled program on this
            // platform.
            program.CompilerSettingsForClang().Add(ForMyPlatform, c =>  c.WithLinkTimeOptimization(false)); // Issue Xcode-9076
        }

        /// <summary>
        /// Everything added here is keyed by ForTestPackageOnMyPlatform. It links UIKit and
        /// Foundation, compiles the MainStub.mm entry point and defines
        /// IL2CPP_CUSTOM_NATIVE_ENTRYPOINT so the custom native entry point is used. The base
        /// configuration runs afterwards.
        /// </summary>
        public override void ConfigureGeneratedCodeProgram(NativeProgram generatedCodeProgram)
        {
            generatedCodeProgram.Libraries.Add(ForTestPackageOnMyPlatform, new SystemFramework("UIKit"), new SystemFramework("Foundation"));
            generatedCodeProgram.Sources.Add(ForTestPackageOnMyPlatform, Il2CppDistributionDirectory.Combine("Platforms/IOS/TestEntryPoint/MainStub.mm"));
            generatedCodeProgram.Defines.Add(ForTestPackageOnMyPlatform, "IL2CPP_CUSTOM_NATIVE_ENTRYPOINT");

            base.ConfigureGeneratedCodeProgram(generatedCodeProgram);
        }

        protected override AppPackage ConfigureAppPackage(AppPackage appPackage, BuildLogic.ConversionResultNativeProgram conv)
        {
            // GetEnvironmentVariable returns null when the variable is unset.
            var testBundleId = Environment.GetEnvironmentVariable("UNITY_IL2CPP_INTEGRATION_TESTS_BUNDLE_ID");
            // ??= replaces only null, so a variable that is set but empty leaves an empty bundle
            // identifier.
            testBundleId ??= "com.unity.IL2CPPTest";
            // The lambda casts the settings to AppleDeviceAppPListManifestSettings and uses a with
            // expression, so it returns a copy in which only BundleIdentifier differs. A settings
            // object of any other type makes the cast throw InvalidCastException.
            appPackage.ManifestSettings.Add(ForTestPackageOnMyPlatform, s => ((AppleDeviceAppPListManifestSettings)s) with
            {
                BundleIdentifier = testBundleId
            });

            // The same package object is returned. The manifest change is stored as a lambda and
            // applied when the settings are evaluated, not here.
            return appPackage;
        }

        /// <summary>
        /// Builds the fixed header of the toolchain error message. For Arm64 the architecture is
        /// shown as "Apple Silicon", otherwise as its DisplayName. With Version(9, 4) and
        /// Version(11, 0) the second line reads "requires Xcode 9.4 and Mac 11.0 SDK."
        /// </summary>
        protected static string SystemRequirementsFor(Version xcodeMinVersion, Version platformSdkMinVersion,
            Architecture architecture)
        {
            var message =
                "IL2CPP C++ code builder is unable to build C++ code. In order to build C++ code for Mac, you must have Xcode installed.\n";

            message +=
                $"Building for {(architecture.IsArm64 ? "Apple Silicon" : architecture.DisplayName)} requires Xcode {xcodeMinVersion} and Mac {platformSdkMinVersion} SDK.\n";

            message += "\n";
            message += "Xcode needs to be installed in the /Applications directory and have a name matching Xcode*.app. Or be selected using xcode-select.\n";
            message += "It's also possible to use /Library/Developer/CommandLineTools if those match the listed requirements.\n";
            message += "\n";
            message += "More information and installation instructions can be found here:\n";
            message += "https://developer.apple.com/support/xcode/\n";
            message += "\n";
            message += "Specific Xcode versions can be downloaded here:\n";
            message += "https://developer.apple.com/download/more/\n";
            message += "\n";

            return message;
        }

        /// <summary>
        /// Picks a toolchain in three ways. If both paths are given, it wraps them with no version
        /// checks. If the host cannot build iOS, it throws. Otherwise it scans installed Xcode
        /// versions for one that meets the minimums. The simulator flag only switches which SDK
        /// identifier is used.
        /// </summary>
        public override ToolChain UserAvailableToolchainFor(Architecture architecture, NPath toolChainPath, NPath sysRootPath, bool targetIsSimulator = false)
        {
            // These minimums feed both the search and the error text. ToString(2) turns the SDK
            // minimum into "11.0" for the toolchain.
            var xcodeMinVersion = new Version(9, 4);
            var platformSdkMinVersion = new Version(11, 0);

            var platformSdkIdentifier = targetIsSimulator ? XcodePlatformSdk.Identifier.IPhoneSimulator : XcodePlatformSdk.Identifier.IPhoneOS;
            // Both paths must be non-null. If only one is given, the call falls through to the
            // host check and the scan.
            if (toolChainPath != null && sysRootPath != null)
            {
                return new IOSToolchain(new iOSSdkWithCustomToolchainPath(architecture, toolChainPath, sysRootPath, platformSdkIdentifier), platformSdkMinVersion.ToString(2));
            }

            // The Dummy locator is used only to ask whether the host platform supports iOS builds
            // at all.
            if (!IOSSdk.LocatorArm64.Dummy.SupportedOnHostPlatform)
                throw new ToolchainNotFoundException("C++ code builder is unable to build C++ code. iOS builds are not supported on this platform.");

            // On failure this throws ToolchainNotFoundException, so past this line both out values
            // are non-null.
            GetCompatibleXcodeInstallation(architecture, xcodeMinVersion, platformSdkMinVersion, platformSdkIdentifier, out var compatibleSdk, out var compatibleInstallation);

            return new IOSToolchain(new IOSSdk(compatibleInstallation, compatibleSdk, architecture), platformSdkMinVersion.ToString(2));
        }

        /// <summary>
        /// A two-stage search. It first finds an Xcode of at least xcodeMinVersion, then a platform
        /// SDK of at least platformSdkMinVersion inside that Xcode. If that Xcode has none, it
        /// looks at all SDKs on the system. The Xcode out value stays the one found first even when
        /// the SDK comes from elsewhere.
        /// </summary>
        protected static void GetCompatibleXcodeInstallation(Architecture architecture, Version xcodeMinVersion,
            Version platformSdkMinVersion, XcodePlatformSdk.Identifier platformSdkIdentifier,
            out XcodePlatformSdk compatiblePlatformSdk, out XcodeInstallation compatibleXcodeInstallation)
        {
            // The header is built up front so that either failure branch appends its details to
            // the same text.
            var errorMessage = new StringBuilder(SystemRequirementsFor(xcodeMinVersion, platformSdkMinVersion, architecture));

            // UserDefault is put first, nulls are dropped and duplicates removed. Because
            // FirstOrDefault takes the first match, the user's default Xcode wins whenever it
            // meets the minimum.
            var potentialXcodeInstallations = XcodeInstallation.Locator.SystemInstalledSdks
                .Prepend(XcodeInstallation.Locator.UserDefault)
                .Where(s => s != null)
                .Distinct()
                .ToArray(); // need to call ToArray here, because otherwise this enumerable might get enumerated twice

            compatibleXcodeInstallation =
                potentialXcodeInstallations
                .FirstOrDefault(s => s.Version >= xcodeMinVersion);

            // The error then lists every rejected Xcode with its version, followed by a blank
            // line.
            if (compatibleXcodeInstallation == null)
            {
                errorMessage.AppendLine("Unable to detect any compatible Xcode installation!");
                foreach (var invalidSdk in potentialXcodeInstallations)
                {
                    errorMessage.AppendLine(
                        $" * Found Xcode {invalidSdk.Version} installation which doesn't match the minimum requirement of {xcodeMinVersion}");
                }

                errorMessage.AppendLine();
                throw new ToolchainNotFoundException(errorMessage.ToString());
            }

            var platformSdkLocator = XcodePlatformSdk.LocatorFor(platformSdkIdentifier);
            // Only SDKs inside the chosen Xcode are scanned at this step. The first with a high
            // enough version is taken.
            compatiblePlatformSdk =
                platformSdkLocator.ScanForSystemInstalledSdks(compatibleXcodeInstallation)
                .FirstOrDefault(s => s.Version >= platformSdkMinVersion);

            // Fallback: SDKs from any installation are tried, again with UserDefault first.
            if (compatiblePlatformSdk == null)
            {
                // checking whether device SDKs from some other Xcode installation are on the system
                var potentialPlatformSdks = platformSdkLocator
                    .SystemInstalledSdks
                    .Prepend(platformSdkLocator.UserDefault)
                    .Where(s => s != null)
                    .Distinct()
                    .ToArray(); // need to call ToArray here, because otherwise this enumerable might get enumerated twice

                compatiblePlatformSdk =
                    potentialPlatformSdks
                    .FirstOrDefault(s => s.Version >= platformSdkMinVersion);

                // Reaching this point means no SDK anywhere met the minimum. Every candidate found
                // is listed before throwing.
                if (compatiblePlatformSdk == null)
                {
                    errorMessage.AppendLine(
                        $"Unable to detect any compatible {platformSdkIdentifier} SDK!");

                    foreach (var invalidSdk in potentialPlatformSdks)
                    {
                        errorMessage.AppendLine(
                            $" * Found {platformSdkIdentifier} {invalidSdk.Version} SDK which doesn't match the minimum requirement of {platformSdkMinVersion}");
                    }

                    errorMessage.AppendLine();
                    throw new ToolchainNotFoundException(errorMessage.ToString());
                }
            }
        }

        /// <summary>
        /// Uses a fixed Xcode and iPhoneOS SDK under the il2cpp_deps directory with no version
        /// checks. The minimum SDK is passed as "11", not the "11.0" used by
        /// UserAvailableToolchainFor.
        /// </summary>
        public override ToolChain PinnedToolchainFor(Architecture architecture, NPath il2cpp_deps)
        {
            return new IOSToolchain(
                new IOSSdk(
                    XcodeInstallationLocator.SystemInstallationFromPath($"{il2cpp_deps}/ios-tvos-toolchain/Xcode.app"),
                    XcodePlatformSdk.LocatorFor(XcodePlatformSdk.Identifier.IPhoneOS).SystemInstallationFromPath(
                        $"{il2cpp_deps}/ios-tvos-toolchain/Xcode.app/Contents/Developer/Platforms/iPhoneOS.platform/Developer/SDKs/iPhoneOS17.5.sdk"),
                    architecture), platformSdkMinVersion: "11");
        }

        /// <summary>
        /// Registers a dsymutil step and returns the DWARF file path inside the dSYM bundle. For an
        /// executable out/Player the bundle is out/Player.dSYM and the result is
        /// out/Player.dSYM/Contents/Resources/DWARF/Player.
        /// </summary>
        protected override NPath SymbolFileForUsymFrom(BuiltNativeProgram builtNativeProgram)
        {
            var executablePath = builtNativeProgram.Path;
            var executableDsymPath = executablePath.ChangeExtension(".dSYM");
            var executableDsymSymbolPath = executableDsymPath.Combine($"Contents/Resources/DWARF/{executablePath.FileName}");

            var backend = Backend.Current;
            // The command is only added to the build graph here. Its declared input and output let
            // the backend run it after the executable is built and again when the executable
            // changes.
            backend.AddShellCommandAction(new ShellCommandArgs
            {
                Name = "DsymUtil",
                DisplayName = $"Extracting Symbols {executableDsymPath}",
                Outputs = {executableDsymSymbolPath},
                Inputs = {executablePath},
                Command = "dsymutil",
                Arguments =
                    {
                        executablePath.InQuotes(SlashMode.Forward),
                        "-o",
                        executableDsymPath.InQuotes(SlashMode.Forward)
                    },
            });
            // The returned file exists only after the registered action has run.
            return executableDsymSymbolPath;
        }

        /// <summary>
        /// The name is "ios", then "_sim" for simulator SDKs, then an architecture suffix. A
        /// simulator Arm64 SDK gives "ios_sim_arm64", a device x64 SDK gives "ios_x64", and any
        /// other architecture gets no suffix.
        /// </summary>
        protected override string Il2CppBaselibPlatformNameFor(ToolChain toolChain)
        {
            string platformDirectoryName = "ios";

            if (toolChain.Sdk.TargetsSimulator)
                platformDirectoryName += "_sim";

            if (toolChain.Sdk.Architecture == Architecture.Arm64)
                platformDirectoryName += "_arm64";
            else if (toolChain.Sdk.Architecture == Architecture.x64)
                platformDirectoryName += "_x64";
            return platformDirectoryName;
        }

        /// <summary>
        /// A lazy iterator: it yields the base dependencies first, then the ICU database file only
        /// when GetIcuDatabaseFile returns a non-null path.
        /// </summary>
        public override IEnumerable<NPath> GetNativeBclDependencies()
        {
            foreach (var dep in base.GetNativeBclDependencies())
                yield return dep;

            var nativeIcuFile = GetIcuDatabaseFile();
            if (nativeIcuFile != null)
            {
                yield return nativeIcuFile;
            }
        }
    }
}
