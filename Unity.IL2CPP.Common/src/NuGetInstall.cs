using NiceIO;
using System;

namespace Unity.IL2CPP.Common;

public static class NuGetInstall
{
    /// <summary>
    /// Checks only that nuget.exe exists, not that it runs.
    /// </summary>
    public static bool Available => ExecutablePath.FileExists();
    public static NPath ExecutablePath => CommonPaths.Il2CppDependencies.Combine("nuget", "nuget.exe");

    /// <summary>
    /// Returns the path of the 'packages' folder that NuGet normally uses for package caching, which the 'nuget restore' command 
    /// also uses as a cache for restored packages. This implementation relies on the same logic that NuGet uses 
    /// (accounting for usage of the NUGET_PACKAGES environment variable, and falling back to defaults), which you can see here:
    /// https://github.com/NuGet/NuGet.Client/blob/38f44da742473f1979ab9cbac128b17d32d19eec/src/NuGet.Core/NuGet.Configuration/Settings/UserSettingsUtility.cs#L695
    /// </summary>
    public static NPath SystemPackageCache
    {
        get
        {
            var nugetPackagesEnvironmentVariable = Environment.GetEnvironmentVariable("NUGET_PACKAGES");
            // A variable that is set but empty is ignored, and the per-user default is used.
            if (!string.IsNullOrEmpty(nugetPackagesEnvironmentVariable))
                return nugetPackagesEnvironmentVariable;

            if (PlatformUtils.IsWindows())
            {
                // Home is HOMEDRIVE followed by HOMEPATH, e.g. "C:" + "\Users\name" gives
                // "C:\Users\name\.nuget\packages".
                return(Environment.GetEnvironmentVariable("HOMEDRIVE") + Environment.GetEnvironmentVariable("HOMEPATH")).ToNPath().Combine(".nuget", "packages");
            }
            else
            {
                // Non-Windows platforms use HOME, e.g. "/home/name/.nuget/packages".
                return Environment.GetEnvironmentVariable("HOME").ToNPath().Combine(".nuget", "packages");
            }
        }
    }
}
