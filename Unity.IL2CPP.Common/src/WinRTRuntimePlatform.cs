/*
 * Describes WinRT. It reuses the Win32 AOT profile, throws NotImplementedException for AOT2 and
 * NotSupportedException for CoreCLR, and reports both COM support and Windows.
 */
using System;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class WinRTRuntimePlatform : RuntimePlatform
{
    public override string Name => "WinRT";

    public override RuntimeProfile UnityAotProfile => Profile.UnityAotWin32;

    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => throw new NotImplementedException();
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool SupportsCom => true;

    public override bool IsWindows => true;
}
