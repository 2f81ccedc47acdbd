using System;
using Unity.IL2CPP.Utilities;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class AndroidRuntimePlatform : RuntimePlatform
{
    public override string Name => "Android";

    // Android is too pervasively tied to UnityAotLinux, just use that profile, it doesn't really matter because this platform is cross compiled
    public override RuntimeProfile UnityAotProfile => Profile.UnityAotLinux;

    /// <summary>
    /// ARM64, ARMv7 and x64 each have a profile. Others throw NotSupportedException carrying only
    /// the architecture name, unlike the desktop platforms' ArgumentException, so catch sites must
    /// handle both types.
    /// </summary>
    public override RuntimeProfile UnityAot2Profile(Architecture architecture)
    {
        return architecture switch
        {
            ARM64Architecture => Profile.UnityAot2AndroidArm64,
            ARMv7Architecture => Profile.UnityAot2AndroidArmv7,
            x64Architecture => Profile.UnityAot2AndroidX64,
            _ => throw new NotSupportedException(architecture.Name),
        };
    }
    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => throw new NotSupportedException();

    public override bool ExecutesOnHostMachine => false;
}
