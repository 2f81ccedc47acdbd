using System;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class QnxRuntimePlatform : RuntimePlatform
{
    public override string Name => "QNX";

    // QNX is too pervasively tied to UnityAotLinux, just use that profile, it doesn't really matter because this platform is cross compiled
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotLinux;

    /// <summary>
    /// Both architecture-based lookups throw; only the shared Linux AOT profile is available for
    /// this cross-compiled platform.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => throw new NotImplementedException();

    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
