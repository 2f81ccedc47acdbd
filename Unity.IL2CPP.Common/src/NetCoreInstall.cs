using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NiceIO;
using Unity.IL2CPP.Common;
using Unity.IL2CPP.Common.Profiles;

/// <summary>
/// The .NET versions the profiles know, looked up in the .NET install that runs this program. A
/// version that install lacks still has its paths and names, so its profiles report unavailable.
/// </summary>
public static class NetCoreInstall
{
    public static readonly NetCoreSdkInstallBase Net8 = new NetCoreSdkInstall80();

    /// <summary>
    /// The default: the version tools are built for unless a caller names another.
    /// </summary>
    public static NetCoreSdkInstallBase Current => Net8;

    public static IEnumerable<NetCoreSdkInstallBase> All => [Net8, NetCoreSdkInstall90.Create()];

    public abstract class NetCoreSdkInstallBase
    {
        public abstract int MajorVersion { get; }

        public abstract RuntimeProfile Profile { get; }

        public string TargetFramework => $"net{MajorVersion}.0";

        // The core library keeps the major version as its assembly version across patch releases.
        public string PrivateCoreLibAssemblyVersionString => $"{MajorVersion}.0.0.0";

        /// <summary>
        /// The two halves of the host's runtime identifier, such as "linux" and "x64".
        /// </summary>
        public string PlatformName => PlatformUtils.Pick(win: "win", linux: "linux", osx: "osx");

        public string Architecture => RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();

        /// <summary>
        /// The newest installed runtime of this major version, or "&lt;major&gt;.0.0" (which rolls
        /// forward to the newest patch) when none is installed.
        /// </summary>
        public string RuntimeVersion => NewestVersionIn(SharedRuntimesDirectory);

        public NPath ClassLibraryDirectory => SharedRuntimesDirectory.Combine(RuntimeVersion);

        public NPath ReferenceClassLibraryDirectory
        {
            get
            {
                var referencePacks = DotNetRoot.Combine("packs", "Microsoft.NETCore.App.Ref");
                return referencePacks.Combine(NewestVersionIn(referencePacks), "ref", TargetFramework);
            }
        }

        NPath SharedRuntimesDirectory => DotNetRoot.Combine("shared", "Microsoft.NETCore.App");

        // The running core library sits in <root>/shared/Microsoft.NETCore.App/<version>/.
        static NPath DotNetRoot => typeof(object).Assembly.Location.ToNPath().Parent.Parent.Parent.Parent;

        string NewestVersionIn(NPath directory)
        {
            var versions = directory.DirectoryExists()
                ? directory.Directories().Select(d => Version.TryParse(d.FileName, out var v) ? v : null).Where(v => v != null && v.Major == MajorVersion)
                : Enumerable.Empty<Version>();
            return versions.Max()?.ToString() ?? $"{MajorVersion}.0.0";
        }
    }

    public sealed class NetCoreSdkInstall80 : NetCoreSdkInstallBase
    {
        public override int MajorVersion => 8;
        public override RuntimeProfile Profile => Unity.IL2CPP.Common.Profiles.Profile.Net8;
    }

    public sealed class NetCoreSdkInstall90 : NetCoreSdkInstallBase
    {
        NetCoreSdkInstall90()
        {
        }

        public static NetCoreSdkInstall90 Create() => new();

        public override int MajorVersion => 9;
        public override RuntimeProfile Profile => Unity.IL2CPP.Common.Profiles.Profile.Net9;
    }
}
