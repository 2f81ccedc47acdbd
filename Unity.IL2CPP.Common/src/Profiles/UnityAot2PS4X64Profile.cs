/*
 * Supplies the path names "ps4" and "x64" and a PS4 runtime platform for this unityaot2 profile.
 */
using NiceIO;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAot2PS4X64Profile : UnityAot2Profile
    {
        protected override string PlatformNameInPath => "ps4";
        protected override string ArchitectureNameInPath => "x64";
        public override RuntimePlatform Platform { get; } = new PS4RuntimePlatform();
    }
}
