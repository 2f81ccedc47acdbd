/*
 * Describes the desktop Linux target. Each profile accessor returns one fixed Linux profile,
 * whatever architecture is passed, and the platform reports itself as both a desktop platform and
 * Linux.
 */
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public class LinuxRuntimePlatform : RuntimePlatform
{
    public override string Name => "Linux";

    public override RuntimeProfile UnityAotProfile => Profile.UnityAotLinux;

    public override RuntimeProfile UnityAot2Profile(Architecture architecture) => Profile.UnityAot2LinuxX64;

    public override RuntimeProfile UnityCoreClrProfile(Architecture architecture) => Profile.UnityCoreClrLinux;

    public override bool IsDesktopPlatform => true;

    public override bool IsLinux => true;
}
