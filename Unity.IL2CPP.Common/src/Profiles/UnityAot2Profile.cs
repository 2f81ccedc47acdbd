using System.Runtime.InteropServices;
using NiceIO;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    /// <summary>
    /// Shared base for the per-platform AOT2 profiles. The native defines, icall settings and
    /// exclusions apply to all of them.
    /// </summary>
    public abstract class UnityAot2Profile : UnityNetCoreProfile
    {
        public override string ShortName => "Aot2";
        public override string BaseName => "UnityAot2";

        public abstract RuntimePlatform Platform { get; }
        protected override string ProfileNamePrefix => "unityaot2";
        protected override string DirectoryNamePrefix => "il2cpp-unityaot";

        // Initially IL2CPP will support the distribution of its build prerequisites via
        // the existing method - that is by using a published S3 key that describes specific
        // il2cpp-unityaot build prerequisites, which gets placed into the Editor/Data/il2cpp
        // folder. This is what we call the 'packaged' distribution of IL2CPP.
        //
        // In some cases, for example when IL2CPP is being iterating upon locally, it is
        // desirable to have those build prerequisites found in the `Artifacts` directory of
        // the IL2CPP repository itself. This eliminates the step of uploading particular
        // versions of these prerequisites that need to be tested.
        //
        // This distribution type is that we call the 'local artifacts' distribution of
        // IL2CPP.
        //
        // In this repository, the local artifacts distribution is 'turned on' by introducing
        // a directory into the repository, in the Artifacts directory, that has the name
        // of the particular platform-architecture combination as defined in the associated
        // NetCoreInstall object, in this case net8.0-aot-win-x64.
        public override NPath DistributionRoot
        {
            get
            {
                // A local folder named Artifacts/<prefix>/<DirectoryName> takes precedence over
                // the packaged location whenever it exists.
                var localArtifactsPath = CommonPaths.Artifacts.Combine(ProfileNamePrefix, DirectoryName);
                if (localArtifactsPath.DirectoryExists())
                    return localArtifactsPath;

                return base.DistributionRoot;
            }
        }

        public override string[] AdditionalNativeDefines => ["MONO_NET8_BCL=1"];
        public override string ICallFileName => "libil2cpp.mono-net8.icalls";
        public override string LibIl2CppDirectoryName => "libil2cpp";
        public override string ICallDirectoryName => "icalls_monoaot";
        public override string IntrinsicDirectoryName => "intrinsics";
        /// <summary>
        /// These paths are relative to the libil2cpp folder. A trailing slash marks a folder.
        /// </summary>
        public override string[] ExcludedRelativeLibIl2CppPaths => [$"mono/", "mono/ThreadPool/", "mono/MonoPosixHelper.cpp", "vm/ThreadPoolMs.cpp", "icalls/", "os/ClassLibraryPAL/"];
        /// <summary>
        /// Every AOT2 platform maps to the one shared agnostic profile.
        /// </summary>
        public override ProfileBase PlatformAgnostic => Profile.UnityAot2PlatformAgnostic;
    }
}
