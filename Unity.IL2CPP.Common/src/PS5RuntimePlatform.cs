using System;
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class PS5RuntimePlatform : RuntimePlatform
{
    public override string Name => "PS5";

    // PS5 is too pervasively tied to UnityAotLinux, just use that profile, it doesn't really matter because this platform is cross compiled
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotLinux;

    /// <summary>
    /// Ignores the architecture and always returns the x64 profile.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => Profile.UnityAot2PS5X64;

    /// <summary>
    /// CoreCLR is not offered; this always throws NotSupportedException.
    /// </summary>
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
