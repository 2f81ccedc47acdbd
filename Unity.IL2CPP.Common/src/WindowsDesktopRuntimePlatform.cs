/*
 * Describes desktop Windows and picks its profiles by the architecture's runtime type. AOT2 covers
 * x64, x86 and ARM64, while CoreCLR covers only x64. Any architecture that is not matched throws
 * ArgumentException. The platform reports itself as desktop, Windows and COM-capable.
 */
using System;
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class WindowsDesktopRuntimePlatform : RuntimePlatform
{
    public override string Name => "WindowsDesktop";

    public override RuntimeProfile UnityAotProfile => Profile.UnityAotWin32;

    public override RuntimeProfile UnityAot2Profile(Architecture architecture)
    {
        return architecture switch
        {
            x64Architecture => Profile.UnityAot2WindowsX64,
            x86Architecture => Profile.UnityAot2WindowsX86,
            ARM64Architecture => Profile.UnityAot2WindowsARM64,
            _ => throw new ArgumentException($"Unhandled architecture {architecture}"),
        };
    }

    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture)
    {
        // ARM64 ends in NotImplementedException rather than the ArgumentException used for other
        // unmatched architectures, so a caller that catches only ArgumentException will not catch
        // it.
        return architecture switch
        {
            x64Architecture => Profile.UnityCoreClrWindows,
            ARM64Architecture => throw new NotImplementedException(),
            _ => throw new ArgumentException($"Unhandled architecture {architecture}"),
        };
    }

    public override bool IsDesktopPlatform => true;

    public override bool IsWindows => true;

    public override bool SupportsCom => true;
}
