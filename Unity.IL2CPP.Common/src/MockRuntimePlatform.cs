/*
 * A platform named Mock that answers every profile request with fixed Windows profiles and ignores
 * the architecture; it keeps the base class defaults for all flags.
 */
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class MockRuntimePlatform : RuntimePlatform
{
    public override string Name => "Mock";

    public override RuntimeProfile UnityAotProfile => Profile.UnityAotWin32;

    public override RuntimeProfile UnityAot2Profile(Architecture architecture)
    {
        return Profile.UnityAot2WindowsX64;
    }

    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture)
    {
        return Profile.UnityCoreClrWindows;
    }
}
