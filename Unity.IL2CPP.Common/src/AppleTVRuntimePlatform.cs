using System;
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class AppleTVRuntimePlatform : RuntimePlatform
{
    public override string Name => "AppleTV";

    // AppleTV is too pervasively tied to UnityAotMacOS, just use that profile, it doesn't really matter because this platform is cross compiled
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotMacOS;

    /// <summary>
    /// Uses the iOS AOT2 profile and the MacOS AOT profile whatever the architecture; no
    /// AppleTV-specific profile is used.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => Profile.UnityAot2iOS;
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
