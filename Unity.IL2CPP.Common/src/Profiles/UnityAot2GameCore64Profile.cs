/*
 * Supplies the path names "gamecore" and "x64" and a GameCore runtime platform for this unityaot2
 * profile.
 */
using NiceIO;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAot2GameCore64Profile : UnityAot2Profile
    {
        protected override string PlatformNameInPath => "gamecore";
        protected override string ArchitectureNameInPath => "x64";
        public override RuntimePlatform Platform { get; } = new GameCoreRuntimePlatform();
    }
}
