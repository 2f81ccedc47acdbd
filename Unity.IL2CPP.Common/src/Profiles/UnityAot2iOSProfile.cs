/*
 * Supplies the path names "ios" and "arm64" and an iOS runtime platform for this unityaot2
 * profile.
 */
using NiceIO;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAot2iOSProfile : UnityAot2Profile
    {
        protected override string PlatformNameInPath => "ios";
        protected override string ArchitectureNameInPath => "arm64";
        public override RuntimePlatform Platform { get; } = new iOSRuntimePlatform();
    }
}
