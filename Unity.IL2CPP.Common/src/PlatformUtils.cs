using System;
using System.Runtime.InteropServices;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

/// <summary>
/// Facts about the host this program runs on.
/// </summary>
public static class PlatformUtils
{
    /// <summary>
    /// Word size of a host tool to pick (the 32- or 64-bit build of a Mono runtime).
    /// </summary>
    public enum Architecture
    {
        x86,
        x64
    }

    public static bool IsWindows() => OperatingSystem.IsWindows();
    public static bool IsOSX() => OperatingSystem.IsMacOS();
    public static bool IsLinux() => OperatingSystem.IsLinux();

    /// <summary>
    /// An Apple silicon Mac; the OS architecture is asked so an x64 process under translation
    /// still counts.
    /// </summary>
    public static bool IsOSXM1() => IsOSX() && RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64;

    /// <summary>
    /// The value for the host OS; any other OS throws.
    /// </summary>
    public static T Pick<T>(T win, T linux, T osx)
    {
        if (IsWindows())
            return win;
        if (IsOSX())
            return osx;
        if (IsLinux())
            return linux;
        throw new PlatformNotSupportedException($"Unsupported host OS {RuntimeInformation.OSDescription}");
    }

    /// <summary>
    /// Runtime identifier without an OS version, such as "linux-x64" or "osx-arm64".
    /// </summary>
    public static string VersionlessRid => $"{NetCoreInstall.Current.PlatformName}-{NetCoreInstall.Current.Architecture}";

    /// <summary>
    /// The profile of the .NET version running this process; throws for a version no profile
    /// knows.
    /// </summary>
    public static RuntimeProfile ExecutingProfile => Profile.GetNetCoreProfileByMajorVersion(Environment.Version.Major);
}
