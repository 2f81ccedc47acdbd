using NiceIO;
using Unity.IL2CPP.Common.Profiles;

namespace Unity.IL2CPP.Common;

/// <summary>
/// Install named "MonoBleedingEdge". csc and xbuild come from its 4.5 profile directory.
/// </summary>
public class MonoInstallationNew : MonoInstallationBase
{
    public MonoInstallationNew() : base("MonoBleedingEdge")
    {
    }

    public NPath IncludeDirectory => Root.Combine("include");
    public NPath SourceDirectory => Root.Combine("source");

    public override NPath Csc => RootProfileDirectory.Combine("4.5/csc.exe");
    public override NPath XBuild => LibDirectory.Combine("mono", "4.5", "xbuild.exe");

    // When running with profile other than "unity jit" mono (like for example the 'runtime' or 'coreclr' profile), normal assembly loading
    // will *NOT* figure out where to load from. Instead, we must explicitly include the paths we want to be fallback referenceable in the MONO_PATH env var.
    // This function generates the correct value for that:
    public override string GenerateMonoPathValue(bool includeExisting = false)
    {
        // The value comes from the UnityJit profile, not from this install's own directories.
        return Profile.GenerateMonoPathValue(Profile.UnityJit, includeExisting);
    }
}
