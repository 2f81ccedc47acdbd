using System;
using System.IO;
using NiceIO;

namespace Unity.IL2CPP.Common;

/// <summary>
/// Where the program finds its files. The root is the folder that holds the runtime sources
/// (libil2cpp) at or above the program's own folder: the program is deployed inside it (under
/// build/deploy in a full layout). Without such a folder the program's own folder is the root.
/// </summary>
public static class CommonPaths
{
    public static NPath Il2CppRoot
    {
        get
        {
            for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
            {
                if (Directory.Exists(Path.Combine(directory.FullName, "libil2cpp")))
                    return directory.FullName.ToNPath();
            }

            return AppContext.BaseDirectory.ToNPath();
        }
    }

    public static NPath Il2CppDependencies => Unity.IL2CPP.Common.Il2CppDependencies.Root;

    public static bool Il2CppDependenciesAvailable => Unity.IL2CPP.Common.Il2CppDependencies.Available;

    /// <summary>
    /// Locally built prerequisites, which take precedence over packaged ones when present.
    /// </summary>
    public static NPath Artifacts => Il2CppRoot.Combine("Artifacts");
}

/// <summary>
/// The dependencies folder: pinned toolchains, sysroots and tools that only a development setup
/// has. IL2CPP_DEPS_DIR names it; otherwise it is the "dependencies" folder in the root. The build
/// treats its presence as being in a development setup, so it is optional.
/// </summary>
public static class Il2CppDependencies
{
    public static NPath Root
    {
        get
        {
            var fromEnvironment = Environment.GetEnvironmentVariable("IL2CPP_DEPS_DIR");
            return string.IsNullOrEmpty(fromEnvironment)
                ? CommonPaths.Il2CppRoot.Combine("dependencies")
                : fromEnvironment.ToNPath().MakeAbsolute();
        }
    }

    public static bool Available => Root.DirectoryExists();

    /// <summary>
    /// A Mono install by folder name: in the dependencies folder, else beside the root as a
    /// packaged layout places it. Null when neither exists.
    /// </summary>
    public static NPath MonoInstall(string installName)
    {
        if (Root.DirectoryExists(installName))
            return Root.Combine(installName);

        var besideRoot = CommonPaths.Il2CppRoot.Parent.Combine(installName);
        return besideRoot.DirectoryExists() ? besideRoot : null;
    }
}
