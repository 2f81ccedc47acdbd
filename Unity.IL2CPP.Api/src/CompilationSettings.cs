using System;
using System.Collections.Generic;
using System.Text;
using Unity.Api.Attributes;

namespace Unity.IL2CPP.Api
{
    /// <summary>
    /// The settings of one compiled configuration (CompilationRequestConfiguration carries them).
    /// The lists the build logic reads without a null check start empty.
    /// </summary>
    public sealed class CompilationSettings
    {
        /// <summary>
        /// The platform names the build logic to use ("{Platform}BuildLogic"), the architecture
        /// one of the names BeeArchitectures.For knows.
        /// </summary>
        [HelpDetails("The platform to build for")] public string Platform;
        [HelpDetails("The architecture to build for")] public string Architecture;
        [IsPath(PathKind.Directory)] [HelpDetails("The toolchain to build with, instead of the one found on this machine")] public string ToolChainPath;
        [IsPath(PathKind.Directory)] [HelpDetails("The sysroot to build against")] public string SysRootPath;
        [HelpDetails("Build for the simulator of the platform")] public bool TargetIsSimulator;

        [HelpDetails("The configuration to build")] public BuildConfiguration Configuration;
        /// <summary>
        /// Appended to the configuration's identifier, so two builds of one configuration with
        /// different settings do not share their object files.
        /// </summary>
        [HelpDetails("A name telling these settings apart from others of the same configuration")] public string Identifier;
        [HelpDetails("A flag passed to the C and C++ compiler")] public string[] CompilerFlags = Array.Empty<string>();
        [HelpDetails("Flags passed to the linker")] public string LinkerFlags;
        [IsPath(PathKind.File)] [HelpDetails("A file holding flags passed to the linker")] public string LinkerFlagsFile;
        [HelpDetails("Treat compiler warnings as errors")] public bool TreatWarningsAsErrors;
        /// <summary>
        /// Set by the compile driver from the output path, without the dot ("exe", "so", or empty).
        /// </summary>
        [HideFromHelp] public string OutputFileExtension;
        [HelpDetails("The path of the metadata folder relative to the program")] public string RelativeDataPath = "Data";
        [HelpDetails("Build a package that runs the tests")] public bool BuildPackageForTesting;
        [IsPath(PathKind.File)] [HelpDetails("A data file added to the test package")] public string[] TestPackageDataFiles = Array.Empty<string>();
        [HelpDetails("The port the debugger listens on")] public int DebuggerPort;
        [HelpDetails("Do not link the C runtime")] public bool DontLinkCrt;
        [HelpDetails("Embed LLVM bitcode")] public bool TargetBitcode;
        [HelpDetails("Enable ARM pointer authentication and branch target identification")] public bool EnableArmPacBti;
        /// <summary>
        /// Non-zero turns on the write barriers of the incremental collector.
        /// </summary>
        [HelpDetails("The time slice of the incremental garbage collector, in milliseconds")] public int IncrementalGCTimeSlice;
        [HelpDetails("An instruction set feature the generated code may use")] public IntrinsicsFeatureFlags[] IntrinsicsFeatures = Array.Empty<IntrinsicsFeatureFlags>();

        public EmscriptenCompilationSettings Emscripten = new EmscriptenCompilationSettings();

        /// <summary>
        /// Splits a flags string on white space outside double quotes; the quotes stay on the
        /// flag, e.g. `-L"a b" -lc` gives `-L"a b"` and `-lc`.
        /// </summary>
        public static string[] SplitFlags(string flags)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(flags))
                return result.ToArray();

            var current = new StringBuilder();
            var inQuotes = false;
            foreach (var c in flags)
            {
                if (c == '"')
                    inQuotes = !inQuotes;

                if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (current.Length > 0)
                        result.Add(current.ToString());
                    current.Clear();
                    continue;
                }

                current.Append(c);
            }

            if (current.Length > 0)
                result.Add(current.ToString());
            return result.ToArray();
        }
    }

    public sealed class EmscriptenCompilationSettings
    {
        /// <summary>
        /// Preloads the Data folder into the program's virtual file system.
        /// </summary>
        [HelpDetails("Embed the metadata in the Emscripten output")] public bool EmscriptenEmbedMetadata;
    }

    /// <summary>
    /// Debug comes first, so it is the default value of an unset field.
    /// </summary>
    public enum BuildConfiguration
    {
        Debug,
        FastDebug,
        Development,
        Release,
        ReleasePlus,
        ReleaseMinSize,
        MinSizeRel,
        ReleaseUBSanitized,
        AddressSanitizer,
        ThreadSanitizer,
        MemorySanitizer,
        UndefinedBehaviorSanitizer,
    }

    /// <summary>
    /// The SIMD levels come first in rising order up to AVX2 and the single features after it;
    /// PlatformBuildLogic compares the values against AVX2 to tell the two groups apart.
    /// </summary>
    [Flags]
    public enum IntrinsicsFeatureFlags
    {
        NoIntrinsics = 0,
        SSE = 1 << 0,
        SSE2 = 1 << 1,
        SSE3 = 1 << 2,
        SSSE3 = 1 << 3,
        SSE4_1 = 1 << 4,
        SSE4_2 = 1 << 5,
        AVX = 1 << 6,
        AVX2 = 1 << 7,
        AES_NI = 1 << 8,
        BMI1 = 1 << 9,
        BMI2 = 1 << 10,
        FMA = 1 << 11,
        LZCNT = 1 << 12,
        PCLMULQDQ = 1 << 13,
        POPCNT = 1 << 14,
        SERIALIZE = 1 << 15,
    }
}
