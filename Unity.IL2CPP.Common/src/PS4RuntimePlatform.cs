using System;
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class PS4RuntimePlatform : RuntimePlatform
{
    public override string Name => "PS4";

    // PS4 is too pervasively tied to UnityAotLinux, just use that profile, it doesn't really matter because this platform is cross compiled
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotLinux;

    /// <summary>
    /// The architecture is ignored, so every architecture gets the x64 profile.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => Profile.UnityAot2PS4X64;
    /// <summary>
    /// Requests for CoreCLR always throw NotSupportedException.
    /// </summary>
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
