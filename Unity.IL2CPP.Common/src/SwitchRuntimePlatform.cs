using System;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class SwitchRuntimePlatform : RuntimePlatform
{
    public override string Name => "Switch";

    // Switch is too pervasively tied to UnityAotLinux, just use that profile, it doesn't really matter because this platform is cross compiled
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotLinux;

    /// <summary>
    /// Only UnityAotProfile yields a value; this lookup throws NotImplementedException and the
    /// CoreCLR one NotSupportedException for every architecture.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => throw new NotImplementedException();
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
