/*
 * Supplies the path names "win" and "x86" and a Windows desktop runtime platform for this
 * unityaot2 profile.
 */
using NiceIO;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAot2WindowsX86Profile : UnityAot2Profile
    {
        protected override string PlatformNameInPath => "win";
        protected override string ArchitectureNameInPath => "x86";
        public override RuntimePlatform Platform { get; } = new WindowsDesktopRuntimePlatform();
    }
}
