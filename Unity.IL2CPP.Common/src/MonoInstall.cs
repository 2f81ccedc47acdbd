using System;
using System.IO;

namespace Unity.IL2CPP.Common;

public static class MonoInstall
{
    // Created on first use, since finding the install probes the file system.
    static readonly Lazy<MonoInstallationBase> _bleedingEdge = new(() => new MonoInstallationNew());

    public static MonoInstallationBase BleedingEdge => _bleedingEdge.Value;

    /// <summary>
    /// Separator between MONO_PATH entries, the host's path-list separator (";" on Windows).
    /// </summary>
    public static string MonoPathSeparator => Path.PathSeparator.ToString();
}
