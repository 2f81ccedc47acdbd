using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

/// <summary>
/// A platform the generated code runs on: its name, the profiles it uses per architecture, and the
/// traits the build reads. The defaults suit a desktop host; each platform overrides what differs.
/// </summary>
public abstract class RuntimePlatform
{
    /// <summary>
    /// The desktop platform this program itself runs on; a new instance on every read.
    /// </summary>
    public static RuntimePlatform Current => PlatformUtils.Pick<RuntimePlatform>(
        win: new WindowsDesktopRuntimePlatform(),
        linux: new LinuxRuntimePlatform(),
        osx: new MacOSXRuntimePlatform());

    public abstract string Name { get; }

    public abstract RuntimeProfile UnityAotProfile { get; }
    public abstract RuntimeProfile UnityAot2Profile(Architecture architecture);
    public abstract RuntimeProfile UnityCoreClrProfile(Architecture architecture);

    /// <summary>
    /// Cross-compiled platforms turn this off: their output cannot be run on the build host.
    /// </summary>
    public virtual bool ExecutesOnHostMachine => true;

    public virtual bool IsDesktopPlatform => false;
    public virtual bool IsWindows => false;
    public virtual bool IsOSX => false;
    public virtual bool IsLinux => false;
    public virtual bool SupportsCom => false;

    /// <summary>
    /// Folder of the platform's own files; platforms of one family share their parent's folder by
    /// overriding this (GameCore).
    /// </summary>
    public virtual string PlatformDirectoryName => Name;

    /// <summary>
    /// Target name of the prebuilt baselib, the lower-cased platform name unless a family keeps
    /// one name for all its members (WindowsGames).
    /// </summary>
    public virtual string BaselibBuildTarget => Name.ToLowerInvariant();
}
