/*
 * A platform named Unsupported whose every runtime profile accessor throws
 * NotImplementedException, so only its name and the base class defaults can be read.
 */
using System;
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class UnsupportedRuntimePlatform : RuntimePlatform
{
    public override string Name => "Unsupported";

    public override RuntimeProfile UnityAotProfile => throw new NotImplementedException();
    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => throw new NotImplementedException();
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotImplementedException();
}
