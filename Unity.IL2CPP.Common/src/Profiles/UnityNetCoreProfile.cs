using NiceIO;
using Unity.IL2CPP.Common;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Building
{
    /// <summary>
    /// A runtime profile on .NET 8 class libraries built for one platform and architecture and
    /// shipped as a distribution of their own. Names come from the prefixes and the two path names:
    /// "unityaot2-linux-x64" in folder "il2cpp-unityaot-linux-x64".
    /// </summary>
    public abstract class UnityNetCoreProfile : NetCoreSdkProfile
    {
        protected abstract string PlatformNameInPath { get; }
        protected abstract string ArchitectureNameInPath { get; }
        protected abstract string ProfileNamePrefix { get; }
        protected abstract string DirectoryNamePrefix { get; }

        public override string Name => $"{ProfileNamePrefix}-{PlatformNameInPath}-{ArchitectureNameInPath}";

        public string DirectoryName => $"{DirectoryNamePrefix}-{PlatformNameInPath}-{ArchitectureNameInPath}";

        /// <summary>
        /// The packaged distribution is placed in the root folder under its directory name.
        /// </summary>
        public virtual NPath DistributionRoot => CommonPaths.Il2CppRoot.Combine(DirectoryName);

        public override NPath ProfilePath => DistributionRoot.Combine("lib", Tfm);

        public override NetCoreInstall.NetCoreSdkInstallBase Install => NetCoreInstall.Net8;

        public override CompileTimeProfile ReferenceProfile => Profile.Net8Ref;

        /// <summary>
        /// Unlike the SDK profiles it derives from, it is compared with the plain .NET 8 profile.
        /// </summary>
        public override NetCoreSdkProfile NetCoreComparisonProfile => (NetCoreSdkProfile)Profile.Net8;
    }
}
