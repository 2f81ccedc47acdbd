// Stand-in for the build system's front end (outside code), namespace Bee.NativeProgramSupport.Building:
// turns a native program set up for one configuration into compile, archive and link actions on
// Backend.Current, libraries first, with one clang-like command-line writer for every toolchain that
// runs here (Linux clang, Emscripten, and the Android NDK and Xcode clang with their own paths).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Bee.Core;
using Bee.NativeProgramSupport.Building;
using Bee.Toolchain.Android;
using Bee.Toolchain.Emscripten;
using Bee.Toolchain.GNU;
using Bee.Toolchain.LLVM;
using Bee.Toolchain.Linux;
using Bee.Toolchain.Xcode;
using Bee.Tools;
using NiceIO;

namespace Bee.NativeProgramSupport
{
    public partial class NativeProgram
    {
        internal Dictionary<(Backend, string, OutputKind), SetupResult> SetUpConfigurations { get; } = new();

        /// <summary>
        /// Adds the actions that build this program for the configuration, as an executable, dynamic
        /// or static library by the toolchain format given; its libraries are set up first.
        /// </summary>
        public BuiltNativeProgram SetupSpecificConfiguration(NativeProgramConfiguration config, NativeProgramFormat format) =>
            NativeProgramBuilder.Setup(this, config, NativeProgramBuilder.KindFor(config.ToolChain, format)).Built;
    }
}

namespace Bee.NativeProgramSupport.Building
{
    /// <summary>Whether compile results may be taken from the build cache.</summary>
    public enum CachingMode { None, UseCache }

    public enum OutputKind { Executable, DynamicLibrary, StaticLibrary, Objects }

    /// <summary>One entry of a link line and the file it names (null for -l and the like).</summary>
    public record LinkItem(string Argument, NPath File);

    /// <summary>What a program set up for one configuration gives to the programs that link it.</summary>
    public class SetupResult
    {
        public BuiltNativeProgram Built;
        public NPath[] ObjectFiles = Array.Empty<NPath>();
        public List<LinkItem> LinkItems = new();
        public List<IDeployable> Deployables = new();
        /// <summary>Objects of this program and of its statically linked libraries, for bundling into an archive.</summary>
        public List<NPath> BundleObjects = new();
        public bool NeedsLoaderPath;
        public string[] PublicDefines = Array.Empty<string>();
        public NPath[] PublicIncludeDirectories = Array.Empty<NPath>();
    }

    public static class NativeProgramBuilder
    {
        static readonly string[] CompilableExtensions = { "c", "cpp", "m", "mm" };

        public static OutputKind KindFor(ToolChain toolChain, NativeProgramFormat format)
        {
            if (format.Extension == toolChain.StaticLibraryFormat.Extension)
                return OutputKind.StaticLibrary;
            if (format.Extension == toolChain.DynamicLibraryFormat.Extension)
                return OutputKind.DynamicLibrary;
            return OutputKind.Executable;
        }

        static string WithExtension(string name, string extension) => extension.Length == 0 ? name : $"{name}.{extension}";

        static string ActionSuffix(NativeProgramConfiguration config) => $"{config.ToolChain.Platform.Name}_{config.ToolChain.Architecture.Name}";

        public static SetupResult Setup(NativeProgram program, NativeProgramConfiguration config, OutputKind kind, bool asDependency = false)
        {
            var key = (Backend.Current, config.Identifier, kind);
            if (program.SetUpConfigurations.TryGetValue(key, out var done))
                return done;

            var toolChain = config.ToolChain;
            var folder = Backend.Current.ArtifactsPath.Combine(program.Name, config.Identifier);
            var result = new SetupResult();
            var libraryDefines = new List<string>();
            var libraryIncludes = new List<NPath>();
            var linkItems = new List<LinkItem>();

            foreach (var library in program.Libraries.For(config))
            {
                switch (library)
                {
                    case NativeProgramAsLibrary asLibrary:
                        var libraryConfig = asLibrary.ConfigurationCustomizationCallback?.Invoke(config) ?? config;
                        var set = Setup(asLibrary.NativeProgram, libraryConfig, LibraryKindFor(asLibrary.BuildMode, toolChain), true);
                        libraryDefines.AddRange(set.PublicDefines);
                        libraryIncludes.AddRange(set.PublicIncludeDirectories);
                        linkItems.AddRange(set.LinkItems);
                        result.Deployables.AddRange(set.Deployables);
                        result.NeedsLoaderPath |= set.NeedsLoaderPath;
                        result.BundleObjects.AddRange(set.BundleObjects);
                        break;
                    case JavascriptLibrary js:
                        linkItems.Add(new LinkItem("--js-library " + ClangLikeCommandLine.Quote(js.Path), js.Path));
                        break;
                    case PrecompiledLibrary precompiled:
                        linkItems.Add(new LinkItem(ClangLikeCommandLine.Quote(precompiled.Path), precompiled.Path));
                        if (precompiled is MsvcDynamicLibrary dll)
                            result.Deployables.Add(new DeployableFile(dll.Path));
                        break;
                    case SystemLibrary system:
                        linkItems.Add(new LinkItem("-l" + system.Name, null));
                        break;
                    case SystemFramework framework:
                        linkItems.Add(new LinkItem("-framework " + framework.Name, null));
                        break;
                }
            }

            linkItems = linkItems.Distinct().ToList();
            result.Deployables = result.Deployables.Distinct().ToList();
            result.PublicDefines = program.PublicDefines.For(config).Concat(libraryDefines).Distinct().ToArray();
            result.PublicIncludeDirectories = program.PublicIncludeDirectories.For(config).Concat(libraryIncludes).Distinct().ToArray();
            var defines = program.Defines.For(config).Concat(result.PublicDefines).Distinct().ToArray();
            var includes = program.IncludeDirectories.For(config).Concat(result.PublicIncludeDirectories).Distinct().ToArray();

            var pchs = program.PerLanguagePchs.For(config);
            var madePchs = new Dictionary<Language, NPath>();
            result.ObjectFiles = SourcesFor(program, config).Select(source =>
                Compile(program, config, source, folder.Combine("obj"), defines, includes, pchs, madePchs)).ToArray();
            result.BundleObjects.InsertRange(0, result.ObjectFiles);
            var supportFiles = program.SupportFiles.For(config);

            // A library dependency with nothing to compile adds no binary; what it links is passed on.
            if (kind == OutputKind.Objects || (result.ObjectFiles.Length == 0 && asDependency && kind != OutputKind.Executable))
            {
                result.LinkItems = result.ObjectFiles.Select(o => new LinkItem(ClangLikeCommandLine.Quote(o), o)).Concat(linkItems).ToList();
                result.Deployables.AddRange(supportFiles);
            }
            else if (kind == OutputKind.StaticLibrary)
            {
                var archive = folder.Combine(WithExtension(program.Name, toolChain.StaticLibraryFormat.Extension));
                var staticSettings = program.StaticLinkerSettingsFor(config);
                var members = staticSettings.BundledStaticLibraryDependencies ? result.BundleObjects.Distinct().ToArray() : result.ObjectFiles;
                var (command, arguments) = ClangLikeCommandLine.ArchiveCommand(toolChain, staticSettings, members, archive);
                Backend.Current.AddShellCommandAction(new ShellCommandArgs
                {
                    Name = "Archive_" + ActionSuffix(config),
                    DisplayName = $"Archiving {archive.FileName}",
                    Command = command,
                    Arguments = { arguments },
                    Inputs = { members },
                    Outputs = { archive },
                });
                result.Built = new BuiltNativeProgram { MainBinary = archive, SupportFiles = supportFiles.Concat(result.Deployables).ToArray() };
                result.LinkItems = new[] { new LinkItem(ClangLikeCommandLine.Quote(archive), archive) }.Concat(linkItems).ToList();
                result.Deployables.AddRange(supportFiles);
            }
            else
            {
                var extension = kind == OutputKind.Executable ? toolChain.ExecutableFormat.Extension : toolChain.DynamicLibraryFormat.Extension;
                var binary = folder.Combine(WithExtension(program.Name, extension));
                var linkerSettings = program.DynamicLinkerSettingsFor(config);
                var outputs = new List<NPath> { binary };
                if (toolChain is EmscriptenToolchain && kind == OutputKind.Executable)
                {
                    // em++ writes the wasm module (and the preloaded files' package) beside the script.
                    outputs.Add(binary.ChangeExtension("wasm"));
                    if (linkerSettings is EmscriptenDynamicLinkerSettings { PreloadFiles.Length: > 0 })
                        outputs.Add(binary.ChangeExtension("data"));
                }

                var arguments = ClangLikeCommandLine.LinkArguments(config, kind, program.CompilerSettingsFor(config), linkerSettings, result.ObjectFiles, linkItems, result.NeedsLoaderPath, binary);
                Backend.Current.AddShellCommandAction(new ShellCommandArgs
                {
                    Name = "Link_" + ActionSuffix(config),
                    DisplayName = $"Linking {binary.FileName}",
                    Command = ClangLikeCommandLine.Quote(toolChain.Sdk.DynamicLinkerPath),
                    Arguments = { arguments },
                    Inputs = { result.ObjectFiles, linkItems.Where(i => i.File != null).Select(i => i.File) },
                    Outputs = { outputs },
                });

                var deployables = supportFiles.Concat(result.Deployables).Concat(outputs.Skip(1).Select(o => new DeployableFile(o))).ToArray();
                result.Built = kind == OutputKind.Executable
                    ? new BuiltNativeProgram { MainBinary = binary, SupportFiles = deployables }
                    : new DynamicLibrary { MainBinary = binary, SupportFiles = deployables };
                // Whoever links this dynamic library loads it from its own folder and deploys it there;
                // a GNU-style linker finds the dynamic libraries it needs in turn through -rpath-link.
                result.LinkItems = new List<LinkItem> { new LinkItem(ClangLikeCommandLine.Quote(binary), binary) };
                if (toolChain.Sdk is not XcodeSdk)
                    result.LinkItems.AddRange(linkItems.Where(i => i.Argument.TrimStart('\'').StartsWith("-Wl,-rpath-link,") || i.File != null && i.File.HasExtension(toolChain.DynamicLibraryFormat.Extension))
                        .Select(i => i.File == null ? i : new LinkItem(ClangLikeCommandLine.Quote("-Wl,-rpath-link," + i.File.Parent), null)).Distinct());
                result.Deployables = new List<IDeployable> { result.Built };
                result.BundleObjects = new List<NPath>();
                result.NeedsLoaderPath = true;
            }

            program.SetUpConfigurations[key] = result;
            return result;
        }

        static OutputKind LibraryKindFor(NativeProgramLibraryBuildMode mode, ToolChain toolChain) => mode switch
        {
            NativeProgramLibraryBuildMode.PreferShared or NativeProgramLibraryBuildMode.PackageAlways =>
                toolChain.SupportsDynamicLinking ? OutputKind.DynamicLibrary : OutputKind.StaticLibrary,
            NativeProgramLibraryBuildMode.Object or NativeProgramLibraryBuildMode.BagOfObjects => OutputKind.Objects,
            _ => OutputKind.StaticLibrary,
        };

        /// <summary>The compilable files among the sources; a folder stands for the compilable files below it.</summary>
        static NPath[] SourcesFor(NativeProgram program, NativeProgramConfiguration config) =>
            program.Sources.For(config)
                .SelectMany(s => s.DirectoryExists() ? s.Files(true).OrderBy(f => f.ToString(), StringComparer.Ordinal).ToArray() : new[] { s })
                .Where(f => f.HasExtension(CompilableExtensions))
                .Distinct()
                .ToArray();

        static Language LanguageOf(NPath file) => file.Extension switch
        {
            "c" => Language.C,
            "m" => Language.ObjectiveC,
            "mm" => Language.ObjectiveCpp,
            _ => Language.Cpp,
        };

        static NPath Compile(NativeProgram program, NativeProgramConfiguration config, NPath source, NPath objectFolder, string[] defines, NPath[] includes,
            Dictionary<Language, NPath> pchs, Dictionary<Language, NPath> precompiled)
        {
            var settings = program.CompilerSettingsFor(config, source);
            var language = settings.Language ?? LanguageOf(source);
            var hash = KnuthHash.Create();
            hash.Add(source.MakeAbsolute().ToString());
            var output = objectFolder.Combine($"{source.FileNameWithoutExtension}_{hash.GetStringValue(8)}.{config.ToolChain.CppCompiler.ObjectExtension}");

            NPath pch = null;
            if (pchs.TryGetValue(language, out var header) && !precompiled.TryGetValue(language, out pch))
            {
                // One precompiled header per language, made with the program's own settings.
                pch = precompiled[language] = objectFolder.Combine($"pch_{language switch { Language.C => "c", Language.ObjectiveC => "objc", Language.ObjectiveCpp => "objcpp", _ => "cpp" }}.pch");
                AddCompileAction(program, config, program.CompilerSettingsFor(config), language, defines, includes, null, header, pch, true);
            }

            AddCompileAction(program, config, settings, language, defines, includes, pch, source, output, false);
            return output;
        }

        static void AddCompileAction(NativeProgram program, NativeProgramConfiguration config, CompilerSettings settings, Language language, string[] defines, NPath[] includes,
            NPath pch, NPath source, NPath output, bool precompileHeader)
        {
            var exceptions = program.Exceptions.HasValueFor(config) ? program.Exceptions.For(config) : (bool?)null;
            var rtti = settings.RTTI ?? (program.RTTI.HasValueFor(config) ? program.RTTI.For(config) : (bool?)null);
            var sdk = config.ToolChain.Sdk;
            var compiler = language is Language.C or Language.ObjectiveC ? sdk.CCompilerPath : sdk.CppCompilerPath;
            Backend.Current.AddShellCommandAction(new ShellCommandArgs
            {
                Name = (precompileHeader ? "PCH_" : "C_") + ActionSuffix(config),
                DisplayName = $"Compiling {source.FileName}",
                Command = ClangLikeCommandLine.Quote(compiler),
                Arguments = { ClangLikeCommandLine.CompileArguments(config, settings, language, exceptions, rtti, defines, includes, pch, source, output, precompileHeader) },
                Inputs = { pch == null ? new[] { source } : new[] { source, pch } },
                Outputs = { output },
            });
        }
    }

    /// <summary>
    /// Writes clang-style command lines: clang and clang++ of a Linux toolchain (with --target and
    /// --sysroot), of the Android NDK and of Xcode, and em++/emcc of Emscripten (-s NAME=value
    /// settings, preloaded files). Paths and defines are quoted for the shell; custom flags are passed
    /// as written, since a flag string may hold several flags.
    /// </summary>
    public static class ClangLikeCommandLine
    {
        static readonly Regex ShellSafe = new Regex(@"^[A-Za-z0-9_@%+=:,./-]+$");

        public static string Quote(string argument) => ShellSafe.IsMatch(argument) ? argument : "'" + argument.Replace("'", "'\\''") + "'";

        public static string Quote(NPath path) => Quote(path.ToString());

        public static IEnumerable<string> TargetArguments(ToolChain toolChain)
        {
            switch (toolChain.Sdk)
            {
                case LinuxClangSdk linux:
                    if (linux.Target != null)
                        yield return "--target=" + linux.Target;
                    if (linux.SysRoot != null)
                        yield return Quote("--sysroot=" + linux.SysRoot);
                    break;
                case AndroidNdk ndk:
                    yield return "--target=" + ndk.Target;
                    yield return Quote("--sysroot=" + ndk.SysRoot);
                    break;
                case XcodeSdk xcode:
                    yield return "-arch";
                    yield return xcode.Architecture.IsX64 ? "x86_64" : xcode.Architecture.Name;
                    yield return "-isysroot";
                    yield return Quote(xcode.SysRoot);
                    if (toolChain is XcodeToolchain { MinOSVersion: not null } apple)
                        yield return (xcode.Platform is MacOSXPlatform ? "-mmacosx-version-min=" : xcode.TargetsSimulator ? "-mios-simulator-version-min=" : "-miphoneos-version-min=") + apple.MinOSVersion;
                    break;
            }
        }

        static string LanguageName(Language language, bool header) => language switch
        {
            Language.C => "c",
            Language.ObjectiveC => "objective-c",
            Language.ObjectiveCpp => "objective-c++",
            _ => "c++",
        } + (header ? "-header" : "");

        static string OptimizationFlag(OptimizationLevel level) => level switch
        {
            OptimizationLevel.O1 => "-O1",
            OptimizationLevel.O2 or OptimizationLevel.FromSpeed => "-O2",
            OptimizationLevel.O3 => "-O3",
            OptimizationLevel.FromSize => "-Os",
            _ => "-O0",
        };

        static string SanitizeFlag(ClangCompilerSettings clang) =>
            "-fsanitize=" + string.Join(",", clang.Sanitizers.Select(s => s.ToString().ToLowerInvariant()));

        public static List<string> CompileArguments(NativeProgramConfiguration config, CompilerSettings settings, Language language, bool? exceptions, bool? rtti,
            IEnumerable<string> defines, IEnumerable<NPath> includes, NPath pch, NPath source, NPath output, bool precompileHeader = false)
        {
            var toolChain = config.ToolChain;
            var cpp = language is Language.Cpp or Language.ObjectiveCpp;
            var args = new List<string>(TargetArguments(toolChain));
            if (precompileHeader || settings.Language != null)
                args.AddRange(new[] { "-x", LanguageName(language, precompileHeader) });
            args.Add("-c");
            if (cpp && settings.CppLanguageVersion is { } version)
                args.Add("-std=c++" + version.ToString().Substring(3));
            if (toolChain.SupportsDynamicLinking)
                args.Add("-fPIC");
            args.Add(OptimizationFlag(settings.OptimizationLevel));
            if (config.CodeGen == CodeGen.Debug)
                args.Add("-g");
            if (cpp && exceptions.HasValue)
                args.Add(exceptions.Value ? "-fexceptions" : "-fno-exceptions");
            if (cpp && rtti.HasValue)
                args.Add(rtti.Value ? "-frtti" : "-fno-rtti");
            if (settings.WarningsAsErrors)
                args.Add("-Werror");
            foreach (var warning in settings.WarningPolicies)
                args.Add(Quote((warning.Policy == WarningPolicy.Silent ? "-Wno-" : "-Werror=") + warning.Warning));
            if (settings.SIMD is { } simd and not SIMD.None && (toolChain.Architecture.IsX64 || toolChain.Architecture.IsX86))
                args.Add("-m" + simd.ToString().ToLowerInvariant().Replace('_', '.'));

            if (settings is GccLikeCompilerSettings gcc)
            {
                if (gcc.StrictOverflow == StrictOverflowOptimization.Ignore)
                    args.Add("-fno-strict-overflow");
                if (gcc.StrictAliasing == StrictAliasingOptimization.Ignore)
                    args.Add("-fno-strict-aliasing");
            }
            if (settings is ClangCompilerSettings clang)
            {
                if (clang.Sanitizers.Length > 0)
                    args.Add(SanitizeFlag(clang));
                if (clang.SanitizerAbortOnFirstError)
                    args.Add("-fno-sanitize-recover=all");
                if (clang.EmbedBitcode)
                    args.Add("-fembed-bitcode");
                if (clang.LinkTimeOptimization == true)
                    args.Add("-flto");
            }
            switch (settings)
            {
                case AndroidNdkCompilerSettings android:
                    if (toolChain.Architecture.IsArmv7)
                        args.Add(android.Thumb ? "-mthumb" : "-marm");
                    if (android.PacBti)
                        args.Add("-mbranch-protection=standard");
                    if (android.AndroidLinkTimeOptimization != AndroidLinkTimeOptimization.None)
                        args.Add(android.AndroidLinkTimeOptimization == AndroidLinkTimeOptimization.Thin ? "-flto=thin" : "-flto");
                    break;
                case EmscriptenCompilerSettings emscripten when emscripten.Multithreading == EmscriptenMultithreadingMode.Enabled:
                    args.Add("-pthread");
                    break;
                case XcodeClangCompilerSettings xcode when xcode.ObjcArc == true && language is Language.ObjectiveC or Language.ObjectiveCpp:
                    args.Add("-fobjc-arc");
                    break;
            }

            args.AddRange(defines.Concat(settings.Defines).Select(d => Quote("-D" + d)));
            args.AddRange(includes.Concat(settings.IncludeDirectories).Select(i => Quote("-I" + i)));
            if (pch != null)
                args.AddRange(new[] { "-include-pch", Quote(pch) });
            args.AddRange(settings.CustomFlags);
            args.AddRange(new[] { Quote(source), "-o", Quote(output) });
            return args;
        }

        public static List<string> LinkArguments(NativeProgramConfiguration config, OutputKind kind, CompilerSettings compilerSettings, DynamicLinkerSettings linker,
            IEnumerable<NPath> objects, IEnumerable<LinkItem> libraries, bool loadLibrariesFromOwnFolder, NPath output)
        {
            var toolChain = config.ToolChain;
            var args = new List<string>(TargetArguments(toolChain));
            if (kind == OutputKind.DynamicLibrary)
                args.Add("-shared");
            args.AddRange(objects.Select(Quote));
            args.AddRange(libraries.Select(l => l.Argument));
            if (loadLibrariesFromOwnFolder && toolChain.SupportsDynamicLinking)
                args.Add(Quote(toolChain.Sdk is XcodeSdk ? "-Wl,-rpath,@loader_path" : "-Wl,-rpath,$ORIGIN"));
            if (compilerSettings is ClangCompilerSettings clang)
            {
                if (clang.Sanitizers.Length > 0)
                    args.Add(SanitizeFlag(clang));
                if (clang.LinkTimeOptimization == true)
                    args.Add("-flto");
            }

            if (linker is LdDynamicLinkerSettings ld)
            {
                if (ld.DisableExecStack)
                    args.Add("-Wl,-z,noexecstack");
                if (ld.DynamicLibraryLoadPath != null)
                    args.Add(Quote("-Wl,-rpath," + ld.DynamicLibraryLoadPath));
            }
            switch (linker)
            {
                case AndroidNdkDynamicLinkerSettings android:
                    if (android.ExportAllDynamicSymbols)
                        args.Add("-Wl,--export-dynamic");
                    args.AddRange(android.WrappedSymbols.Select(s => Quote("-Wl,--wrap=" + s)));
                    break;
                case EmscriptenDynamicLinkerSettings emscripten:
                    if (emscripten.Multithreading == EmscriptenMultithreadingMode.Enabled)
                        args.Add("-pthread");
                    if (emscripten.ThreadProfiler)
                        args.Add("--threadprofiler");
                    if (emscripten.OptLevel != null)
                        args.Add("-O" + emscripten.OptLevel);
                    if (emscripten.DebugLevel != null)
                        args.Add("-g" + emscripten.DebugLevel);
                    foreach (var (name, value) in emscripten.EmscriptenSettings)
                        args.AddRange(new[] { "-s", Quote($"{name}={value}") });
                    foreach (var (file, mountPath) in emscripten.PreloadFiles)
                        args.AddRange(new[] { "--preload-file", Quote($"{file}@{mountPath}") });
                    break;
            }

            args.AddRange(linker.CustomFlags);
            // Programs linking a dynamic library record its file name, not the path it was built at.
            if (kind == OutputKind.DynamicLibrary && toolChain.Sdk is not XcodeSdk)
                args.Add(Quote("-Wl,-soname," + output.FileName));
            args.AddRange(new[] { "-o", Quote(output) });
            return args;
        }

        /// <summary>The archiver's command and arguments; the archive is made afresh so no stale members stay in it.</summary>
        public static (string Command, List<string> Arguments) ArchiveCommand(ToolChain toolChain, StaticLinkerSettings settings, IEnumerable<NPath> members, NPath archive)
        {
            var args = new List<string>(settings.CustomFlags);
            if (toolChain.Sdk is XcodeSdk)
                args.AddRange(new[] { "-static", "-o", Quote(archive) });
            else
                args.AddRange(new[] { "rcs", Quote(archive) });
            args.AddRange(members.Select(Quote));
            return ($"rm -f {Quote(archive)} && {Quote(toolChain.Sdk.StaticLinkerPath)}", args);
        }
    }
}
