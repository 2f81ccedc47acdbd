/*
 * Locates a named Mono installation once, in the constructor, via Il2CppDependencies.MonoInstall,
 * and derives the distribution and embedded-runtime directories from its root. Every path property
 * builds on those fields, so Root, Distribution and anything combined from them throw
 * InvalidOperationException when the install was not found. Callers can check Available first.
 * Subclasses supply the compiler and build-tool paths and the MONO_PATH value.
 */
using System;
using NiceIO;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

public abstract class MonoInstallationBase
{
    private readonly NPath _installRoot;
    private readonly NPath _distribution;
    private readonly NPath _embedruntimes;
    private readonly string _installName;
    /// <summary>
    /// Set from TryGetInstallRoot's out value; when true, the distribution and embedded runtimes
    /// live in subfolders of the root.
    /// </summary>
    private readonly bool _isBuildsZip = true;

    protected MonoInstallationBase(string installName)
    {
        _installName = installName;

        // The two derived paths stay null unless a root is found, which keeps Available false.
        if (TryGetInstallRoot(installName, out _installRoot, out _isBuildsZip))
        {
            _distribution = _isBuildsZip ? _installRoot.Combine("monodistribution") : _installRoot;
            _embedruntimes = _isBuildsZip ? _installRoot.Combine("embedruntimes") : _installRoot.Combine("EmbedRuntime");
        }
    }

    public abstract NPath Csc { get; }
    public abstract NPath XBuild { get; }

    // if includeExisting is true it will prepend existing $MONO_PATH, if it exists
    public abstract string GenerateMonoPathValue(bool includeExisting = false);

    public bool Available => _installRoot != null && _distribution != null && _embedruntimes != null;

    public NPath Root
    {
        get
        {
            ThrowIfMonoInstallIsNotFound();
            return _installRoot;
        }
    }

    public NPath Distribution
    {
        get
        {
            ThrowIfMonoInstallIsNotFound();
            return _distribution;
        }
    }

    public NPath Cli => MonoExecutable("bin/cli");
    public NPath Mcs => MonoExecutable("bin/mcs");
    public NPath Ilasm => MonoExecutable("bin/ilasm");

    public NPath LibDirectory => Distribution.Combine("lib");
    public NPath BinDirectory => Distribution.Combine("bin");
    public NPath RootProfileDirectory => Distribution.Combine("lib", "mono");

    public NPath ProfilePath(ProfileBase profile)
    {
        return profile.ProfilePath;
    }

    /// <summary>
    /// On Windows, a 64-bit request gives bin-x64/mono.exe; a 32-bit request falls through to Cli,
    /// which is bin/cli.bat. Non-Windows, non-macOS platforms also get Cli.
    /// </summary>
    public NPath ExecutableForArch(bool use64BitMono)
    {
        if (PlatformUtils.IsWindows() && use64BitMono)
            return Distribution.Combine("bin-x64", "mono.exe");
        else if (PlatformUtils.IsOSX())
            return Distribution.Combine("bin", "mono");
        else
            return Cli;
    }

    public NPath EmbedRuntimesDirectoryFor(PlatformUtils.Architecture arch)
    {
        ThrowIfMonoInstallIsNotFound();
        if (!_isBuildsZip)
            return _embedruntimes;

        // On Windows, x64 gives embedruntimes/win64 and any other architecture gives win32.
        // Platforms other than Windows and macOS throw below.
        if (PlatformUtils.IsWindows())
            return _embedruntimes.Combine(arch == PlatformUtils.Architecture.x64 ? "win64" : "win32");
        else if (PlatformUtils.IsOSX())
            return _embedruntimes.Combine("osx");

        throw new NotImplementedException("We need to implement the location of the Mono dynamic library on Linux.");
    }

    private static bool TryGetInstallRoot(string installName, out NPath installRoot, out bool isBuildsZip)
    {
        installRoot = Il2CppDependencies.MonoInstall(installName);
        isBuildsZip = true;
        if (installRoot != null)
            return true;

        return false;
    }

    private NPath MonoExecutable(string program)
    {
        // Windows gets the .bat wrapper, so "bin/mcs" becomes Distribution/bin/mcs.bat.
        return Distribution.Combine(program + (PlatformUtils.IsWindows() ? ".bat" : ""));
    }

    private void ThrowIfMonoInstallIsNotFound()
    {
        if (!Available)
            throw new InvalidOperationException("Unable to find mono install at: " + CommonPaths.Il2CppRoot.Parent.Combine(_installName));
    }
}
