using System;
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class VisionOSRuntimePlatform : RuntimePlatform
{
    public override string Name => "VisionOS";

    // VisionOS is too pervasively tied to UnityAotMacOS, just use that profile, it doesn't really matter because this platform is cross compiled
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotMacOS;

    /// <summary>
    /// Architecture is ignored; VisionOS reuses the iOS AOT2 profile, as AppleTV does, and the
    /// MacOS AOT profile.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => Profile.UnityAot2iOS;
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
