using System;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class EmbeddedLinuxRuntimePlatform : RuntimePlatform
{
    public override string Name => "EmbeddedLinux";

    // EmbeddedLinux is too pervasively tied to UnityAotLinux, just use that profile, it wont be called
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotLinux;

    /// <summary>
    /// Neither lookup by architecture returns a value, and ExecutesOnHostMachine is false, so
    /// output from this platform is not run on the build host.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => throw new NotImplementedException();

    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;

    public override bool IsLinux => true;
}
