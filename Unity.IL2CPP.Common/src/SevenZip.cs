/*
 * Finds the bundled 7za archiver for the current host under the IL2CPP dependencies root.
 */
using NiceIO;
using Unity.IL2CPP.Utilities;

namespace Unity.IL2CPP.Common;

public static class SevenZip
{
    /// <summary>
    /// True only when the dependencies are present and the path chosen for this host exists on
    /// disk.
    /// </summary>
    public static bool Available => Il2CppDependencies.Available && Path.Exists();

    public static NPath Path
    {
        get
        {
            // The arm64 macOS check runs before the general macOS check, so it takes precedence.
            // Any host not matched as macOS or Linux gets the Windows executable.
            if (PlatformUtils.IsOSXM1())
                return Il2CppDependencies.Root.Combine("7za-mac-arm64/7za");
            if (PlatformUtils.IsOSX())
                return Il2CppDependencies.Root.Combine("7za-mac-x64/7za");
            if (PlatformUtils.IsLinux())
                return Il2CppDependencies.Root.Combine("7za-linux-x64/7za");

            return Il2CppDependencies.Root.Combine("7za-win-x64/7za.exe");
        }
    }
}
