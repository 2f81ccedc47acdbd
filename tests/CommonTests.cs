/*
 * Unit tests for the shared IL2CPP helpers, each building its own input. They cover profile lookup
 * by name, by an assembly's target framework, and by platform and architecture, along with profile
 * equality. They also cover inferring a tool's built assembly from its bin/Release output, nested
 * redirection of informational console output, the runtime config JSON, and where the NuGet
 * package cache lies. Tests that touch disk make their own temporary folder, and the test that
 * changes a process-wide environment variable puts it back afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Versioning;
using System.Text.Json;
using NiceIO;
using Unity.IL2CPP.Common;
using Unity.IL2CPP.Common.Profiles;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Gives each caller a new, uniquely named folder under the system temp folder, so tests
        /// never see each other's files.
        /// </summary>
        static NPath NewTempDirectory() => Directory.CreateTempSubdirectory("common-tests").FullName.ToNPath();

        [Theory]
        [InlineData("UNITYAOT-LINUX", typeof(UnityAotLinuxProfile))]
        [InlineData("unityaot2-linux-x64", typeof(UnityAot2LinuxX64Profile))]
        [InlineData("Net8.0", typeof(Net8Profile))]
        public void RuntimeProfileIsFoundByNameIgnoringCase(string name, Type expected)
        {
            Assert.IsType(expected, Profile.GetRuntimeProfile(name));
        }

        [Fact]
        public void UnknownProfileNameListsTheKnownOnes()
        {
            // An unknown name fails with a message that also lists the known names, checked here
            // in both their mixed-case and lowercase spellings.
            var e = Assert.Throws<ArgumentException>(() => Profile.GetRuntimeProfile("nosuchprofile"));
            Assert.Contains("Unknown runtime profile : nosuchprofile", e.Message);
            Assert.Contains("UnityAot-Linux", e.Message);
            Assert.Contains("unitycoreclr-windows-x64", e.Message);
            // Assert.Throws demands the exact type, so an empty compile-time profile name must
            // raise ArgumentNullException and not a plain ArgumentException.
            Assert.Throws<ArgumentNullException>(() => Profile.GetCompileTimeProfile(""));
        }

        /// <summary>
        /// Builds an in-memory, run-only assembly whose only custom attribute is a
        /// TargetFrameworkAttribute holding the given string, so the profile lookup reads exactly
        /// that value with no file on disk.
        /// </summary>
        static Assembly AssemblyTargeting(string frameworkName) => AssemblyBuilder.DefineDynamicAssembly(
            new AssemblyName("Targeting"), AssemblyBuilderAccess.Run,
            new[] { new CustomAttributeBuilder(typeof(TargetFrameworkAttribute).GetConstructor(new[] { typeof(string) }), new object[] { frameworkName }) });

        [Theory]
        [InlineData(".NETStandard,Version=v2.1", "netstandard2.1")]
        [InlineData(".NETFramework,Version=v4.7.1", "Net471Api")]
        [InlineData(".NETCoreApp,Version=v9.0", "net9.0")]
        public void ProfileComesFromTheAssemblysTargetFramework(string frameworkName, string expected)
        {
            // Maps each target framework to its profile name; for example .NETFramework v4.7.1
            // gives Net471Api, while .NETCoreApp v9.0 gives net9.0.
            Assert.Equal(expected, Profile.ProfileForTargetFrameworkOfAssembly(AssemblyTargeting(frameworkName)).Name);
        }

        [Theory]
        [InlineData(".NETFramework,Version=v4.8", "Unhandled .NET Framework version v4.8")]
        [InlineData(".NETStandard,Version=v1.6", "Unknown netstandard version v1.6")]
        [InlineData(".NETPortable,Version=v4.5", "Could determine target framework from value `.NETPortable,Version=v4.5`")]
        public void TargetFrameworksWithoutAProfileAreRefused(string frameworkName, string expected)
        {
            // Each framework family fails with its own message: an unlisted .NET Framework
            // version, an unlisted netstandard version, and a framework not recognised at all,
            // whose message quotes the raw attribute value in backticks.
            var e = Assert.Throws<ArgumentException>(() => Profile.ProfileForTargetFrameworkOfAssembly(AssemblyTargeting(frameworkName)));
            Assert.Equal(expected, e.Message);
        }

        [Fact]
        public void ProfileOfARealAssemblyNeedsAKnownDotNetVersion()
        {
            // This library is built for a .NET version that no profile covers.
            var e = Assert.Throws<ArgumentException>(() => Profile.ProfileForTargetFrameworkOfAssembly(typeof(Profile).Assembly));
            // The expected message names the major version of the runtime running the tests, so
            // this holds while the library targets the same major version it runs on.
            Assert.Equal($"Unhandled .NET version {Environment.Version.Major}", e.Message);
        }

        /// <summary>
        /// Rows of platform, architecture and the shared static profile that the platform must
        /// return; xUnit passes each row to the theory below.
        /// </summary>
        public static TheoryData<RuntimePlatform, Architecture, RuntimeProfile> ProfilesPerArchitecture => new()
        {
            { new WindowsDesktopRuntimePlatform(), new x86Architecture(), Profile.UnityAot2WindowsX86 },
            { new WindowsDesktopRuntimePlatform(), new ARM64Architecture(), Profile.UnityAot2WindowsARM64 },
            { new MacOSXRuntimePlatform(), new ARM64Architecture(), Profile.UnityAot2MacOSARM64 },
            { new AndroidRuntimePlatform(), new ARMv7Architecture(), Profile.UnityAot2AndroidArmv7 },
            { new LinuxRuntimePlatform(), new ARM64Architecture(), Profile.UnityAot2LinuxX64 },
            { new WebGLRuntimePlatform(), new EmscriptenJavaScriptArchitecture(), Profile.UnityAot2WebGL },
        };

        [Theory]
        [MemberData(nameof(ProfilesPerArchitecture))]
        public void PlatformGivesItsAot2ProfilePerArchitecture(RuntimePlatform platform, Architecture architecture, RuntimeProfile expected)
        {
            // Assert.Same needs the very instance held in Profile, not just an equal one, which
            // matters because profiles of one type already compare equal.
            Assert.Same(expected, platform.UnityAot2Profile(architecture));
        }

        [Fact]
        public void PlatformsRefuseArchitecturesTheyHaveNoProfileFor()
        {
            // Refusals differ by platform: the Windows desktop gives ArgumentException naming the
            // architecture, Android gives NotSupportedException whose message is only the
            // architecture name, and the CoreCLR lookups fail with NotImplementedException or
            // NotSupportedException.
            var desktop = Assert.Throws<ArgumentException>(() => new WindowsDesktopRuntimePlatform().UnityAot2Profile(new ARMv7Architecture()));
            Assert.Equal("Unhandled architecture ARMv7", desktop.Message);
            var android = Assert.Throws<NotSupportedException>(() => new AndroidRuntimePlatform().UnityAot2Profile(new x86Architecture()));
            Assert.Equal("x86", android.Message);
            Assert.Throws<NotImplementedException>(() => new WindowsDesktopRuntimePlatform().UnityCoreClrProfile(new ARM64Architecture()));
            Assert.Throws<NotSupportedException>(() => new iOSRuntimePlatform().UnityCoreClrProfile(new ARM64Architecture()));
        }

        [Fact]
        public void ProfilesAreEqualByTypeOnly()
        {
            // Lookup by type creates a new instance rather than handing back the static one, so
            // the checks below compare two distinct objects.
            var fresh = Profile.GetRuntimeProfile(typeof(UnityAotLinuxProfile));
            Assert.NotSame(Profile.UnityAotLinux, fresh);
            // Equality and hash code depend only on the profile's type, so a fresh
            // UnityAotLinuxProfile equals the static one, a different profile type does not, and
            // comparing with null gives false.
            Assert.True(fresh == Profile.UnityAotLinux);
            Assert.Equal(Profile.UnityAotLinux.GetHashCode(), fresh.GetHashCode());
            Assert.True(fresh != Profile.UnityAotMacOS);
            Assert.False(fresh.Equals(null));
        }

        [Fact]
        public void AssemblyPathIsInferredFromTheOnlyTfmFolderAndTheFilesThere()
        {
            // Lays out <temp>/Tool/bin/Release/net8.0 as the only target framework folder, holding
            // an empty Tool.dll.
            var project = NewTempDirectory().Combine("Tool");
            var tfmDir = project.Combine("bin", "Release", "net8.0");
            tfmDir.Combine("Tool.dll").WriteAllText("");
            Assert.Equal(tfmDir.Combine("Tool.dll"), AssemblyPathTools.GetAssemblyPath(project));

            // A native executable (no extension off Windows) is preferred over the .dll.
            tfmDir.Combine(OperatingSystem.IsWindows() ? "Tool.exe" : "Tool").WriteAllText("");
            // The same folder now yields Tool.exe on Windows and the extensionless Tool elsewhere.
            Assert.Equal(tfmDir.Combine(OperatingSystem.IsWindows() ? "Tool.exe" : "Tool"), AssemblyPathTools.GetAssemblyPath(project));

            // With several TFM folders the default one is taken.
            project.Combine("bin", "Release", "net9.0").EnsureDirectoryExists();
            // GetLibraryPath still returns the dll rather than the executable, and with net8.0 and
            // net9.0 both present it resolves into net8.0.
            Assert.Equal(tfmDir.Combine("Tool.dll"), AssemblyPathTools.GetLibraryPath(project));
        }

        /// <summary>
        /// Three failures: no target framework folder under bin/Release, two folders with net8.0
        /// absent, and a single net8.0 folder holding no file named after the project. StartsWith
        /// lets the messages continue with more detail.
        /// </summary>
        [Theory]
        [InlineData(new string[0], "Cannot infer TFM.  No TFM dirs existed")]
        [InlineData(new[] { "net9.0", "net10.0" }, "Cannot infer TFM for multi targeted projects")]
        [InlineData(new[] { "net8.0" }, "Could not determine the extension of Tool")]
        public void AssemblyPathInferenceFailsWhenTheBuildOutputIsAmbiguousOrMissing(string[] tfmFolders, string expected)
        {
            var project = NewTempDirectory().Combine("Tool");
            // bin/Release is created even when the case lists no folders, so the first case finds
            // that folder present but empty.
            project.Combine("bin", "Release").EnsureDirectoryExists();
            foreach (var tfm in tfmFolders)
                project.Combine("bin", "Release", tfm).EnsureDirectoryExists();

            var e = Assert.Throws<InvalidOperationException>(() => AssemblyPathTools.GetAssemblyPath(project));
            Assert.StartsWith(expected, e.Message);
        }

        [Fact]
        public void RedirectedInfoOutputIsRestoredOnDispose()
        {
            var before = ConsoleOutput.Info.Stdout;
            var outer = new StringWriter();
            var inner = new StringWriter();
            // Redirections nest: disposing the inner one restores the outer writers, and disposing
            // the outer one restores whatever was active before, captured here in before.
            using (ConsoleOutput.RedirectInfo(outer, TextWriter.Null))
            {
                using (ConsoleOutput.RedirectInfo(inner, TextWriter.Null))
                    ConsoleOutput.Info.WriteLine("inner {0}", 1);
                Assert.Same(outer, ConsoleOutput.Info.Stdout);
                ConsoleOutput.Info.WriteLine("outer");
            }

            Assert.Same(before, ConsoleOutput.Info.Stdout);
            Assert.Equal("inner 1" + Environment.NewLine, inner.ToString());
            Assert.Equal("outer" + Environment.NewLine, outer.ToString());
        }

        [Fact]
        public void RuntimeConfigIsWrittenBesideTheExecutableAsJson()
        {
            var executable = NewTempDirectory().Combine("tool.exe");
            // Writes tool.runtimeconfig.json into the executable's folder, naming it after the
            // executable without its .exe extension, with the framework moniker and the
            // Microsoft.NETCore.App version given.
            RuntimeConfig.GenerateRuntimeConfig(executable, "net8.0", "8.0.1");

            using var json = JsonDocument.Parse(executable.Parent.Combine("tool.runtimeconfig.json").ReadAllText());
            var options = json.RootElement.GetProperty("runtimeOptions");
            Assert.Equal("net8.0", options.GetProperty("tfm").GetString());
            Assert.Equal("Microsoft.NETCore.App", options.GetProperty("framework").GetProperty("name").GetString());
            Assert.Equal("8.0.1", options.GetProperty("framework").GetProperty("version").GetString());
        }

        [Theory]
        [InlineData("/custom/packages", "/custom/packages")]
        [InlineData("", null)]
        public void NuGetPackageCacheComesFromNugetPackagesElseHome(string nugetPackages, string expected)
        {
            // The variable is process-wide, so its previous value is saved here and restored in
            // finally even when an assertion fails.
            var previous = Environment.GetEnvironmentVariable("NUGET_PACKAGES");
            try
            {
                // An empty value clears the variable, so the second case expects the fallback
                // HOME/.nuget/packages worked out on the next line.
                Environment.SetEnvironmentVariable("NUGET_PACKAGES", nugetPackages);
                expected ??= Environment.GetEnvironmentVariable("HOME").ToNPath().Combine(".nuget", "packages");
                Assert.Equal(expected.ToNPath(), NuGetInstall.SystemPackageCache);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NUGET_PACKAGES", previous);
            }
        }
    }
}
