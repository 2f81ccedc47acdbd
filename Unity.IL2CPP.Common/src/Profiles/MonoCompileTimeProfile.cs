/*
 * Two abstract bases, one for compile-time profiles and one for runtime profiles, that find
 * reference assemblies inside a Mono installation. The netstandard facade and three extra facades
 * are combined onto FacadesPath, and extra System and System.Core dependencies are combined onto
 * ProfilePath, which a subclass supplies (Net45Profile builds it from MonoInstall's root). Both
 * bases default MonoInstall to MonoInstall.BleedingEdge and give no .NET Framework compatibility
 * references. The runtime base also deploys no extra files, and it names Net471Api as its
 * reference profile and Net8 as its .NET Core comparison profile.
 */
using System.Collections.Generic;
using System.Linq;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles;

public abstract class MonoCompileTimeProfile : NetFxCompileTimeProfile
{
    public virtual MonoInstallationBase MonoInstall => Unity.IL2CPP.Common.MonoInstall.BleedingEdge;

    /// <summary>
    /// True because each facade list below is built from FacadesPath.
    /// </summary>
    public override bool HasFacadesPath => true;

    public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2 =>
        new[]
        {
            this.FacadesPath.Combine("netstandard.dll"),
        };

    public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2TypesMissingFromRuntimeProfile =>
        new[]
        {
            this.FacadesPath.Combine("System.Threading.Overlapped.dll"),
            this.FacadesPath.Combine("System.Security.SecureString.dll"),
            this.FacadesPath.Combine("System.Runtime.Serialization.Primitives.dll"),
        };

    public override IEnumerable<NPath> CompatibilityReferencesForNetFx
    {
        // The getter is an iterator with no yield return, so every read gives an empty sequence.
        get { yield break; }
    }

    public override IEnumerable<NPath> AdditionalSystemDllDependencies =>
        new[] { this.ProfilePath.Combine("Mono.Security.dll") };

    public override IEnumerable<NPath> AdditionalSystemCoreDllDependencies =>
        new[] { this.ProfilePath.Combine("Mono.Posix.dll") };
}

/// <summary>
/// This base repeats the Mono path lists of the compile-time base because it derives from
/// NetFxRuntimeProfile instead. If you change a list in one base, change the other to match.
/// </summary>
public abstract class MonoRuntimeProfile : NetFxRuntimeProfile
{
    public virtual MonoInstallationBase MonoInstall => Unity.IL2CPP.Common.MonoInstall.BleedingEdge;

    public override bool HasFacadesPath => true;

    public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2 =>
        new[]
        {
            this.FacadesPath.Combine("netstandard.dll"),
        };

    public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2TypesMissingFromRuntimeProfile =>
        new[]
        {
            this.FacadesPath.Combine("System.Threading.Overlapped.dll"),
            this.FacadesPath.Combine("System.Security.SecureString.dll"),
            this.FacadesPath.Combine("System.Runtime.Serialization.Primitives.dll"),
        };

    public override IEnumerable<NPath> CompatibilityReferencesForNetFx
    {
        get { yield break; }
    }

    public override IEnumerable<NPath> AdditionalSystemDllDependencies =>
        new[] { this.ProfilePath.Combine("Mono.Security.dll") };

    public override IEnumerable<NPath> AdditionalSystemCoreDllDependencies =>
        new[] { this.ProfilePath.Combine("Mono.Posix.dll") };

    public override IEnumerable<NPath> AdditionalDeployedFiles => Enumerable.Empty<NPath>();

    public override CompileTimeProfile ReferenceProfile => Profile.Net471Api;
    /// <summary>
    /// This is an explicit cast, so reading the property throws InvalidCastException if
    /// Profile.Net8 is not a NetCoreSdkProfile.
    /// </summary>
    public override NetCoreSdkProfile NetCoreComparisonProfile => (NetCoreSdkProfile)Profile.Net8;
}
