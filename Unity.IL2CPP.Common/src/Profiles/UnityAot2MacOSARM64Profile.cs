/*
 * Supplies the path names "osx" and "arm64" and a macOS runtime platform for this unityaot2
 * profile.
 */
using NiceIO;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAot2MacOSARM64Profile : UnityAot2Profile
    {
        protected override string PlatformNameInPath => "osx";
        protected override string ArchitectureNameInPath => "arm64";
        public override RuntimePlatform Platform { get; } = new MacOSXRuntimePlatform();
    }
}
