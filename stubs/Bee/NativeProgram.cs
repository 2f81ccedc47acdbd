// Stand-in for the build system's front end (outside code), namespace Bee.NativeProgramSupport: the
// native-program model (sources, defines, include folders, libraries, settings per configuration),
// its configurations, libraries, built results and app packages, and the compiler and linker
// settings records whose With… methods the build logic chains.
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Core;
using NiceIO;

namespace Bee.NativeProgramSupport
{
    public enum CodeGen { Debug, Release, Master, Profiling }

    /// <summary>Cpp and CPlusPlus are two names for one value.</summary>
    public enum Language { C, Cpp, CPlusPlus = Cpp, ObjectiveC, ObjectiveCpp }

    public enum SIMD { None, SSE, SSE2, SSE3, SSSE3, SSE4_1, SSE4_2, AVX, AVX2 }

    public enum OptimizationLevel { Disabled, O1, O2, O3, FromSpeed, FromSize }

    public enum StdLib { Automatic }

    public enum CppLanguageVersion { Cpp17 }

    public enum WarningPolicy { Silent, AsError }

    public record WarningAndPolicy(string Warning, WarningPolicy Policy);

    public enum NativeProgramLibraryBuildMode { PreferShared, PreferStatic, Static, Object, BagOfObjects, PackageAlways, PrebuildAlways }

    public class NativeProgramConfiguration
    {
        /// <summary>
        /// The lump flag is ignored in this stub, so no configuration records whether its sources
        /// are lumped together; Bee keeps it as the configuration's Lump setting.
        /// </summary>
        public NativeProgramConfiguration(CodeGen codeGen, ToolChain toolChain, bool lump)
        {
            CodeGen = codeGen;
            ToolChain = toolChain;
        }

        public CodeGen CodeGen { get; private set; }
        public CodeGen Config => CodeGen;
        public ToolChain ToolChain { get; }
        public Platform Platform => ToolChain.Platform;
        public string PlatformName => ToolChain.LegacyPlatformIdentifier;
        public virtual string Identifier => $"{ToolChain.LegacyPlatformIdentifier}_{CodeGen.ToString().ToLowerInvariant()}";

        /// <summary>A copy (of the same class) with another code generation.</summary>
        public NativeProgramConfiguration WithCodeGen(CodeGen codeGen)
        {
            var copy = (NativeProgramConfiguration)MemberwiseClone();
            copy.CodeGen = codeGen;
            return copy;
        }
    }

    public partial class NativeProgram
    {
        public NativeProgram(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public CollectionWithConditions<NPath, NativeProgramConfiguration> Sources { get; } = new();
        public CollectionWithConditions<NPath, NativeProgramConfiguration> NonLumpableFiles { get; } = new();
        public CollectionWithConditions<NPath, NativeProgramConfiguration> IncludeDirectories { get; } = new();
        public CollectionWithConditions<NPath, NativeProgramConfiguration> PublicIncludeDirectories { get; } = new();
        public CollectionWithConditions<string, NativeProgramConfiguration> Defines { get; } = new();
        public CollectionWithConditions<string, NativeProgramConfiguration> PublicDefines { get; } = new();
        public CollectionWithConditions<ILibrary, NativeProgramConfiguration> Libraries { get; } = new();
        public CollectionWithConditions<IDeployable, NativeProgramConfiguration> SupportFiles { get; } = new();
        public ValueWithConditions<bool, NativeProgramConfiguration> Exceptions { get; } = new();
        public ValueWithConditions<bool, NativeProgramConfiguration> RTTI { get; } = new();
        public ValueWithConditions<bool, NativeProgramConfiguration> SupportLeafInputCaching { get; } = new();
        public KeyedValueWithConditions<Language, NPath, NativeProgramConfiguration> PerLanguagePchs { get; } = new();

        public List<Customization> CompilerCustomizations { get; } = new();
        public List<Customization> DynamicLinkerCustomizations { get; } = new();
        public List<Customization> StaticLinkerCustomizations { get; } = new();

        public ICustomizationFor<CompilerSettings> CompilerSettings() => new CustomizationList<CompilerSettings>(CompilerCustomizations);
        public ICustomizationFor<DynamicLinkerSettings> DynamicLinkerSettings() => new CustomizationList<DynamicLinkerSettings>(DynamicLinkerCustomizations);
        public ICustomizationFor<StaticLinkerSettings> StaticLinkerSettings() => new CustomizationList<StaticLinkerSettings>(StaticLinkerCustomizations);

        /// <summary>The toolchain's compiler settings with this program's changes for the configuration (and file) applied, in order.</summary>
        public CompilerSettings CompilerSettingsFor(NativeProgramConfiguration config, NPath file = null) =>
            Customization.ApplyAll(CompilerCustomizations, config.ToolChain.CppCompiler.DefaultSettings, config, file);

        public DynamicLinkerSettings DynamicLinkerSettingsFor(NativeProgramConfiguration config) =>
            Customization.ApplyAll(DynamicLinkerCustomizations, config.ToolChain.DefaultDynamicLinkerSettings, config);

        public StaticLinkerSettings StaticLinkerSettingsFor(NativeProgramConfiguration config) =>
            Customization.ApplyAll(StaticLinkerCustomizations, config.ToolChain.DefaultStaticLinkerSettings, config);
    }

    public interface ILibrary { }

    public abstract class PrecompiledLibrary : ILibrary
    {
        protected PrecompiledLibrary(NPath path) { Path = path; }
        public NPath Path { get; }
    }

    public class StaticLibrary : PrecompiledLibrary
    {
        public StaticLibrary(DeployableFile file) : base(file.Path) { }
    }

    /// <summary>A prebuilt DLL, deployed beside the program; the program database is not used here.</summary>
    public class MsvcDynamicLibrary : PrecompiledLibrary
    {
        public MsvcDynamicLibrary(NPath dll, NPath pdb) : base(dll) { }
    }

    /// <summary>A JavaScript file the Emscripten linker takes with --js-library.</summary>
    public class JavascriptLibrary : PrecompiledLibrary
    {
        public JavascriptLibrary(NPath path) : base(path) { }
    }

    public class SystemLibrary : ILibrary
    {
        public SystemLibrary(string name) { Name = name; }
        public string Name { get; }
    }

    public class SystemFramework : ILibrary
    {
        public SystemFramework(string name) { Name = name; }
        public string Name { get; }
    }

    public class NativeProgramAsLibrary : ILibrary
    {
        public NativeProgramAsLibrary(NativeProgram program) { NativeProgram = program; }
        public NativeProgram NativeProgram { get; }
        public NativeProgramLibraryBuildMode BuildMode { get; set; }
        /// <summary>Changes the configuration the library is built in (for example always Debug).</summary>
        public Func<NativeProgramConfiguration, NativeProgramConfiguration> ConfigurationCustomizationCallback { get; set; }
    }

    /// <summary>What building a native program gives: the main binary, files that go with it, and its symbols.</summary>
    public record BuiltNativeProgram : IDeployable
    {
        public NPath MainBinary { get; init; }
        public NPath Path => MainBinary;
        public IEnumerable<IDeployable> SupportFiles { get; init; } = Array.Empty<IDeployable>();
        public DeployablesCollection<IDeployable> Symbols { get; set; } = new DeployablesCollection<IDeployable>();

        public IEnumerable<NPath> Paths => new[] { MainBinary }.Concat(SupportFiles.SelectMany(s => s.Paths));

        /// <summary>Copies the binary and its support files into the folder; the result names the copies.</summary>
        public virtual BuiltNativeProgram DeployTo(NPath targetDirectory)
        {
            var binary = new DeployableFile(MainBinary).DeployTo(targetDirectory);
            return this with { MainBinary = binary.Path, SupportFiles = SupportFiles.Select(s => s.DeployTo(targetDirectory)).ToArray() };
        }

        IDeployable IDeployable.DeployTo(NPath targetDirectory) => DeployTo(targetDirectory);
    }

    public record DynamicLibrary : BuiltNativeProgram;

    public class AppPackageFormat
    {
    }

    public abstract class AppPackageConfiguration { }

    public class NativeAppPackageConfiguration : AppPackageConfiguration
    {
        public NativeAppPackageConfiguration(NativeProgramConfiguration config, AppPackageFormat format)
        {
            NativeProgramConfiguration = config;
        }

        public NativeProgramConfiguration NativeProgramConfiguration { get; }
    }

    public class AppPackageConfigurationWithSpecificArchitecture
    {
        /// <summary>
        /// Nothing in this stub sets this property, so it is always null and a condition that reads
        /// it gets null; in Bee it names the package configuration being built.
        /// </summary>
        public AppPackageConfiguration AppPackageConfiguration { get; }
    }

    public record AppManifestSettings;

    /// <summary>Changes to a package's manifest, each for the package configurations its condition holds for.</summary>
    public class ManifestSettingsCustomizations
    {
        // No app package is built here, so the changes are never applied.
        public void Add(Func<AppPackageConfigurationWithSpecificArchitecture, bool> condition, Func<AppManifestSettings, AppManifestSettings> change) { }
    }

    public class AppPackage
    {
        public CollectionWithConditions<IDeployable, AppPackageConfiguration> DataFiles { get; } = new();
        public ManifestSettingsCustomizations ManifestSettings { get; } = new();
    }

    public abstract record CompilerSettings
    {
        public OptimizationLevel OptimizationLevel { get; init; }
        public string[] CustomFlags { get; init; } = Array.Empty<string>();
        public WarningAndPolicy[] WarningPolicies { get; init; } = Array.Empty<WarningAndPolicy>();
        public bool WarningsAsErrors { get; init; }
        public SIMD? SIMD { get; init; }
        public bool? RTTI { get; init; }
        public Language? Language { get; init; }
        public CppLanguageVersion? CppLanguageVersion { get; init; }
        public string[] Defines { get; init; } = Array.Empty<string>();
        public NPath[] IncludeDirectories { get; init; } = Array.Empty<NPath>();
    }

    public static class CompilerSettingsExtensions
    {
        static T With<T>(T s, Func<CompilerSettings, CompilerSettings> change) where T : CompilerSettings => (T)change(s);

        public static T WithOptimizationLevel<T>(this T s, OptimizationLevel level) where T : CompilerSettings => With(s, c => c with { OptimizationLevel = level });
        /// <summary>Custom flags add up, in the order given.</summary>
        public static T WithCustomFlags<T>(this T s, params string[] flags) where T : CompilerSettings => With(s, c => c with { CustomFlags = c.CustomFlags.Concat(flags).ToArray() });
        public static T WithWarningPolicies<T>(this T s, WarningAndPolicy[] policies) where T : CompilerSettings => With(s, c => c with { WarningPolicies = policies });
        public static T WithWarningsAsErrors<T>(this T s, bool value) where T : CompilerSettings => With(s, c => c with { WarningsAsErrors = value });
        public static T WithSSE<T>(this T s, SIMD simd) where T : CompilerSettings => With(s, c => c with { SIMD = simd });
        public static T WithRTTI<T>(this T s, bool value) where T : CompilerSettings => With(s, c => c with { RTTI = value });
        public static T WithLanguage<T>(this T s, Language language) where T : CompilerSettings => With(s, c => c with { Language = language });
        public static T WithCppLanguageVersion<T>(this T s, CppLanguageVersion version) where T : CompilerSettings => With(s, c => c with { CppLanguageVersion = version });
        public static T WithDefines<T>(this T s, string[] defines) where T : CompilerSettings => With(s, c => c with { Defines = c.Defines.Concat(defines).ToArray() });
        public static T WithIncludeDirectories<T>(this T s, params NPath[] directories) where T : CompilerSettings => With(s, c => c with { IncludeDirectories = c.IncludeDirectories.Concat(directories).ToArray() });
    }

    public abstract record LinkerSettings
    {
        public string[] CustomFlags { get; init; } = Array.Empty<string>();
    }

    public record DynamicLinkerSettings : LinkerSettings;

    public record StaticLinkerSettings : LinkerSettings
    {
        /// <summary>Put the objects of the static libraries this one depends on into it too.</summary>
        public bool BundledStaticLibraryDependencies { get; init; }
    }

    public static class LinkerSettingsExtensions
    {
        public static T WithCustomFlags<T>(this T s, params string[] flags) where T : LinkerSettings => (T)((LinkerSettings)s with { CustomFlags = s.CustomFlags.Concat(flags).ToArray() });
        public static StaticLinkerSettings WithBundledStaticLibraryDependencies(this StaticLinkerSettings s, bool value) => s with { BundledStaticLibraryDependencies = value };
    }
}
