/*
 * Sets up IL2CPP native builds for macOS. It registers the frameworks and static libraries that
 * libil2cpp links, and, when the new BCL is used, the defines, include paths and sources of the
 * runtime's native shim libraries. It also adds precompiled headers for generated code, schedules
 * dsymutil to extract debug symbols, and picks a Clang toolchain. That toolchain comes either from
 * a local Xcode and macOS SDK that meet minimum versions or from a pinned copy under the
 * dependencies directory. Most registrations are filtered by ForMyPlatform or by a lambda that
 * compares the toolchain platform with Mac. The base class is called first in two overrides but
 * last in ConfigureGeneratedCodeProgram.
 */
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.NativeProgramSupport.Building;
using Bee.Toolchain.GNU;
using Bee.Toolchain.MacOS;
using Bee.Toolchain.Xcode;
using NiceIO;
using System;
using System.Linq;
using System.Text;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic.MacOSX
{
  /// <summary>
  /// Mac build logic layered on the Apple Clang base: everything it adds is keyed to Platform.Mac,
  /// which the lambdas below compare against the toolchain's platform.
  /// </summary>
  public class MacOSXBuildLogic : AppleClangBasedPlatformBuildLogic
  {
    public override Platform Platform => Platform.Mac;

    public override void ConfigureReusableNativePrograms(ReusableNativePrograms reusableNativePrograms)
    {
      // The base configuration runs first, so everything below adds to what it has already
      // registered rather than being replaced by it.
      base.ConfigureReusableNativePrograms(reusableNativePrograms);

      // The shim libraries below are only linked and configured for the new BCL; with the old one,
      // only the framework loop further down applies.
      if (EnvironmentData.UsingNewBcl)
      {
        // Each shim is wrapped as a static library of libil2cpp, so its objects end up inside the
        // libil2cpp link rather than in a separate dynamic library.
        reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.SystemNative) { BuildMode = NativeProgramLibraryBuildMode.Static });
        reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.SystemIOCompressionNative) { BuildMode = NativeProgramLibraryBuildMode.Static });
        // Globalization is linked only when the runtime feature flags lack ReflectionEmit; a
        // configuration whose flags include ReflectionEmit still compiles the rest but skips this
        // library.
        reusableNativePrograms.LibIL2CPP.Libraries.Add(
          x => ForMyPlatform(x) && !EnvironmentData.DotnetRuntimeFeatures.HasFlag(Unity.Api.Attributes.DotnetRuntimeFeatures.ReflectionEmit),
          new NativeProgramAsLibrary(reusableNativePrograms.SystemGlobalizationNative) { BuildMode = NativeProgramLibraryBuildMode.Static });
        reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.SystemSecurityCryptographyNativeApple) { BuildMode = NativeProgramLibraryBuildMode.Static });
        reusableNativePrograms.LibIL2CPP.Libraries.Add(ForMyPlatform, new NativeProgramAsLibrary(reusableNativePrograms.SystemNetSecurityNative) { BuildMode = NativeProgramLibraryBuildMode.Static });

        // Shared defines given to every shim program below, so each one is compiled with the same
        // Apple/Unix host and target view.
        string[] sharedDefines = { "COMPILER_SUPPORTS_W_RESERVED_IDENTIFIER", "DISABLE_CONTRACTS", "HOST_APPLE", "HOST_OSX", "HOST_UNIX", "TARGET_APPLE", "TARGET_OSX", "TARGET_UNIX", "_DARWIN_C_SOURCE", "_FILE_OFFSET_BITS=64", "_XOPEN_SOURCE", "__APPLE_USE_RFC_3542" };
        // Architecture-specific defines; the arm64 set also turns on LSE atomics by default.
        string[] arm64Defines = { "HOST_64BIT", "HOST_ARM64", "TARGET_64BIT", "TARGET_ARM64", "LSE_INSTRUCTIONS_ENABLED_BY_DEFAULT" };
        string[] x86Defines = { "HOST_64BIT", "HOST_AMD64", "TARGET_64BIT", "TARGET_AMD64" };

        reusableNativePrograms.SystemNative.Defines.Add(ForMyPlatform, sharedDefines);
        reusableNativePrograms.SystemNative.Defines.Add(ForMyPlatform, "HAS_CONSOLE_SIGNALS");
        // Exactly one of these two filters matches an arm64 or x64 Mac toolchain; an architecture
        // that is neither gets only the shared defines.
        reusableNativePrograms.SystemNative.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsArm64, arm64Defines);
        reusableNativePrograms.SystemNative.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsX64, x86Defines);

        // The runtime native directory, its Common folder and minipal headers are searched so the
        // shim sources can include each other's headers.
        reusableNativePrograms.SystemNative.IncludeDirectories.Add(ForMyPlatform, RuntimeNativeDirectory, RuntimeNativeDirectory.Combine("libs/Common"), PlatformDistributionDirectory.Combine("external/runtime/src/native/minipal"));
        reusableNativePrograms.SystemNative.IncludeDirectories.Add(ForMyPlatform, PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/Common"));

        // Objective-C (.m) files sit in the same list as the C files; the toolchain compiles each
        // by its extension.
        reusableNativePrograms.SystemNative.Sources.Add(ForMyPlatform,
          // MiniPal
          MiniPALDirectory.Combine("random.c"),

          // libSystem.Native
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

          // Apple
          SystemNativeDirectory.Combine("pal_sysctl.c"),
          SystemNativeDirectory.Combine("pal_networking.c"),
          SystemNativeDirectory.Combine("pal_signal.c"),
          SystemNativeDirectory.Combine("pal_threading.c"),
          SystemNativeDirectory.Combine("pal_uid.c"),
          SystemNativeDirectory.Combine("pal_dynamicload.c"),
          SystemNativeDirectory.Combine("pal_mount.c"),
          SystemNativeDirectory.Combine("pal_process.c"),
          SystemNativeDirectory.Combine("pal_datetime.m"),
          SystemNativeDirectory.Combine("pal_console.c"),

          SystemNativeDirectory.Combine("pal_log.c"),
          SystemNativeDirectory.Combine("pal_iossupportversion.c"),

          // objc
          SystemNativeDirectory.Combine("pal_autoreleasepool.m"),
          SystemNativeDirectory.Combine("pal_environment.m"),
          SystemNativeDirectory.Combine("pal_searchpath.m")
        );

        reusableNativePrograms.SystemGlobalizationNative.Defines.Add(ForMyPlatform, sharedDefines);
        // The verbatim string keeps backslash-escaped quotes, so the macro's value reaches the
        // compiler as a C string literal holding the system ICU library path.
        reusableNativePrograms.SystemGlobalizationNative.Defines.Add(ForMyPlatform, @"OSX_ICU_LIBRARY_PATH=\""/usr/lib/libicucore.dylib\""", "U_DISABLE_RENAMING");
        reusableNativePrograms.SystemGlobalizationNative.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsArm64, arm64Defines);
        reusableNativePrograms.SystemGlobalizationNative.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsX64, x86Defines);

        // ICU headers come from the IL2CPP distribution, while the shim's own headers come from
        // the platform distribution.
        reusableNativePrograms.SystemGlobalizationNative.IncludeDirectories.Add(ForMyPlatform,
          PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/System.Globalization.Native"),
          Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/common"),
          Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/i18n"));

        reusableNativePrograms.SystemGlobalizationNative.Sources.Add(ForMyPlatform,
          SystemGlobalizationNativeDirectory.Combine("pal_timeZoneInfo.c"),
          SystemGlobalizationNativeDirectory.Combine("pal_icushim.c"),
          SystemGlobalizationNativeDirectory.Combine("pal_locale.m"),
          SystemGlobalizationNativeDirectory.Combine("pal_collation.m"),
          SystemGlobalizationNativeDirectory.Combine("pal_casing.m"),
          SystemGlobalizationNativeDirectory.Combine("pal_calendarData.m"));

        // Turns on automatic reference counting for this library's Mac compiles, which its
        // Objective-C sources (.m) are built with.
        reusableNativePrograms.SystemGlobalizationNative.CompilerSettingsForMac().Add(s => s.WithObjcArc(true));

        // Only defines and include paths are set here for the compression shim; its sources are
        // not listed in this method.
        reusableNativePrograms.SystemIOCompressionNative.Defines.Add(ForMyPlatform, sharedDefines);
        reusableNativePrograms.SystemIOCompressionNative.Defines.Add(ForMyPlatform, "BROTLI_SHARED_COMPILATION");
        reusableNativePrograms.SystemIOCompressionNative.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsArm64, arm64Defines);
        reusableNativePrograms.SystemIOCompressionNative.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsX64, x86Defines);
        reusableNativePrograms.SystemIOCompressionNative.IncludeDirectories.Add(ForMyPlatform, PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/Common"));

        reusableNativePrograms.SystemSecurityCryptographyNativeApple.Defines.Add(ForMyPlatform, sharedDefines);
        reusableNativePrograms.SystemSecurityCryptographyNativeApple.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsArm64, arm64Defines);
        reusableNativePrograms.SystemSecurityCryptographyNativeApple.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsX64, x86Defines);
        // The Apple crypto directory itself is on the include path so its sources can include
        // sibling headers.
        reusableNativePrograms.SystemSecurityCryptographyNativeApple.IncludeDirectories.Add(ForMyPlatform, PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/Common"), SystemSecurityCryptographyNativeAppleDirectory);

        reusableNativePrograms.SystemSecurityCryptographyNativeApple.Sources.Add(ForMyPlatform,
          SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_keychain_macos.c"),
          SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_seckey_macos.c"),
          SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_trust_macos.c"),
          SystemSecurityCryptographyNativeAppleDirectory.Combine("pal_x509_macos.c"),
          PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/System.Security.Cryptography.Native.Apple/pal_swiftbindings_fixme.c"));

        reusableNativePrograms.SystemNetSecurityNative.Defines.Add(ForMyPlatform, sharedDefines);
        reusableNativePrograms.SystemNetSecurityNative.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsArm64, arm64Defines);
        reusableNativePrograms.SystemNetSecurityNative.Defines.Add(c => c.ToolChain.Platform == Platform && c.ToolChain.Architecture.IsX64, x86Defines);
        reusableNativePrograms.SystemNetSecurityNative.IncludeDirectories.Add(ForMyPlatform, PlatformDistributionDirectory.Combine("external/runtime/src/native/libs/Common"));
        // Network security links the GSS system framework on Mac.
        reusableNativePrograms.SystemNetSecurityNative.Libraries.Add(ForMyPlatform, new SystemFramework("GSS"));
      }

      // Runs whether or not the new BCL is used; the array holds only LibIL2CPP, so these links
      // apply to that program alone.
      foreach (var nativeProgram in new[] { reusableNativePrograms.LibIL2CPP })
      {
        nativeProgram.Libraries.Add(ForMyPlatform, new SystemFramework("Security"), new SystemFramework("CoreFoundation"));
        // The prebuilt benchmark archive is linked only when the GoogleBenchmark setting is on;
        // its headers are added in ApplySettingsValidForAllPrograms.
        nativeProgram.Libraries.Add(ForMyPlatform, c => c.SettingsForConversionAndCompilation.GoogleBenchmark, new StaticLibrary($"{GoogleBenchmarkDirectory}/lib/libbenchmark.a"));
      }
    }

    public MacOSXBuildLogic(EnvironmentData data) : base(data)
    {
    }

    /// <summary>
    /// Adds the benchmark include directory to every program's compiler settings on Mac when
    /// GoogleBenchmark is enabled, matching the archive linked into libil2cpp.
    /// </summary>
    public override void ApplySettingsValidForAllPrograms(NativeProgram program)
    {
      // Base settings apply first; the include directory below is added on top of them.
      base.ApplySettingsValidForAllPrograms(program);

      program.CompilerSettings().Add(ForMyPlatform,
        c => c.SettingsForConversionAndCompilation.GoogleBenchmark,
        c => c.WithIncludeDirectories($"{GoogleBenchmarkDirectory}/include".ToNPath()));
    }

    /// <summary>
    /// The null-conditional makes this null when no deps directory is configured.
    /// </summary>
    private NPath GoogleBenchmarkDirectory => EnvironmentData.Il2CppDepsDirectory?.Combine("google-benchmark-mac-x64");

    /// <summary>
    /// Adds a define and libil2cpp precompiled headers to the generated-code program, then lets the
    /// base class apply its settings last.
    /// </summary>
    public override void ConfigureGeneratedCodeProgram(NativeProgram generatedCodeProgram)
    {
      // Forces P/Invokes to the crypto native library to be treated as internal calls in generated
      // code.
      generatedCodeProgram.Defines.Add(ForMyPlatform, "FORCE_PINVOKE_libSystem_Security_Cryptography_Native_INTERNAL");

      // Separate precompiled headers for C and C++ sources; both apply only when the IfLibIL2CPP
      // filter also matches.
      generatedCodeProgram.PerLanguagePchs.Add(ForMyPlatform, IfLibIL2CPP, $"{LibIL2CPPDirectory}/pch/pch-c.h", Language.C);
      generatedCodeProgram.PerLanguagePchs.Add(ForMyPlatform, IfLibIL2CPP, $"{LibIL2CPPDirectory}/pch/pch-cpp.hpp", Language.CPlusPlus);

      base.ConfigureGeneratedCodeProgram(generatedCodeProgram);
    }

    /// <summary>
    /// Registers a dsymutil action and returns the DWARF file inside the bundle it will produce.
    /// For bin/GameAssembly.dylib the bundle is bin/GameAssembly.dSYM and the returned file is
    /// bin/GameAssembly.dSYM/Contents/Resources/DWARF/GameAssembly.dylib. The path is returned
    /// before the action runs; the backend builds it when something depends on it.
    /// </summary>
    protected override NPath SymbolFileForUsymFrom(BuiltNativeProgram builtNativeProgram)
    {
      var binaryPath = builtNativeProgram.Path;
      var dSYMPath = binaryPath.ChangeExtension(".dSYM");
      var outputPath = dSYMPath.Combine($"Contents/Resources/DWARF/{binaryPath.FileName}");

      var backend = Backend.Current;
      // Declaring the binary as input and the DWARF file as output lets the backend order this
      // after linking and rerun it when the binary changes.
      backend.AddShellCommandAction(new ShellCommandArgs
      {
        Name = "DsymUtil",
        DisplayName = $"Extracting Symbols {dSYMPath}",
        Outputs = { outputPath },
        Inputs = { binaryPath },
        Command = "dsymutil",
        Arguments = { binaryPath.InQuotes(), "-o", dSYMPath.InQuotes() },
        OutputDirectories = { dSYMPath }
      });

      return outputPath;
    }

    /// <summary>
    /// Adds an architecture folder under the base directory, so arm64 and x64 symbol outputs for
    /// one program do not overwrite each other.
    /// </summary>
    protected override NPath OutputDirectoryForUsym(BuiltNativeProgram builtNativeProgram, ConversionRequest conv, CompilationRequestConfiguration config)
    {
      return base.OutputDirectoryForUsym(builtNativeProgram, conv, config).Combine(config.ToolChain.Architecture.DisplayName);
    }

    /// <summary>
    /// Builds the header of every toolchain-not-found message raised in UserAvailableToolchainFor,
    /// naming the required Xcode and SDK versions.
    /// </summary>
    private static string SystemRequirementsFor(Version xcodeMinVersion, Version platformSdkMinVersion, Architecture architecture)
    {
      const string systemRequirementInfo =
        "IL2CPP C++ code builder is unable to build C++ code. In order to build C++ code for Mac, you must have Xcode installed.\n";

      // An arm64 target is shown as Apple Silicon; other architectures use their display name.
      return systemRequirementInfo +
             $"Building for {(architecture.IsArm64 ? "Apple Silicon" : architecture.DisplayName)} requires Xcode {xcodeMinVersion} and Mac {platformSdkMinVersion} SDK.\n" +
             $"\nXcode needs to be installed in the /Applications directory and have a name matching Xcode*.app. Or be selected using xcode-select.\n" +
 $"It's also possible to use /Library/Developer/CommandLineTools if those match the listed requirements.\n" +
 $"\nMore information and installation instructions can be found here:\n" +
 $"https://developer.apple.com/support/xcode/\n" +
 $"\nSpecific Xcode versions can be downloaded here:\n" +
 $"https://developer.apple.com/download/more/\n" +
 $"\n";
    }

    /// <summary>
    /// Picks a local Xcode of at least 13.0 and a macOS SDK of at least 12.0, throwing
    /// ToolchainNotFoundException with a list of what was found when either is missing.
    /// </summary>
    public override ToolChain UserAvailableToolchainFor(Architecture architecture, NPath toolChainPath, NPath sysRootPath, bool targetIsSimulator = false)
    {
      // Fails at once when the host cannot build Mac code, before any Xcode scan.
      if (!MacSdk.LocatorFor(architecture).Dummy.SupportedOnHostPlatform)
        throw new ToolchainNotFoundException("C++ code builder is unable to build C++ code. Mac builds are not supported on this platform.");

      var xcodeMinVersion = new Version(13, 0);
      var platformSdkMinVersion = new Version(12, 0);

      var toolChainInformation = new StringBuilder(SystemRequirementsFor(xcodeMinVersion, platformSdkMinVersion, architecture));

      // The user default install is put first so it wins when it qualifies; nulls are dropped and
      // Distinct removes repeats of the same entry. For example, a 12.4 default and a 14.1 system
      // install selects 14.1.
      var scannedInstalls = XcodeInstallation.Locator.SystemInstalledSdks.Prepend(XcodeInstallation.Locator.UserDefault).Where(s => s != null).Distinct().ToArray();
      var usedInstall = scannedInstalls.FirstOrDefault(s => s.Version >= xcodeMinVersion);

      // No install meets the minimum: each scanned version is listed under the header before
      // throwing.
      if (usedInstall == null)
      {
        toolChainInformation.AppendLine("Unable to detect any compatible Xcode installation!");
        foreach (var scannedInstall in scannedInstalls)
        {
          toolChainInformation.AppendLine($" * Found Xcode {scannedInstall.Version} installation which doesn't match the minimum requirement of {xcodeMinVersion}");
        }
        toolChainInformation.AppendLine();
        throw new ToolchainNotFoundException(toolChainInformation.ToString());
      }

      var platformSdkIdentifier = XcodePlatformSdk.Identifier.MacOSX;
      // The SDK is looked for first inside the chosen Xcode, so compiler and SDK normally come
      // from the same install.
      var xcodePlatformSdkLocator = XcodePlatformSdk.LocatorFor(platformSdkIdentifier);

      // Get SDK to target
      var platformSdk = xcodePlatformSdkLocator.ScanForSystemInstalledSdks(usedInstall).FirstOrDefault(s => s.Version >= platformSdkMinVersion);
      if (platformSdk == null)
      {
        // Fallback: scan all installed SDKs, user default first, with the same null filtering and
        // de-duplication as the Xcode scan.
        var scannedSdks = xcodePlatformSdkLocator.SystemInstalledSdks.Prepend(xcodePlatformSdkLocator.UserDefault).Where(s => s != null).Distinct().ToArray();
        platformSdk = scannedSdks.FirstOrDefault(s => s.Version >= platformSdkMinVersion);
        if (platformSdk == null)
        {
          toolChainInformation.AppendLine($"Unable to detect any compatible {platformSdkIdentifier} SDK!");
          foreach (var scannedSdk in scannedSdks)
          {
            toolChainInformation.AppendLine($" * Found {platformSdkIdentifier} {scannedSdk.Version} SDK which doesn't match the minimum requirement of {platformSdkMinVersion}");
          }
          toolChainInformation.AppendLine();
          throw new ToolchainNotFoundException(toolChainInformation.ToString());
        }
      }

      // ToString(2) turns the SDK minimum into "12.0", passed as the minimum OS version, the same
      // value the pinned toolchain uses.
      return new MacIl2CppToolchain(new MacSdk(usedInstall, platformSdk, architecture), platformSdkMinVersion.ToString(2));
    }

    /// <summary>
    /// Builds the toolchain from fixed Xcode and macOS 13.3 SDK paths under il2cpp_deps without
    /// checking versions, with 12.0 as minimum OS version.
    /// </summary>
    public override ToolChain PinnedToolchainFor(Architecture architecture, NPath il2cpp_deps)
    {
      return new MacIl2CppToolchain(new MacSdk(
        XcodeInstallationLocator.SystemInstallationFromPath($"{il2cpp_deps}/ios-tvos-toolchain/Xcode.app"),
        XcodePlatformSdk.LocatorFor(XcodePlatformSdk.Identifier.MacOSX).SystemInstallationFromPath($"{il2cpp_deps}/mac-toolchain-13_3/MacOSX13.3.sdk"),
        architecture), "12.0");
    }

    /// <summary>
    /// Mac toolchain whose only change is to turn on build caching for IL2CPP compiles.
    /// </summary>
    private class MacIl2CppToolchain : MacToolchain
    {
      public MacIl2CppToolchain(MacSdk sdk, string minOSVersion = null, StdLib stdlib = StdLib.Automatic) : base(sdk, minOSVersion, stdlib)
      {
      }

      public override CachingMode CachingMode => CachingMode.UseCache;
    }
  }
}
