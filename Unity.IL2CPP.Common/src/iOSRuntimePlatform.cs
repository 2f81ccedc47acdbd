using System;
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class iOSRuntimePlatform : RuntimePlatform
{
    public override string Name => "iOS";

    // iOS is too pervasively tied to UnityAotMacOS, just use that profile, it doesn't really matter because this platform is cross compiled
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotMacOS;

    /// <summary>
    /// The architecture is ignored; iOS, AppleTV and VisionOS all share this one profile.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => Profile.UnityAot2iOS;
    /// <summary>
    /// CoreCLR throws NotSupportedException for every architecture.
    /// </summary>
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
