using System;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class WebGLRuntimePlatform : RuntimePlatform
{
    public override string Name => "WebGL";

    // WebGL is too pervasively tied to UnityAotLinux and because we never execute the binary this doesn't really matter, just use that profile
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotLinux;

    /// <summary>
    /// Ignores the architecture; every one gets the WebGL profile.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => Profile.UnityAot2WebGL;

    /// <summary>
    /// Any request for a CoreCLR profile throws NotSupportedException.
    /// </summary>
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
