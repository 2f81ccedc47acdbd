/*
 * Supplies the path names "android" and "arm32" and an Android runtime platform for this unityaot2
 * profile.
 */
using NiceIO;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAot2AndroidArmv7Profile : UnityAot2Profile
    {
        protected override string PlatformNameInPath => "android";
        protected override string ArchitectureNameInPath => "arm32";
        public override RuntimePlatform Platform { get; } = new AndroidRuntimePlatform();
    }
}
