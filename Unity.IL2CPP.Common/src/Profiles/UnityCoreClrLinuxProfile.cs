/*
 * Fixes the CoreCLR profile's path names to "linux" and "x64".
 */
namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityCoreClrLinuxProfile : UnityCoreClrProfile
    {
        protected override string PlatformNameInPath => "linux";
        protected override string ArchitectureNameInPath => "x64";
    }
}
