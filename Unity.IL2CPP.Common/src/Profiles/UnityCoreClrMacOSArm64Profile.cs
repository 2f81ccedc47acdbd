/*
 * Fixes the CoreCLR profile's path names to "osx" and "arm64".
 */
namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityCoreClrMacOSArm64Profile : UnityCoreClrProfile
    {
        protected override string PlatformNameInPath => "osx";
        protected override string ArchitectureNameInPath => "arm64";
    }
}
