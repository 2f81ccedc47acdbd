/*
 * Describes the desktop macOS target and picks its runtime profiles by processor architecture. The
 * AOT2 and CoreCLR accessors each map x64 and ARM64 to their own profile. Any other architecture
 * throws ArgumentException, with the architecture in the message. The older AOT profile is a
 * single fixed value.
 */
using System;
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class MacOSXRuntimePlatform : RuntimePlatform
{
    public override string Name => "MacOSX";

    public override RuntimeProfile UnityAotProfile => Profile.UnityAotMacOS;

    public override RuntimeProfile UnityAot2Profile(Architecture architecture)
    {
        // The switch matches on the architecture object's runtime type, so a subclass of
        // x64Architecture would also take the x64 branch.
        return architecture switch
        {
            x64Architecture => Profile.UnityAot2MacOSX64,
            ARM64Architecture => Profile.UnityAot2MacOSARM64,
            _ => throw new ArgumentException($"Unhandled architecture {architecture}"),
        };
    }

    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture)
    {
        return architecture switch
        {
            x64Architecture => Profile.UnityCoreClrMacOSx64,
            ARM64Architecture => Profile.UnityCoreClrMacOSArm64,
            _ => throw new ArgumentException($"Unhandled architecture {architecture}"),
        };
    }

    public override bool IsDesktopPlatform => true;
    public override bool IsOSX => true;
}
