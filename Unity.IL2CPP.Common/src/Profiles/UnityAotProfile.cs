/*
 * Holds the Mono-based AOT profile behaviour shared by the Win32, macOS and Linux variants, each
 * of which passes one Platform value to the constructor. That value sets both the display name,
 * such as "UnityAot-Linux", and the directory under the Mono profile root, such as
 * "unityaot-linux". References add the Mono.*.dll files found in that directory to the base set.
 * The il2cpp settings use the libil2cpp and icalls directories and exclude intrinsics/ and
 * icalls_monoaot/ from libil2cpp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    public abstract class UnityAotProfile : MonoRuntimeProfile
    {
        protected enum Platform
        {
            Win32,
            MacOS,
            Linux
        }

        readonly string _name;
        readonly UnityAotProfile.Platform _platform;

        public override string BaseName { get => "UnityAot"; }

        /// <summary>
        /// Name is built once here from BaseName and the platform descriptor. For Platform.Win32 it
        /// becomes "UnityAot-Win32".
        /// </summary>
        protected UnityAotProfile(Platform platform)
        {
            _platform = platform;
            _name = BaseName + "-" + PlatformDescriptorFor(platform);
        }

        public override string ShortName => BaseName;

        public override string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Maps the platform to a lowercase directory, so Platform.MacOS gives "unityaot-macos"
        /// under MonoInstall.RootProfileDirectory.
        /// </summary>
        public override NPath ProfilePath => MonoInstall.RootProfileDirectory.Combine("unityaot-" + PlatformDirectoryFor(_platform));

        public override IEnumerable<NPath> AllReferences => base.AllReferences.Concat(ProfilePath.Files("Mono.*.dll"));

        public override IEnumerable<string> AdditionalManagedDefines
        {
            get
            {
                yield return "NET45";
                yield return "UNITY_AOT";
            }
        }

        public override bool IsAotFriendly => true;

        public override string[] AdditionalNativeDefines => [];

        public override string ICallFileName => "libil2cpp.icalls";

        public override string LibIl2CppDirectoryName => "libil2cpp";

        public override string ICallDirectoryName => "icalls";

        /// <summary>
        /// This profile has no intrinsics directory, and intrinsics/ is also listed among the
        /// excluded libil2cpp paths below.
        /// </summary>
        public override string IntrinsicDirectoryName => throw new NotSupportedException();

        public override string[] ExcludedRelativeLibIl2CppPaths => ["intrinsics/", "icalls_monoaot/"];

        public override IEnumerable<NPath> AdditionalSystemCoreDllDependencies
        {
            get
            {
                yield break;
            }
        }

        /// <summary>
        /// Gives the capitalised form used in Name. A value outside the three cases throws
        /// NotImplementedException, which would surface from the constructor.
        /// </summary>
        static string PlatformDescriptorFor(Platform platform)
        {
            if (platform == Platform.Win32)
                return "Win32";
            if (platform == Platform.MacOS)
                return "MacOS";
            if (platform == Platform.Linux)
                return "Linux";

            throw new NotImplementedException($"Please add a platform descriptor for the UnityAot platform '{platform}'");
        }

        /// <summary>
        /// Gives the lowercase form used in ProfilePath. Each platform needs an entry here and in
        /// PlatformDescriptorFor.
        /// </summary>
        static string PlatformDirectoryFor(Platform platform)
        {
            if (platform == Platform.Win32)
                return "win32";
            if (platform == Platform.MacOS)
                return "macos";
            if (platform == Platform.Linux)
                return "linux";

            throw new NotImplementedException($"Please add a platform directory for the UnityAot platform '{platform}'");
        }
    }
}
