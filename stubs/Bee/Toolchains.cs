// Stand-in for the build system's front end (outside code), namespaces Bee.NativeProgramSupport
// (ToolChain, Sdk, CLikeCompiler) and Bee.Toolchain.*: toolchain and SDK records that keep their
// paths, versions, architecture and file formats, the settings kinds of each compiler and linker,
// and the locators that look for a user's installation on this host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Bee.Core;
using Bee.NativeProgramSupport;
using Bee.Toolchain.GNU;
using Bee.Toolchain.LLVM;
using Bee.Toolchain.Xcode;
using Bee.Tools;
using NiceIO;

namespace Bee.NativeProgramSupport
{
    public class NativeProgramFormat
    {
        public NativeProgramFormat(string extension) { Extension = extension; }
        public string Extension { get; }
    }

    public abstract class Sdk
    {
        protected Sdk(Architecture architecture, NPath path, Version version)
        {
            Architecture = architecture;
            m_Path = path;
            m_Version = version;
        }

        readonly NPath m_Path;
        readonly Version m_Version;

        public Architecture Architecture { get; }
        public virtual NPath Path => m_Path;
        public virtual Version Version => m_Version;
        public abstract Platform Platform { get; }
        public virtual NPath BinPath => Path?.Combine("bin");
        public virtual bool SupportedOnHostPlatform => true;
        public virtual NPath SysRoot => null;
        public virtual bool TargetsSimulator => false;
        public virtual NPath CppCompilerPath => BinPath.Combine("clang++" + HostPlatform.Exe);
        public virtual NPath CCompilerPath => BinPath.Combine("clang" + HostPlatform.Exe);
        public virtual NPath StaticLinkerPath => BinPath.Combine("llvm-ar" + HostPlatform.Exe);
        public virtual NPath DynamicLinkerPath => CppCompilerPath;
    }

    /// <summary>The compiler of a toolchain: its object file extension and the kind of settings its programs are customised with.</summary>
    public class CLikeCompiler
    {
        readonly Func<CompilerSettings> m_DefaultSettings;

        public CLikeCompiler(Func<CompilerSettings> defaultSettings)
        {
            m_DefaultSettings = defaultSettings;
        }

        public string ObjectExtension => "o";
        public CompilerSettings DefaultSettings => m_DefaultSettings();

        /// <summary>Customisations that reach only settings of type T, and only where the predicate holds.</summary>
        public static ICustomizationFor<T> TypedCompilerCustomizationsFor<T>(NativeProgram program, Func<NativeProgramConfiguration, bool> predicate) =>
            new CustomizationList<T>(program.CompilerCustomizations, predicate);
    }

    public abstract class ToolChain
    {
        protected ToolChain(Sdk sdk) { Sdk = sdk; }

        public static ToolChainStore Store { get; } = new ToolChainStore();

        public Sdk Sdk { get; }
        public Architecture Architecture => Sdk.Architecture;
        public virtual Platform Platform => Sdk.Platform;
        public abstract CLikeCompiler CppCompiler { get; }
        public virtual DynamicLinkerSettings DefaultDynamicLinkerSettings => new LdDynamicLinkerSettings();
        public virtual StaticLinkerSettings DefaultStaticLinkerSettings => new StaticLinkerSettings();
        public virtual NativeProgramFormat ExecutableFormat { get; } = new NativeProgramFormat("");
        public virtual NativeProgramFormat DynamicLibraryFormat { get; } = new NativeProgramFormat("so");
        public virtual NativeProgramFormat StaticLibraryFormat { get; } = new NativeProgramFormat("a");
        public virtual string LegacyPlatformIdentifier => $"{Platform.Name.ToLowerInvariant()}_{Architecture.Name}";
        public virtual bool EnablingExceptionsRequiresRTTI => false;
        /// <summary>Whether libraries that prefer being shared are built as dynamic libraries (else they are linked statically).</summary>
        public virtual bool SupportsDynamicLinking => true;
        public virtual Building.CachingMode CachingMode => Building.CachingMode.None;
    }

    /// <summary>Toolchains the build system can download; nothing is downloaded on this host, so they point where a download would go.</summary>
    public class ToolChainStore
    {
        public NPath StoreDirectory => Backend.Current.ArtifactsPath.Combine("Stevedore");
    }

    /// <summary>Clang's With… methods; every platform logic sees them, whatever toolchain namespaces it names.</summary>
    public static class ClangSettingsExtensions
    {
        static T With<T>(T s, Func<ClangCompilerSettings, ClangCompilerSettings> change) where T : ClangCompilerSettings => (T)change(s);

        public static T WithLlvmDseBugWorkaroundEnabled<T>(this T s, bool value) where T : ClangCompilerSettings => s;
        public static T WithSanitizerAbortOnFirstError<T>(this T s, bool value) where T : ClangCompilerSettings => With(s, c => c with { SanitizerAbortOnFirstError = value });
        public static T WithSanitizers<T>(this T s, params Sanitizer[] sanitizers) where T : ClangCompilerSettings => With(s, c => c with { Sanitizers = sanitizers });
        public static T WithEmbedBitcode<T>(this T s, bool value) where T : ClangCompilerSettings => With(s, c => c with { EmbedBitcode = value });
        public static T WithLinkTimeOptimization<T>(this T s, bool value) where T : ClangCompilerSettings => With(s, c => c with { LinkTimeOptimization = value });
    }
}

namespace Bee.Toolchain.GNU
{
    public enum StrictOverflowOptimization { Default, Ignore }
    public enum StrictAliasingOptimization { Default, Ignore }

    public record GccLikeCompilerSettings : CompilerSettings
    {
        public StrictOverflowOptimization StrictOverflow { get; init; }
        public StrictAliasingOptimization StrictAliasing { get; init; }
    }

    public record LdDynamicLinkerSettings : DynamicLinkerSettings
    {
        public bool DisableExecStack { get; init; }
        public NPath DynamicLibraryLoadPath { get; init; }
    }

    public static class GnuSettingsExtensions
    {
        public static T WithOptimization<T>(this T s, StrictOverflowOptimization value) where T : GccLikeCompilerSettings => (T)((GccLikeCompilerSettings)s with { StrictOverflow = value });
        public static T WithOptimization<T>(this T s, StrictAliasingOptimization value) where T : GccLikeCompilerSettings => (T)((GccLikeCompilerSettings)s with { StrictAliasing = value });
        public static T WithDisableExecStack<T>(this T s, bool value) where T : LdDynamicLinkerSettings => (T)((LdDynamicLinkerSettings)s with { DisableExecStack = value });
        public static T WithDynamicLibraryLoadPath<T>(this T s, NPath path) where T : LdDynamicLinkerSettings => (T)((LdDynamicLinkerSettings)s with { DynamicLibraryLoadPath = path });

        public static ICustomizationFor<GccLikeCompilerSettings> CompilerSettingsForGccLike(this NativeProgram program) => new CustomizationList<GccLikeCompilerSettings>(program.CompilerCustomizations);
        public static ICustomizationFor<ClangCompilerSettings> CompilerSettingsForClang(this NativeProgram program) => new CustomizationList<ClangCompilerSettings>(program.CompilerCustomizations);
        public static ICustomizationFor<LdDynamicLinkerSettings> DynamicLinkerSettingsForLd(this NativeProgram program) => new CustomizationList<LdDynamicLinkerSettings>(program.DynamicLinkerCustomizations);
    }
}

namespace Bee.Toolchain.LLVM
{
    public enum Sanitizer { Address, Undefined, Memory }

    public record ClangCompilerSettings : GccLikeCompilerSettings
    {
        public bool SanitizerAbortOnFirstError { get; init; }
        public Sanitizer[] Sanitizers { get; init; } = Array.Empty<Sanitizer>();
        public bool EmbedBitcode { get; init; }
        public bool? LinkTimeOptimization { get; init; }
    }
}

namespace Bee.Toolchain.Linux
{
    /// <summary>A clang toolchain folder (bin/clang++, bin/llvm-ar) for a Linux target.</summary>
    public class LinuxClangSdk : Sdk
    {
        public LinuxClangSdk(Architecture arch, NPath toolchain, Version osVersion, Version clangVersion) : base(arch, toolchain, clangVersion)
        {
        }

        public override Platform Platform => new LinuxPlatform();
        /// <summary>The clang target triple; the system default when null.</summary>
        public virtual string Target => null;
    }

    /// <summary>A downloaded clang with its own sysroot for one target triple.</summary>
    public class LinuxClangStevedoreSdk : LinuxClangSdk
    {
        public LinuxClangStevedoreSdk(Architecture arch, NPath toolchain, Version osVersion, Version clangVersion, string target, string toolSuffix, NPath sdkDirectory, NPath binPath, NPath sysRoot)
            : base(arch, toolchain, osVersion, clangVersion)
        {
            m_Target = target;
            m_SysRoot = sysRoot;
        }

        readonly string m_Target;
        readonly NPath m_SysRoot;

        public override string Target => m_Target;
        public override NPath SysRoot => m_SysRoot;
    }

    public record LinuxDynamicLinkerSettings : LdDynamicLinkerSettings;

    public class LinuxClangToolchain : ToolChain
    {
        public LinuxClangToolchain(LinuxClangSdk sdk) : base(sdk) { }

        public override CLikeCompiler CppCompiler { get; } = new CLikeCompiler(() => new ClangCompilerSettings());
        public override DynamicLinkerSettings DefaultDynamicLinkerSettings => new LinuxDynamicLinkerSettings();
    }

    public static class LinuxSettingsExtensions
    {
        // The link here keeps the symbols in the binary, so these choices are taken and not kept.
        public static T WithSplitOutStrippedSymbols<T>(this T s, bool value) where T : LinuxDynamicLinkerSettings => s;
        public static T WithPutDebugSymbolsNextToExecutable<T>(this T s, bool value) where T : LinuxDynamicLinkerSettings => s;

        public static ICustomizationFor<LinuxDynamicLinkerSettings> DynamicLinkerSettingsForLinux(this NativeProgram program) => new CustomizationList<LinuxDynamicLinkerSettings>(program.DynamicLinkerCustomizations);
    }
}

namespace Bee.Toolchain.Emscripten
{
    public enum EmscriptenMultithreadingMode { Disabled, Enabled }

    /// <summary>An Emscripten installation: the folder holding em++, emcc and emar.</summary>
    public class EmscriptenSdk : Sdk
    {
        public EmscriptenSdk(NPath path, Architecture architecture) : base(architecture, path, null) { }

        public static EmscriptenSdkLocator LocatorWasm { get; } = new EmscriptenSdkLocator();

        public override Platform Platform => new WebGLPlatform();
        public override NPath CppCompilerPath => Path.Combine("em++");
        public override NPath CCompilerPath => Path.Combine("emcc");
        public override NPath StaticLinkerPath => Path.Combine("emar");
    }

    /// <summary>Finds Emscripten the way a user's installation is found: the EMSDK variable, else em++ on PATH.</summary>
    public class EmscriptenSdkLocator
    {
        public EmscriptenSdk UserDefault
        {
            get
            {
                var emsdk = Environment.GetEnvironmentVariable("EMSDK");
                if (string.IsNullOrEmpty(emsdk))
                    return null;
                var folder = emsdk.ToNPath().Combine("upstream/emscripten");
                return folder.FileExists("em++") ? new EmscriptenSdk(folder, EmscriptenArchitecture.Wasm) : null;
            }
        }

        public IEnumerable<EmscriptenSdk> SystemInstalledSdks =>
            (Environment.GetEnvironmentVariable("PATH") ?? "").Split(System.IO.Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                .Select(d => d.ToNPath())
                .Where(d => d.FileExists("em++"))
                .Select(d => new EmscriptenSdk(d, EmscriptenArchitecture.Wasm));
    }

    public record EmscriptenCompilerSettings : ClangCompilerSettings
    {
        public EmscriptenMultithreadingMode Multithreading { get; init; }
    }

    public record EmscriptenDynamicLinkerSettings : DynamicLinkerSettings
    {
        public EmscriptenMultithreadingMode Multithreading { get; init; }
        public bool ThreadProfiler { get; init; }
        /// <summary>-s NAME=value settings, in the order set; setting a name again replaces its value.</summary>
        public (string Name, string Value)[] EmscriptenSettings { get; init; } = Array.Empty<(string, string)>();
        public (NPath File, string MountPath)[] PreloadFiles { get; init; } = Array.Empty<(NPath, string)>();
        public string OptLevel { get; init; }
        public string DebugLevel { get; init; }
    }

    public class EmscriptenToolchain : ToolChain
    {
        public EmscriptenToolchain(EmscriptenSdk sdk) : base(sdk) { }

        public override CLikeCompiler CppCompiler { get; } = new CLikeCompiler(() => new EmscriptenCompilerSettings());
        public override DynamicLinkerSettings DefaultDynamicLinkerSettings => new EmscriptenDynamicLinkerSettings();
        public override NativeProgramFormat ExecutableFormat { get; } = new NativeProgramFormat("js");
        public override NativeProgramFormat DynamicLibraryFormat { get; } = new NativeProgramFormat("wasm");
        public override bool SupportsDynamicLinking => false;
    }

    public static class EmscriptenSettingsExtensions
    {
        public static EmscriptenCompilerSettings WithMultithreading_Compiler(this EmscriptenCompilerSettings s, EmscriptenMultithreadingMode mode) => s with { Multithreading = mode };
        public static EmscriptenDynamicLinkerSettings WithMultithreading_Linker(this EmscriptenDynamicLinkerSettings s, EmscriptenMultithreadingMode mode) => s with { Multithreading = mode };
        public static EmscriptenDynamicLinkerSettings WithThreadProfiler(this EmscriptenDynamicLinkerSettings s, bool value) => s with { ThreadProfiler = value };
        public static EmscriptenDynamicLinkerSettings WithEmscriptenSetting(this EmscriptenDynamicLinkerSettings s, string name, string value) => s with { EmscriptenSettings = s.EmscriptenSettings.Where(e => e.Name != name).Append((name, value)).ToArray() };
        public static EmscriptenDynamicLinkerSettings WithPreloadFile(this EmscriptenDynamicLinkerSettings s, NPath file, string mountPath) => s with { PreloadFiles = s.PreloadFiles.Append((file, mountPath)).ToArray() };
        public static EmscriptenDynamicLinkerSettings WithOptLevel(this EmscriptenDynamicLinkerSettings s, string level) => s with { OptLevel = level };
        public static EmscriptenDynamicLinkerSettings WithDebugLevel(this EmscriptenDynamicLinkerSettings s, string level) => s with { DebugLevel = level };

        public static ICustomizationFor<EmscriptenCompilerSettings> CompilerSettingsForEmscripten(this NativeProgram program) => new CustomizationList<EmscriptenCompilerSettings>(program.CompilerCustomizations);
        public static ICustomizationFor<EmscriptenDynamicLinkerSettings> DynamicLinkerSettingsForEmscripten(this NativeProgram program) => new CustomizationList<EmscriptenDynamicLinkerSettings>(program.DynamicLinkerCustomizations);

        public static EmscriptenStore Emscripten(this ToolChainStore store) => new EmscriptenStore(store);
    }

    public class EmscriptenStore
    {
        readonly ToolChainStore m_Store;
        public EmscriptenStore(ToolChainStore store) { m_Store = store; }
        public EmscriptenStoreSdk Sdk_2_0_19_6() => new EmscriptenStoreSdk(m_Store.StoreDirectory.Combine("emscripten-2.0.19.6"));
    }

    public class EmscriptenStoreSdk
    {
        readonly NPath m_Path;
        public EmscriptenStoreSdk(NPath path) { m_Path = path; }
        public EmscriptenToolchain Wasm() => new EmscriptenToolchain(new EmscriptenSdk(m_Path, EmscriptenArchitecture.Wasm));
    }
}

namespace Bee.Toolchain.Android
{
    public enum AndroidLinkTimeOptimization { None, Thin }
    public enum StripOptions { KeepAll, StripDebugSymbols, Sections }

    /// <summary>An Android NDK folder. Its version comes from source.properties; it can build here when it has clang for this host.</summary>
    public class AndroidNdk : Sdk, IComparable<AndroidNdk>
    {
        public AndroidNdk(Architecture architecture, NPath path, Version version, bool downloadable = false) : base(architecture, path, version ?? ReadVersion(path))
        {
        }

        public static AndroidNdkLocator Locator(Architecture architecture) => new AndroidNdkLocator(architecture);

        public override Platform Platform => new AndroidPlatform();
        public NPath LlvmTools => Path.Combine($"toolchains/llvm/prebuilt/{HostPlatform.Pick("linux-x86_64", "darwin-x86_64", "windows-x86_64")}/bin");
        public NPath GNUTools => LlvmTools;
        public override NPath BinPath => LlvmTools;
        public override NPath SysRoot => LlvmTools.Parent.Combine("sysroot");
        public bool CanBuild => CppCompilerPath.FileExists();

        /// <summary>The clang target triple, e.g. aarch64-linux-android21.</summary>
        public string Target => (Architecture.IsArm64 ? "aarch64-linux-android" : Architecture.IsArmv7 ? "armv7a-linux-androideabi" : Architecture.IsX64 ? "x86_64-linux-android" : "i686-linux-android") + 21;

        static Version ReadVersion(NPath path)
        {
            var properties = path?.Combine("source.properties");
            if (properties == null || !properties.FileExists())
                return new Version(0, 0);
            var match = Regex.Match(properties.ReadAllText(), @"Pkg\.Revision\s*=\s*([0-9.]+)");
            return match.Success ? Version.Parse(match.Groups[1].Value) : new Version(0, 0);
        }

        public int CompareTo(AndroidNdk other) => other == null ? 1 : Version.CompareTo(other.Version);
        public override bool Equals(object obj) => obj is AndroidNdk other && other.Path == Path;
        public override int GetHashCode() => Path.GetHashCode();
    }

    public class AndroidNdkR23B : AndroidNdk
    {
        public static readonly Version k_Version = new Version(23, 1, 7779620);
        public AndroidNdkR23B(Architecture architecture, NPath path, Version version, bool downloadable) : base(architecture, path, version, downloadable) { }
    }

    /// <summary>Finds NDKs the way a user's are found: ANDROID_NDK_ROOT (or ANDROID_NDK_HOME), else the ndk folders of the Android SDK.</summary>
    public class AndroidNdkLocator
    {
        readonly Architecture m_Architecture;
        public AndroidNdkLocator(Architecture architecture) { m_Architecture = architecture; }

        public AndroidNdk UseSpecific(NPath path) => new AndroidNdk(m_Architecture, path, null);

        public AndroidNdk UserDefault
        {
            get
            {
                var root = new[] { "ANDROID_NDK_ROOT", "ANDROID_NDK_HOME" }.Select(Environment.GetEnvironmentVariable).FirstOrDefault(v => !string.IsNullOrEmpty(v));
                return root != null && root.ToNPath().DirectoryExists() ? UseSpecific(root) : null;
            }
        }

        public IEnumerable<AndroidNdk> SystemInstalledSdks
        {
            get
            {
                var sdkRoots = new[] { Environment.GetEnvironmentVariable("ANDROID_HOME"), Environment.GetEnvironmentVariable("ANDROID_SDK_ROOT"), Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Android/Sdk" };
                return sdkRoots.Where(r => !string.IsNullOrEmpty(r)).Select(r => r.ToNPath().Combine("ndk")).Where(d => d.DirectoryExists())
                    .SelectMany(d => d.Directories()).Where(d => d.FileExists("source.properties")).Select(UseSpecific).ToArray();
            }
        }
    }

    public record AndroidNdkCompilerSettings : ClangCompilerSettings
    {
        public AndroidLinkTimeOptimization AndroidLinkTimeOptimization { get; init; }
        public bool Thumb { get; init; }
        public bool PacBti { get; init; }
    }

    public record AndroidNdkDynamicLinkerSettings : LdDynamicLinkerSettings
    {
        public bool ExportAllDynamicSymbols { get; init; }
        public string[] WrappedSymbols { get; init; } = Array.Empty<string>();
    }

    public class AndroidNdkToolchain : ToolChain
    {
        public AndroidNdkToolchain(AndroidNdk ndk) : base(ndk) { }

        public override CLikeCompiler CppCompiler { get; } = new CLikeCompiler(() => new AndroidNdkCompilerSettings());
        public override DynamicLinkerSettings DefaultDynamicLinkerSettings => new AndroidNdkDynamicLinkerSettings();
        public override bool EnablingExceptionsRequiresRTTI => true;
    }

    public static class AndroidSettingsExtensions
    {
        public static T WithAndroidLinkTimeOptimization<T>(this T s, AndroidLinkTimeOptimization value) where T : AndroidNdkCompilerSettings => (T)((AndroidNdkCompilerSettings)s with { AndroidLinkTimeOptimization = value });
        public static T WithThumb<T>(this T s, bool value) where T : AndroidNdkCompilerSettings => (T)((AndroidNdkCompilerSettings)s with { Thumb = value });
        public static T WithPacBti<T>(this T s, bool value) where T : AndroidNdkCompilerSettings => (T)((AndroidNdkCompilerSettings)s with { PacBti = value });
        public static T WithExportAllDynamicSymbols<T>(this T s, bool value) where T : AndroidNdkDynamicLinkerSettings => (T)((AndroidNdkDynamicLinkerSettings)s with { ExportAllDynamicSymbols = value });
        public static T WithWrappedSymbol<T>(this T s, string symbol) where T : AndroidNdkDynamicLinkerSettings => (T)((AndroidNdkDynamicLinkerSettings)s with { WrappedSymbols = s.WrappedSymbols.Append(symbol).ToArray() });

        public static ICustomizationFor<AndroidNdkCompilerSettings> CompilerSettingsForAndroid(this NativeProgram program) => new CustomizationList<AndroidNdkCompilerSettings>(program.CompilerCustomizations);
        public static ICustomizationFor<AndroidNdkDynamicLinkerSettings> DynamicLinkerSettingsForAndroid(this NativeProgram program) => new CustomizationList<AndroidNdkDynamicLinkerSettings>(program.DynamicLinkerCustomizations);
    }

    /// <summary>objcopy of the NDK: copies a binary, keeping or stripping symbols.</summary>
    public static class ObjCopy
    {
        public static string FlagForOptions(StripOptions options) => options switch
        {
            StripOptions.StripDebugSymbols => "--strip-debug",
            StripOptions.Sections => "--only-keep-debug",
            _ => "",
        };

        public static NPath Setup(ToolChain toolChain, NPath input, NPath output, StripOptions options)
        {
            var ndk = (AndroidNdk)toolChain.Sdk;
            Backend.Current.AddShellCommandAction(new ShellCommandArgs
            {
                Name = "NdkObjCopy",
                Command = ndk.LlvmTools.Combine("llvm-objcopy").InQuotes(SlashMode.Native),
                Arguments = { FlagForOptions(options), input.InQuotes(SlashMode.Native), output.InQuotes(SlashMode.Native) },
                Inputs = { input },
                Outputs = { output },
            });
            return output;
        }
    }
}

namespace Bee.Toolchain.Xcode
{
    /// <summary>An Xcode (or command line tools) installation; its version comes from Contents/version.plist.</summary>
    public class XcodeInstallation
    {
        public XcodeInstallation(NPath path, Version version, bool downloadable)
        {
            Path = path;
            Version = version;
        }

        public NPath Path { get; }
        public Version Version { get; }
        public static XcodeInstallationLocator Locator { get; } = new XcodeInstallationLocator();
        public override bool Equals(object obj) => obj is XcodeInstallation other && other.Path == Path;
        public override int GetHashCode() => Path.GetHashCode();
    }

    /// <summary>Looks for Xcode where a user has it: /Applications/Xcode*.app, and the folder DEVELOPER_DIR selects.</summary>
    public class XcodeInstallationLocator
    {
        public static XcodeInstallation SystemInstallationFromPath(NPath path)
        {
            var plist = path.Combine("Contents/version.plist");
            var version = new Version(0, 0);
            if (plist.FileExists())
            {
                var match = Regex.Match(plist.ReadAllText(), @"<key>CFBundleShortVersionString</key>\s*<string>([0-9.]+)</string>");
                if (match.Success)
                    version = ParseVersion(match.Groups[1].Value);
            }
            return new XcodeInstallation(path, version, false);
        }

        internal static Version ParseVersion(string v) => Version.Parse(v.Contains('.') ? v : v + ".0");

        public IEnumerable<XcodeInstallation> SystemInstalledSdks =>
            "/Applications".ToNPath().DirectoryExists()
                ? "/Applications".ToNPath().Directories().Where(d => d.FileName.StartsWith("Xcode") && d.FileName.EndsWith(".app")).Select(SystemInstallationFromPath).ToArray()
                : Array.Empty<XcodeInstallation>();

        public XcodeInstallation UserDefault
        {
            get
            {
                var developerDir = Environment.GetEnvironmentVariable("DEVELOPER_DIR");
                if (string.IsNullOrEmpty(developerDir) || !developerDir.ToNPath().DirectoryExists())
                    return null;
                // DEVELOPER_DIR names <Xcode.app>/Contents/Developer.
                var path = developerDir.ToNPath();
                return SystemInstallationFromPath(path.FileName == "Developer" ? path.Parent.Parent : path);
            }
        }
    }

    public class XcodePlatformSdk
    {
        public enum Identifier { MacOSX, IPhoneOS, IPhoneSimulator }

        public XcodePlatformSdk(NPath path, Identifier platformIdentifier, Version version, bool downloadable)
        {
            Path = path;
            PlatformIdentifier = platformIdentifier;
            Version = version;
        }

        public NPath Path { get; }
        public Identifier PlatformIdentifier { get; }
        public Version Version { get; }

        public static Platform PlatformFor(Identifier identifier) => identifier == Identifier.MacOSX ? Platform.Mac : new IosPlatform();
        public static XcodePlatformSdkLocator LocatorFor(Identifier identifier) => new XcodePlatformSdkLocator(identifier);
        public override bool Equals(object obj) => obj is XcodePlatformSdk other && other.Path == Path;
        public override int GetHashCode() => Path.GetHashCode();
    }

    /// <summary>Finds the platform SDKs inside Xcode installations (Contents/Developer/Platforms/&lt;name&gt;.platform/Developer/SDKs/&lt;name&gt;&lt;version&gt;.sdk).</summary>
    public class XcodePlatformSdkLocator
    {
        readonly XcodePlatformSdk.Identifier m_Identifier;
        public XcodePlatformSdkLocator(XcodePlatformSdk.Identifier identifier) { m_Identifier = identifier; }

        string PlatformName => m_Identifier switch
        {
            XcodePlatformSdk.Identifier.IPhoneOS => "iPhoneOS",
            XcodePlatformSdk.Identifier.IPhoneSimulator => "iPhoneSimulator",
            _ => "MacOSX",
        };

        public XcodePlatformSdk SystemInstallationFromPath(NPath path)
        {
            var match = Regex.Match(path.FileName, @"([0-9]+(\.[0-9]+)*)\.sdk$");
            var version = match.Success ? XcodeInstallationLocator.ParseVersion(match.Groups[1].Value) : new Version(0, 0);
            return new XcodePlatformSdk(path, m_Identifier, version, false);
        }

        public IEnumerable<XcodePlatformSdk> ScanForSystemInstalledSdks(XcodeInstallation xcode)
        {
            var sdks = xcode.Path.Combine($"Contents/Developer/Platforms/{PlatformName}.platform/Developer/SDKs");
            return sdks.DirectoryExists()
                ? sdks.Directories().Where(d => d.FileName.StartsWith(PlatformName) && d.FileName.EndsWith(".sdk")).Select(SystemInstallationFromPath).OrderByDescending(s => s.Version).ToArray()
                : Array.Empty<XcodePlatformSdk>();
        }

        public IEnumerable<XcodePlatformSdk> SystemInstalledSdks => XcodeInstallation.Locator.SystemInstalledSdks.SelectMany(ScanForSystemInstalledSdks).ToArray();

        public XcodePlatformSdk UserDefault
        {
            get
            {
                var sdkRoot = Environment.GetEnvironmentVariable("SDKROOT");
                return !string.IsNullOrEmpty(sdkRoot) && sdkRoot.ToNPath().DirectoryExists() ? SystemInstallationFromPath(sdkRoot) : null;
            }
        }
    }

    /// <summary>An Xcode installation paired with one of its platform SDKs.</summary>
    public abstract class XcodeSdk : Sdk
    {
        protected XcodeSdk(XcodeInstallation xcode, XcodePlatformSdk platformSdk, Architecture architecture) : base(architecture, xcode.Path, xcode.Version)
        {
            PlatformSdk = platformSdk;
        }

        public XcodePlatformSdk PlatformSdk { get; }
        public override Platform Platform => XcodePlatformSdk.PlatformFor(PlatformSdk.PlatformIdentifier);
        public override NPath BinPath => Path.Combine("Contents/Developer/Toolchains/XcodeDefault.xctoolchain/usr/bin");
        public override NPath SysRoot => PlatformSdk.Path;
        public override bool TargetsSimulator => PlatformSdk.PlatformIdentifier == XcodePlatformSdk.Identifier.IPhoneSimulator;
        public override bool SupportedOnHostPlatform => HostPlatform.IsOSX;
        public override NPath StaticLinkerPath => BinPath.Combine("libtool");
    }

    public record XcodeClangCompilerSettings : ClangCompilerSettings
    {
        public bool? ObjcArc { get; init; }
    }

    public record AppleDeviceAppPListManifestSettings : AppManifestSettings
    {
        public string BundleIdentifier { get; init; }
    }

    public abstract class XcodeToolchain : ToolChain
    {
        protected XcodeToolchain(XcodeSdk sdk, string minOSVersion) : base(sdk) { MinOSVersion = minOSVersion; }

        public string MinOSVersion { get; }
        public override CLikeCompiler CppCompiler { get; } = new CLikeCompiler(() => new XcodeClangCompilerSettings());
        public override DynamicLinkerSettings DefaultDynamicLinkerSettings => new DynamicLinkerSettings();
        public override NativeProgramFormat DynamicLibraryFormat { get; } = new NativeProgramFormat("dylib");
    }

    public static class XcodeSettingsExtensions
    {
        public static T WithObjcArc<T>(this T s, bool value) where T : XcodeClangCompilerSettings => (T)((XcodeClangCompilerSettings)s with { ObjcArc = value });
    }

    /// <summary>A locator whose Dummy SDK answers host questions before anything is searched.</summary>
    public class XcodeSdkLocator<TSdk> where TSdk : XcodeSdk
    {
        public XcodeSdkLocator(TSdk dummy) { Dummy = dummy; }
        public TSdk Dummy { get; }
    }
}

namespace Bee.Toolchain.IOS
{
    public class IOSSdk : XcodeSdk
    {
        public IOSSdk(XcodeInstallation xcode, XcodePlatformSdk platformSdk, Architecture architecture) : base(xcode, platformSdk, architecture) { }

        public static XcodeSdkLocator<IOSSdk> LocatorArm64 { get; } = new XcodeSdkLocator<IOSSdk>(new IOSSdk(
            new XcodeInstallation("/Applications/Xcode.app", new Version(0, 0), false), new XcodePlatformSdk("/Applications/Xcode.app", XcodePlatformSdk.Identifier.IPhoneOS, new Version(0, 0), false), Architecture.Arm64));
    }

    public class IOSToolchain : XcodeToolchain
    {
        public IOSToolchain(IOSSdk sdk, string platformSdkMinVersion) : base(sdk, platformSdkMinVersion) { }
    }
}

namespace Bee.Toolchain.MacOS
{
    public class MacSdk : XcodeSdk
    {
        public MacSdk(XcodeInstallation xcode, XcodePlatformSdk platformSdk, Architecture architecture) : base(xcode, platformSdk, architecture) { }

        public static XcodeSdkLocator<MacSdk> LocatorFor(Architecture architecture) => new XcodeSdkLocator<MacSdk>(new MacSdk(
            new XcodeInstallation("/Applications/Xcode.app", new Version(0, 0), false), new XcodePlatformSdk("/Applications/Xcode.app", XcodePlatformSdk.Identifier.MacOSX, new Version(0, 0), false), architecture));
    }

    public class MacToolchain : XcodeToolchain
    {
        public MacToolchain(MacSdk sdk, string minOSVersion, StdLib stdlib) : base(sdk, minOSVersion) { }
    }

    public static class MacSettingsExtensions
    {
        public static ICustomizationFor<XcodeClangCompilerSettings> CompilerSettingsForMac(this NativeProgram program) =>
            CLikeCompiler.TypedCompilerCustomizationsFor<XcodeClangCompilerSettings>(program, c => c.ToolChain.Platform is MacOSXPlatform);
    }
}

namespace Bee.Toolchain.VisualStudio
{
    public enum DebugInformationFormat { None }
    public enum ExceptionSettings { Cpp }
    public enum IteratorDebugging { Disabled }
    public enum IncrementalLinkingMode { Yes }
    public enum SubSystemType { Console, Windows }
    public enum LinkerDebugMode { Off }

    /// <summary>A Windows SDK with the build number its headers are for.</summary>
    public class VisualStudioSdk : Sdk
    {
        public VisualStudioSdk(Architecture architecture, NPath path, Version version, string sdkBuildVersion) : base(architecture, path, version) { SdkBuildVersion = sdkBuildVersion; }

        public string SdkBuildVersion { get; }
        public override Platform Platform => new WindowsPlatform();
    }

    public record MsvcCompilerSettings : CompilerSettings;

    public record MsvcDynamicLinkerSettings : DynamicLinkerSettings;

    public static class MsvcSettingsExtensions
    {
        // No MSVC toolchain runs on this host, so these settings are taken and not kept.
        public static MsvcCompilerSettings WithDebugInformationFormat(this MsvcCompilerSettings s, DebugInformationFormat value) => s;
        public static MsvcCompilerSettings WithExceptionSettings(this MsvcCompilerSettings s, ExceptionSettings value) => s;
        public static MsvcCompilerSettings WithUnicode(this MsvcCompilerSettings s, bool value) => s;
        public static MsvcCompilerSettings WithIteratorDebugging(this MsvcCompilerSettings s, IteratorDebugging value) => s;
        public static MsvcCompilerSettings WithAdditionalSecurityChecks(this MsvcCompilerSettings s, bool value) => s;

        public static MsvcDynamicLinkerSettings WithEntryPoint(this MsvcDynamicLinkerSettings s, string value) => s;
        public static MsvcDynamicLinkerSettings WithStrippedSymbolsFile(this MsvcDynamicLinkerSettings s, bool value) => s;
        public static MsvcDynamicLinkerSettings WithIncrementalLinking(this MsvcDynamicLinkerSettings s, IncrementalLinkingMode value) => s;
        public static MsvcDynamicLinkerSettings WithNoDefaultLibs(this MsvcDynamicLinkerSettings s, string[] libs) => s;
        public static MsvcDynamicLinkerSettings WithSubSystemType(this MsvcDynamicLinkerSettings s, SubSystemType value) => s;
        public static MsvcDynamicLinkerSettings WithDebugMode(this MsvcDynamicLinkerSettings s, LinkerDebugMode value) => s;

        public static ICustomizationFor<MsvcCompilerSettings> CompilerSettingsForMsvc(this NativeProgram program) => new CustomizationList<MsvcCompilerSettings>(program.CompilerCustomizations);
        public static ICustomizationFor<MsvcDynamicLinkerSettings> DynamicLinkerSettingsForMsvc(this NativeProgram program) => new CustomizationList<MsvcDynamicLinkerSettings>(program.DynamicLinkerCustomizations);
    }
}
