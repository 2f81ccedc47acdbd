/*
 * Adds the settings Apple clang targets share on top of the clang-based build logic. It silences
 * two more warnings, adds Objective-C sources and the Foundation framework to libil2cpp, and adds
 * a Mach support source to the Mono debugger on x64. It also links iconv into the eglib debugger
 * library and adds two P/Invoke defines to generated code when the new class library is in use.
 * Each addition to the shared reusable programs is gated by ForMyPlatform, so other platforms'
 * configurations are left untouched.
 */
using System.Linq;
using Bee.NativeProgramSupport;
using Bee.Toolchain.Xcode;
using NiceIO;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public abstract class AppleClangBasedPlatformBuildLogic : ClangBasedPlatformBuildLogic
    {
        /// <summary>
        /// Extensions passed to Files so that the libil2cpp directory yields its .m and .mm
        /// sources, with the second argument set to true.
        /// </summary>
        static readonly string[] MM = { "m", "mm" };

        protected AppleClangBasedPlatformBuildLogic(EnvironmentData environmentData) : base(environmentData)
        {
        }

        public override WarningAndPolicy[] WarningPoliciesFor(CompilationRequestConfiguration config)
        {
            var extraPolicies = new[]
            {
                "unknown-warning-option", // We use the same list of warnings for every platform, so it's possible that on some we pass a warning that is not supported
                "undef-prefix", // iOS 10 SDK has a bug where they define UINT32_MAX as unsigned without a prefix
            }.Select(s => new WarningAndPolicy(s, WarningPolicy.Silent));

            // The base policies come first and the two silenced ones are appended, producing a new
            // array on each call.
            return base.WarningPoliciesFor(config).Concat(extraPolicies).ToArray();
        }

        public override void ConfigureReusableNativePrograms(ReusableNativePrograms reusableNativePrograms)
        {
            reusableNativePrograms.LibIL2CPP.Sources.Add(_ => ForMyPlatform(_), LibIL2CPPDirectory.Files(MM, true));
            reusableNativePrograms.LibIL2CPP.Libraries.Add(_ => ForMyPlatform(_), new SystemFramework("Foundation"));

            // This source is added only when both conditions hold: the configuration is for this
            // platform and the toolchain architecture is x64.
            reusableNativePrograms.MonoRuntimeDebugger.Sources.Add(_ => ForMyPlatform(_), npc => npc.ToolChain.Architecture.IsX64, (NPath)$"{MonoSourcesDirectory}/utils/mach-support-amd64.c");

            reusableNativePrograms.MonoEgLibRuntimeDebugger.Libraries.Add(
                _ => ForMyPlatform(_),
                new SystemLibrary("iconv"));
        }

        public override void ConfigureGeneratedCodeProgram(NativeProgram generatedCodeProgram)
        {
            // The defines are added only for the new class library, but the base configuration
            // below runs in either case.
            if (EnvironmentData.UsingNewBcl)
            {
                generatedCodeProgram.Defines.Add(
                    _ => ForMyPlatform(_),
                    new[]
                    {
                        "FORCE_PINVOKE_libSystem_Net_Security_Native_INTERNAL",
                        "FORCE_PINVOKE_libSystem_Security_Cryptography_Native_Apple_INTERNAL"
                    }
                );
            }

            base.ConfigureGeneratedCodeProgram(generatedCodeProgram);
        }
    }
}
