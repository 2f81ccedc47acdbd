/*
 * Base of the Windows games family. It reports a lowercase baselib build target, runs on the host
 * machine, supports COM and reports Windows. It answers AOT2 and CoreCLR requests with fixed
 * profiles whatever architecture is passed. GameCore and its Xbox variants derive from it and
 * override some of these members.
 */
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class WindowsGamesRuntimePlatform : RuntimePlatform
{
    public override string Name => "WindowsGames";

    public override string BaselibBuildTarget => "windowsgames";

    public override RuntimeProfile UnityAotProfile => Profile.UnityAotWin32;

    public override RuntimeProfile UnityAot2Profile(Architecture architecture)
    {
        return Profile.UnityAot2GameCoreX64;
    }

    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture)
    {
        return Profile.UnityCoreClrWindows;
    }

    public override bool ExecutesOnHostMachine => true;

    public override bool SupportsCom => true;
    public override bool IsWindows => true;
}
