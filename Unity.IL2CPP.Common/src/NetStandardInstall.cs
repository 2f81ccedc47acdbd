/*
 * Maps a .NET Standard version to reference-assembly and compatibility-shim directories under the
 * IL2CPP dependencies' NetStandard folder. The Version's string form is used as the folder name.
 */
using NiceIO;
using System;

namespace Unity.IL2CPP.Common;

public static class NetStandardInstall
{
    private const string TopLevelDirectoryName = "NetStandard";

    public static NPath Root => CommonPaths.Il2CppDependencies.Combine(TopLevelDirectoryName);
    public static bool Available => Root.Exists();

    public static NPath ReferenceAssembliesRoot => Root.Combine("ref");
    public static NPath CompatShimsRoot => Root.Combine("compat");

    /// <summary>
    /// Version.ToString keeps only the components the Version was built with, so 2.0 gives ref/2.0
    /// but 2.0.0 gives ref/2.0.0.
    /// </summary>
    public static NPath ReferenceAssembliesDirectoryFor(Version version)
    {
        return ReferenceAssembliesRoot.Combine(version.ToString());
    }

    public static NPath FrameworkCompatShimsDirectoryFor(Version version)
    {
        // Any 1.x version throws NotSupportedException. Version 2.0 gives compat/2.0/shims/netfx.
        if (version.Major == 1) throw new NotSupportedException($"We do not currently have netfx shims for netstandard1.x");
        return CompatShimsRoot.Combine(version.ToString(), "shims", "netfx");
    }

    public static NPath NetStandard1CompatShimsDirectoryFor(Version version)
    {
        return CompatShimsRoot.Combine(version.ToString(), "shims", "netstandard");
    }
}
