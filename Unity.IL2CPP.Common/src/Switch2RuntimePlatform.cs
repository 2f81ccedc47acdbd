using System;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class Switch2RuntimePlatform : RuntimePlatform
{
    public override string Name => "Switch2";

    // Switch2 is too pervasively tied to UnityAotLinux, just use that profile, it doesn't really matter because this platform is cross compiled
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotLinux;

    /// <summary>
    /// As with Switch, both lookups by architecture throw, so only the shared Linux AOT profile can
    /// be obtained.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => throw new NotImplementedException();
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
