/*
 * Tests how platform build logic is looked up by name and how it turns environment data into
 * toolchains, library paths and compiler settings. Each test builds a fresh EnvironmentData and
 * passes it to a platform's build logic. The baselib and intrinsics tests then apply that logic to
 * a new NativeProgram and read the result back for one configuration. The intrinsics tests get
 * their Linux configuration and temporary root from BuildLogicTests helpers.
 */
using System;
using System.Linq;
using Bee.Core;
using Bee.NativeProgramSupport;
using NiceIO;
using Unity.IL2CPP.Api;
using Unity.IL2CPP.Bee.BuildLogic;
using Unity.IL2CPP.Bee.BuildLogic.Android;
using Unity.IL2CPP.Bee.BuildLogic.iOS;
using Unity.IL2CPP.Bee.BuildLogic.Linux;
using Unity.IL2CPP.Bee.BuildLogic.MacOSX;
using Unity.IL2CPP.Bee.BuildLogic.WebGL;
using Xunit;

namespace Tests
{
    public class PlatformTests
    {
        [Theory]
        [InlineData("Linux", typeof(LinuxBuildLogic))]
        [InlineData("Android", typeof(AndroidBuildLogic))]
        [InlineData("iOS", typeof(iOSBuildLogic))]
        [InlineData("MacOSX", typeof(MacOSXBuildLogic))]
        [InlineData("WebGL", typeof(WebGLBuildLogic))]
        public void PlatformBuildLogicIsFoundByName(string name, Type expected)
        {
            Assert.IsType(expected, PlatformBuildLogic.GetPlatformBuildLogic(name));
        }

        /// <summary>
        /// The "winrt" row expects "UWP" in the message, so the lookup maps that name before it
        /// builds the type name "&lt;name&gt;BuildLogic". "Amiga" passes through unchanged.
        /// </summary>
        [Theory]
        [InlineData("winrt", "UWP")]
        [InlineData("Amiga", "Amiga")]
        public void UnknownPlatformNamesTheTypeItLookedFor(string name, string lookedFor)
        {
            var e = Assert.Throws<ArgumentException>(() => PlatformBuildLogic.GetPlatformBuildLogic(name, new EnvironmentData()));
            Assert.Equal($"Could not find BuildLogic type for \"{lookedFor}\". Expected to find type \"{lookedFor}BuildLogic\".", e.Message);
        }

        [Fact]
        public void LinuxTargetTriplePerArchitecture()
        {
            Assert.Equal("x86_64-unity-linux-gnu", LinuxBuildLogic.GetLLVMTargetFor(Architecture.x64));
            Assert.Equal("aarch64-unity-linux-gnu", LinuxBuildLogic.GetLLVMTargetFor(Architecture.Arm64));
            // Only x64 and Arm64 have a target triple here. x86 is refused with an
            // ArgumentException rather than given a default.
            Assert.Throws<ArgumentException>(() => LinuxBuildLogic.GetLLVMTargetFor(Architecture.x86));
        }

        /// <summary>
        /// Each row gives only one of the two paths, and the null one names what is missing.
        /// Assert.Throws&lt;Exception&gt; needs the thrown type to be exactly Exception, not a
        /// subclass.
        /// </summary>
        [Theory]
        [InlineData("llvm", null, "Unable to find an Linux Sysroot")]
        [InlineData(null, "sdk/x86_64-unity-linux-gnu/sysroot", "Unable to find an Linux Toolchain")]
        public void LinuxNeedsAToolchainAndASysroot(string toolchain, string sysroot, string message)
        {
            var e = Assert.Throws<Exception>(() => new LinuxBuildLogic(new EnvironmentData()).UserAvailableToolchainFor(Architecture.x64, toolchain, sysroot));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void LinuxToolchainUsesTheSysrootBelowTheGivenSdk()
        {
            // The sysroot argument is not used as given. "/t/sdk/any/sysroot" becomes
            // "/t/sdk/aarch64-unity-linux-gnu/sysroot": the directory two levels up is kept, then
            // the Arm64 triple and "sysroot" are added. The compiler is found at
            // "<toolchain>/bin/clang++".
            var sdk = (Bee.Toolchain.Linux.LinuxClangStevedoreSdk)new LinuxBuildLogic(new EnvironmentData()).UserAvailableToolchainFor(Architecture.Arm64, "/t/llvm", "/t/sdk/any/sysroot").Sdk;

            Assert.Equal(new NPath("/t/sdk/aarch64-unity-linux-gnu/sysroot"), sdk.SysRoot);
            Assert.Equal(new NPath("/t/llvm/bin/clang++"), sdk.CppCompilerPath);
            Assert.Equal("aarch64-unity-linux-gnu", sdk.Target);
        }

        [Fact]
        public void WebGLRefusesANonWasmArchitecture()
        {
            Assert.Throws<ArgumentException>(() => new WebGLBuildLogic(new EnvironmentData()).UserAvailableToolchainFor(Architecture.x64, null));
        }

        /// <summary>
        /// The folder name is built from the configuration, the platform, a simulator marker and
        /// the architecture. For example, arm64 on a device gives "release_ios_arm64" and x64 on
        /// the simulator gives "release_ios_sim_x64". armv7 gives plain "release_ios" with no
        /// architecture suffix.
        /// </summary>
        [Theory]
        [InlineData("arm64", false, "release_ios_arm64")]
        [InlineData("x64", true, "release_ios_sim_x64")]
        [InlineData("armv7", false, "release_ios")]
        public void IosBaselibFolderNamesTheSimulatorAndArchitecture(string architecture, bool simulator, string folder)
        {
            var environment = new EnvironmentData { Il2CppDistributionDirectory = "/dist" };
            var logic = new iOSBuildLogic(environment);
            var toolchain = logic.UserAvailableToolchainFor(BeeArchitectures.For(architecture), "/xcode", "/sdk", simulator);
            var config = new CompilationRequestConfiguration(new CompilationSettings { Configuration = BuildConfiguration.Release }, toolchain, new SettingsForConversionAndCompilation(), false);
            var program = new NativeProgram("p");

            logic.SetupBaseLib(program);

            // Assert.Single checks that SetupBaseLib adds exactly one library for this
            // configuration, and that it is a StaticLibrary.
            var baselib = Assert.IsType<StaticLibrary>(Assert.Single(program.Libraries.For(config)));
            Assert.Equal(new NPath($"/dist/build/baselib/{folder}/baselib.a"), baselib.Path);
        }

        /// <summary>
        /// In the first row, SSE2, AVX and SSE4_1 give SIMD.AVX and no extra flags. In the second
        /// row, AVX2 sets the SIMD level, while FMA, BMI1 and SERIALIZE each add their own -m flag.
        /// In the third row, POPCNT alone sets no SIMD level but still adds -mpopcnt.
        /// </summary>
        [Theory]
        [InlineData(new[] { IntrinsicsFeatureFlags.SSE2, IntrinsicsFeatureFlags.AVX, IntrinsicsFeatureFlags.SSE4_1 }, SIMD.AVX, new string[0])]
        [InlineData(new[] { IntrinsicsFeatureFlags.FMA, IntrinsicsFeatureFlags.AVX2, IntrinsicsFeatureFlags.BMI1, IntrinsicsFeatureFlags.SERIALIZE }, SIMD.AVX2, new[] { "-mfma", "-mbmi", "-mserialize" })]
        [InlineData(new[] { IntrinsicsFeatureFlags.POPCNT }, null, new[] { "-mpopcnt" })]
        public void IntrinsicsGiveTheSimdLevelAndFeatureFlags(IntrinsicsFeatureFlags[] features, SIMD? simd, string[] flags)
        {
            var root = BuildLogicTests.NewTempDirectory("platform");
            var environment = new EnvironmentData { UsingNewBcl = true, IntrinsicsFeatures = features, DotnetRuntimeFeatures = Unity.Api.Attributes.DotnetRuntimeFeatures.GlobalizationInvariant };
            var program = new NativeProgram("game");

            new LinuxBuildLogic(environment).ConfigureGeneratedCodeProgram(program);

            var settings = program.CompilerSettingsFor(BuildLogicTests.LinuxConfig(root, environment));
            Assert.Equal(simd, settings.SIMD);
            // "-fno-strict-float-cast-overflow" comes first, and the feature flags follow in the
            // order the row gives them.
            Assert.Equal(new[] { "-fno-strict-float-cast-overflow" }.Concat(flags), settings.CustomFlags);
        }

        [Fact]
        public void IntrinsicsOnlyApplyWithTheNewClassLibrary()
        {
            var root = BuildLogicTests.NewTempDirectory("platform");
            // With UsingNewBcl false, the AVX2 and FMA features are ignored. No SIMD level is set
            // and only the base float-cast flag stays.
            var environment = new EnvironmentData { UsingNewBcl = false, IntrinsicsFeatures = new[] { IntrinsicsFeatureFlags.AVX2, IntrinsicsFeatureFlags.FMA } };
            var program = new NativeProgram("game");

            new LinuxBuildLogic(environment).ConfigureGeneratedCodeProgram(program);

            var settings = program.CompilerSettingsFor(BuildLogicTests.LinuxConfig(root, environment));
            Assert.Null(settings.SIMD);
            Assert.Equal(new[] { "-fno-strict-float-cast-overflow" }, settings.CustomFlags);
        }
    }
}
