/*
 * Fixes the CoreCLR profile's path names to "osx" and "x64".
 */
namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityCoreClrMacOSx64Profile : UnityCoreClrProfile
    {
        protected override string PlatformNameInPath => "osx";
        protected override string ArchitectureNameInPath => "x64";
    }
}
