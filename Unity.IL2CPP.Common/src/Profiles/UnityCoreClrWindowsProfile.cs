/*
 * Fixes the CoreCLR profile's path names to "windows" and "x64".
 */
namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityCoreClrWindowsProfile : UnityCoreClrProfile
    {
        protected override string PlatformNameInPath => "windows";
        protected override string ArchitectureNameInPath => "x64";
    }
}
