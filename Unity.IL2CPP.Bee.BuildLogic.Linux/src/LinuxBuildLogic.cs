/*
 * Sets up how native code is built for Linux targets. ApplySettingsValidForAllPrograms sets
 * language, defines and linker flags for every program. ConfigureReusableNativePrograms adds the
 * extra native runtime libraries to LibIL2CPP, and only when the new BCL is in use. The two
 * toolchain factories build a LinuxClangToolchain either from paths the user supplies or from a
 * fixed layout under the dependencies directory. Both factories map the architecture to a target
 * triple, and only Arm64 and x64 are accepted. Every setting is registered behind a ForMyPlatform
 * condition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Tools;
using Bee.Toolchain.Linux;
using Bee.Toolchain.GNU;
using NiceIO;
using Unity.Api.Attributes;
using Unity.IL2CPP;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic;

namespace Unity.IL2CPP.Bee.BuildLogic.Linux;

/// <summary>
/// An SDK whose SysRoot and StaticLinkerPath overrides return the paths given to its constructor;
/// the other constructor arguments are passed to LinuxClangSdk unchanged.
/// </summary>
public class LinuxClangSystemSdkWithCustomToolchainPath : LinuxClangSdk
{
    private NPath m_SysRoot { get; }
    private NPath m_StaticLinkerPath { get; }
    public LinuxClangSystemSdkWithCustomToolchainPath(Architecture arch, NPath toolchain, NPath sysRoot, NPath staticLinkerPath, Version osVersion, Version clangVersion)
        : base(arch, toolchain, osVersion, clangVersion)
    {
        m_SysRoot = sysRoot;
        m_StaticLinkerPath = staticLinkerPath;
    }

    public override NPath SysRoot => m_SysRoot;
    public override NPath StaticLinkerPath => m_StaticLinkerPath;
}

public class LinuxBuildLogic : ClangBasedPlatformBuildLogic
{
    public LinuxBuildLogic(EnvironmentData environmentData) : base(environmentData)
    { }

    protected override bool UseRelativeIl2CppFileRoot => true;

    /// <summary>
    /// The usym is produced from the built binary itself, which matches the linker settings below
    /// that keep debug symbols inside the binary instead of splitting them out.
    /// </summary>
    protected override NPath SymbolFileForUsymFrom(BuiltNativeProgram builtNativeProgram)
    {
        return builtNativeProgram.Path;
    }

    /// <summary>
    /// Both toolchain factories pass these same two versions, so changing one affects user-supplied
    /// and pinned toolchains alike.
    /// </summary>
    readonly Version GLIBCVersion = new Version(2, 35, 134);
    readonly Version LLVMVersion = new Version(15, 0, 6);

    public override Platform Platform => new LinuxPlatform();

    public override void ApplySettingsValidForAllPrograms(NativeProgram program)
    {
        base.ApplySettingsValidForAllPrograms(program);

        program.CompilerSettings().Add(c => ForMyPlatform(c), c => c
            .WithCppLanguageVersion(CppLanguageVersion.Cpp17)
            .WithDefines(new[]
            {
                "_GNU_SOURCE",
                "LINUX",
                "__STDC_FORMAT_MACROS",
            })
        );
        // --export-dynamic places all of the executable's global symbols in the dynamic symbol
        // table, so code loaded later with dlopen and lookups through dlsym can resolve them.
        program.DynamicLinkerSettingsForLinux().Add(c => ForMyPlatform(c), l => l
            .WithCustomFlags("-Wl,--export-dynamic")
            .WithSplitOutStrippedSymbols(false)
            .WithPutDebugSymbolsNextToExecutable(false));
    }

    /// <summary>
    /// The two silenced warnings are placed ahead of whatever the base class returns for the same
    /// configuration, and the result is a fresh array on each call.
    /// </summary>
    public override WarningAndPolicy[] WarningPoliciesFor(CompilationRequestConfiguration config)
    {
        return new List<string> {
            "extern-initializer",
            "deprecated-declarations",
        }.Select(s => new WarningAndPolicy(s, WarningPolicy.Silent)).Concat(base.WarningPoliciesFor(config)).ToArray();
    }

    public override void ConfigureReusableNativePrograms(ReusableNativePrograms reusableNativePrograms)
    {
        // Everything in this block configures the new-BCL native shims; with the old BCL only the
        // dl/pthread libraries below are added.
        if (EnvironmentData.UsingNewBcl)
        {
            reusableNativePrograms.LibIL2CPP.Libraries.Add(c => ForMyPlatform(c), new NativeProgramAsLibrary(reusableNativePrograms.SystemNative) { BuildMode = NativeProgramLibraryBuildMode.PrebuildAlways });
            reusableNativePrograms.LibIL2CPP.Libraries.Add(c => ForMyPlatform(c), new NativeProgramAsLibrary(reusableNativePrograms.SystemIOCompressionNative) { BuildMode = NativeProgramLibraryBuildMode.PrebuildAlways });
            // System.Globalization.Native is linked only when the FullGlobalization runtime
            // feature flag is absent.
            reusableNativePrograms.LibIL2CPP.Libraries.Add(c => ForMyPlatform(c) && !EnvironmentData.DotnetRuntimeFeatures.HasFlag(DotnetRuntimeFeatures.FullGlobalization), new NativeProgramAsLibrary(reusableNativePrograms.SystemGlobalizationNative) { BuildMode = NativeProgramLibraryBuildMode.PrebuildAlways });

            // This define set is shared by System.Native and System.Globalization.Native, so any
            // edit here changes both builds.
            var compatDefines = new[]
            {
                "_GNU_SOURCE",
                "DISABLE_CONTRACTS",
                "HAS_CONSOLE_SIGNALS",
                "HOST_64BIT",
                "HOST_AMD64",
                "HOST_UNIX",
                "PALEXPORT=EXTERN_C",
                "TARGET_64BIT",
                "TARGET_AMD64",
                "TARGET_LINUX",
                "TARGET_UNIX",
                "URTBLDENV_FRIENDLY=Retail",
                "_FILE_OFFSET_BITS=64",
            };

            // System.Native
            reusableNativePrograms.SystemNative.IncludeDirectories.Add(c => ForMyPlatform(c), RuntimeNativeDirectory, RuntimeNativeDirectory.Combine("libs/Common"));
            // These headers come from the Linux platform copy of the runtime sources under the
            // IL2CPP distribution, not from RuntimeNativeDirectory.
            reusableNativePrograms.SystemNative.IncludeDirectories.Add(c => ForMyPlatform(c), Il2CppDistributionDirectory.Combine("Platforms/Linux/il2cpp/external/runtime/src/native/minipal"));
            reusableNativePrograms.SystemNative.IncludeDirectories.Add(c => ForMyPlatform(c), Il2CppDistributionDirectory.Combine("Platforms/Linux/il2cpp/external/runtime/src/native/libs/Common"));

            reusableNativePrograms.SystemNative.Defines.Add(c => ForMyPlatform(c), compatDefines);
            reusableNativePrograms.SystemNative.Defines.Add(c => ForMyPlatform(c), "FALLOC_FL_KEEP_SIZE=0");

            // random.c comes from MiniPALDirectory; every other source comes from
            // SystemNativeDirectory. The other libraries only get a short list, or none at all in
            // the case of System.IO.Compression.Native.
            reusableNativePrograms.SystemNative.Sources.Add(c => ForMyPlatform(c),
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
                SystemNativeDirectory.Combine("pal_networkchange.c")
            );
            // The whole SystemNativeDirectory is registered as non-lumpable, so its sources are
            // not merged into combined compilation units.
            reusableNativePrograms.SystemNative.NonLumpableFiles.Add(c => ForMyPlatform(c), SystemNativeDirectory);

            // System.Globalization.Native
            reusableNativePrograms.SystemGlobalizationNative.Defines.Add(c => ForMyPlatform(c), compatDefines);

            // ICU's common and i18n header trees are on the include path because pal_icushim.c is
            // compiled against them.
            reusableNativePrograms.SystemGlobalizationNative.IncludeDirectories.Add(c => ForMyPlatform(c),
                Il2CppDistributionDirectory.Combine("Platforms/Linux/il2cpp/external/runtime/src/native/libs/System.Globalization.Native"),
                Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/common"),
                Il2CppDistributionDirectory.Combine("external/icu/icu/icu4c/source/i18n")
            );
            reusableNativePrograms.SystemGlobalizationNative.Sources.Add(c => ForMyPlatform(c),
                SystemGlobalizationNativeDirectory.Combine("pal_timeZoneInfo.c"),
                SystemGlobalizationNativeDirectory.Combine("pal_icushim.c")
            );
            // Like System.Native, this directory is excluded from lumping as a whole.
            reusableNativePrograms.SystemGlobalizationNative.NonLumpableFiles.Add(c => ForMyPlatform(c), SystemGlobalizationNativeDirectory);

            // System.IO.Compression.Native
            reusableNativePrograms.SystemIOCompressionNative.IncludeDirectories.Add(c => ForMyPlatform(c), Il2CppDistributionDirectory.Combine("Platforms/Linux/il2cpp/external/runtime/src/native/libs/Common"));
        }

        // The loop runs over a single program, LibIL2CPP, and adds libdl and libpthread whether or
        // not the new BCL is in use.
        foreach (var program in new[] {
            reusableNativePrograms.LibIL2CPP,
        })
        {
            program.Libraries.Add(c => ForMyPlatform(c), new SystemLibrary("dl"), new SystemLibrary("pthread"));
        }
    }


    /// <summary>
    /// GetLLVMTargetFor runs first, so an unsupported architecture throws ArgumentException before
    /// either path is checked.
    /// </summary>
    public override ToolChain UserAvailableToolchainFor(Architecture architecture, NPath toolChainPath, NPath sysRootPath, bool targetIsSimulator = false)
    {
        var target = GetLLVMTargetFor(architecture);

        // The clang directory is taken to be two levels above the given sysroot. For example,
        // /sdk/x86_64-unity-linux-gnu/sysroot gives /sdk. A null sysRootPath also gives null and
        // triggers the exception.
        var clangDir = sysRootPath?.Parent.Parent;
        if (clangDir == null)
        {
            throw new Exception("Unable to find an Linux Sysroot");
        }

        if (toolChainPath == null)
        {
            throw new Exception("Unable to find an Linux Toolchain");
        }

        // The sysroot passed on is rebuilt from clangDir and the target triple rather than reused,
        // so it differs from sysRootPath if the layout doesn't match. Binaries are expected in
        // toolChainPath/bin.
        return new LinuxClangToolchain(new LinuxClangStevedoreSdk(architecture, toolChainPath, GLIBCVersion, LLVMVersion, target, "", clangDir, toolChainPath.Combine("bin"), clangDir.Combine(target).Combine("sysroot")));
    }

    public override ToolChain PinnedToolchainFor(Architecture architecture, NPath il2cpp_deps)
    {
        // HostPlatform.Pick chooses the LLVM folder for the machine running the build; on a Linux
        // host this is il2cpp_deps/llvm-linux-x64.
        var stevedore_dir = new NPath($"{il2cpp_deps}/{HostPlatform.Pick("llvm-linux-x64", "llvm-mac-x64", "llvm-win-x64")}");
        var target = GetLLVMTargetFor(architecture);
        // For x64 this is il2cpp_deps/unity-linux-gnu-x86_64-sdk, and the sysroot passed on is
        // that directory plus x86_64-unity-linux-gnu/sysroot.
        var sysrootPath = new NPath($"{il2cpp_deps}/{GetStevedoreSdkNameFor(architecture)}");
        return new LinuxClangToolchain(new LinuxClangStevedoreSdk(architecture, stevedore_dir, GLIBCVersion, LLVMVersion, target, "", sysrootPath, stevedore_dir.Combine("bin"), sysrootPath.Combine(target).Combine("sysroot")));
    }

    /// <summary>
    /// This method is public and static so it can be called without a build logic instance. It
    /// throws ArgumentException for any architecture other than Arm64 and x64.
    /// </summary>
    public static string GetLLVMTargetFor(Architecture architecture)
    {
        switch (architecture)
        {
            case Arm64Architecture _:
                return "aarch64-unity-linux-gnu";
            case x64Architecture _:
                return "x86_64-unity-linux-gnu";
            default:
                throw new ArgumentException($"Architecture {architecture} not supported by Linux platform");
        }
    }

    /// <summary>
    /// This must accept the same architectures as GetLLVMTargetFor, because PinnedToolchainFor
    /// calls both with the same architecture.
    /// </summary>
    static string GetStevedoreSdkNameFor(Architecture architecture)
    {
        switch (architecture)
        {
            case Arm64Architecture _:
                return "unity-linux-gnu-aarch64-sdk";
            case x64Architecture _:
                return "unity-linux-gnu-x86_64-sdk";
            default:
                throw new ArgumentException($"Architecture {architecture} not supported by Linux platform");
        }
    }
}
