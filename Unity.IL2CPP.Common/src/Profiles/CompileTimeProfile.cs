/*
 * Declares what a compile-time profile must report about the code compiled against it: extra
 * managed defines, whether F# and Windows Runtime are supported, and several lists of reference
 * assembly paths. It also gives an empty profile that has no path, no core library and no
 * references.
 */
using System.Collections.Generic;
using System.Linq;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles;

public abstract class CompileTimeProfile : ProfileBase
{
    public abstract IEnumerable<string> AdditionalManagedDefines { get; }

    /// <summary>
    /// Both support flags default to true, so a subclass only overrides them to opt out, as
    /// EmptyApiProfile does.
    /// </summary>
    public virtual bool SupportsFSharp => true;

    public virtual bool SupportsWindowsRuntime => true;

    public abstract IEnumerable<NPath> DefaultReferences { get; }

    public abstract IEnumerable<NPath> AllReferences { get; }

    public abstract IEnumerable<NPath> MinimumReferences { get; }

    public abstract IEnumerable<NPath> CompatibilityReferencesForNetStandard2 { get; }

    public abstract IEnumerable<NPath>
        CompatibilityReferencesForNetStandard2TypesMissingFromRuntimeProfile { get; }

    public abstract IEnumerable<NPath> CompatibilityReferencesForNetFx { get; }

    public abstract IEnumerable<NPath> AdditionalDeployedFiles { get; }
}

/// <summary>
/// Every define and reference list here is an empty sequence and every core-library string is
/// empty, so callers get nothing to reference.
/// </summary>
public class EmptyApiProfile : CompileTimeProfile
{
    public override IEnumerable<string> AdditionalManagedDefines => Enumerable.Empty<string>();

    public override string Name => "Empty";
    /// <summary>
    /// ProfilePath is null and HasProfilePath is false, so callers need to check HasProfilePath
    /// before they combine paths onto ProfilePath.
    /// </summary>
    public override NPath ProfilePath => null;
    public override bool HasProfilePath => false;
    public override string CoreLibraryVersion => string.Empty;
    public override string CoreLibraryPublicKeyToken => string.Empty;
    public override string Tfm => string.Empty;
    public override string CoreLibraryFileName => string.Empty;
    public override bool HasFacadesPath => false;

    public override IEnumerable<NPath> DefaultReferences => Enumerable.Empty<NPath>();

    public override bool SupportsFSharp => false;
    public override bool SupportsWindowsRuntime => false;
    public override IEnumerable<NPath> AllReferences => Enumerable.Empty<NPath>();
    public override IEnumerable<NPath> MinimumReferences => Enumerable.Empty<NPath>();

    public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2 => Enumerable.Empty<NPath>();

    public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2TypesMissingFromRuntimeProfile =>
        Enumerable.Empty<NPath>();

    public override IEnumerable<NPath> CompatibilityReferencesForNetFx => Enumerable.Empty<NPath>();

    public override IEnumerable<NPath> AdditionalDeployedFiles => Enumerable.Empty<NPath>();
}
