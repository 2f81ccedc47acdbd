/*
 * Supplies the path names "android" and "x64" and an Android runtime platform for this unityaot2
 * profile.
 */
using NiceIO;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAot2AndroidX64Profile : UnityAot2Profile
    {
        protected override string PlatformNameInPath => "android";
        protected override string ArchitectureNameInPath => "x64";
        public override RuntimePlatform Platform { get; } = new AndroidRuntimePlatform();
    }
}
