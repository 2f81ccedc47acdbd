/*
 * Defines the framework profiles: modern .NET 8 and 9 (each with a reference-assembly variant),
 * .NET Framework compile-time and runtime profiles, and .NET Standard 2.0 and 2.1. Each profile
 * produces a name, a TFM, core-library identity values, preprocessor defines and lists of
 * reference DLL paths. Most of these lists come from globbing one directory and filtering by file
 * name. The concrete .NET classes supply only an Install object. NetCoreSdkProfile derives the
 * directory, major version and core-library version from that Install, and NetCoreProfile builds
 * the TFM and defines from the major version. The .NET Standard profiles have no ProfilePath and
 * read a reference-assemblies directory chosen by their Version instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    public class Net8Profile : NetCoreSdkProfile
    {
        /// <summary>
        /// Install feeds ProfilePath, MajorVersion, Name and CoreLibraryVersion through
        /// NetCoreSdkProfile. ReferenceProfile links this runtime profile to its reference-assembly
        /// counterpart.
        /// </summary>
        public override NetCoreInstall.NetCoreSdkInstallBase Install { get { return NetCoreInstall.Net8; } }
        public override CompileTimeProfile ReferenceProfile { get { return Profile.Net8Ref; } }
    }

    public class Net8RefProfile : NetCoreSdkProfile
    {
        /// <summary>
        /// The "ref-" prefix keeps this name distinct from the runtime profile's: with MajorVersion
        /// 8 this gives "ref-net8.0" against "net8.0".
        /// </summary>
        public override string Name => $"ref-net{MajorVersion}.0";
        /// <summary>
        /// Uses the reference class library directory instead of ClassLibraryDirectory, so
        /// AllReferences and the compatibility lists glob that directory.
        /// </summary>
        public override NPath ProfilePath => Install.ReferenceClassLibraryDirectory;
        public override NetCoreInstall.NetCoreSdkInstallBase Install { get { return NetCoreInstall.Net8; } }
        /// <summary>
        /// Here the minimum set is the whole filtered directory, not the fixed eleven-file list.
        /// DefaultReferences follows suit because it returns MinimumReferences.
        /// </summary>
        public override IEnumerable<NPath> MinimumReferences => AllReferences;
        /// <summary>
        /// A reference profile has no further reference profile, so reading this throws.
        /// </summary>
        public override CompileTimeProfile ReferenceProfile { get { throw new NotSupportedException(); } }
    }

    public class Net9Profile : NetCoreSdkProfile
    {
        /// <summary>
        /// Create is called on every read of Install, and ProfilePath, MajorVersion, Name, Tfm and
        /// CoreLibraryVersion each read Install again.
        /// </summary>
        public override NetCoreInstall.NetCoreSdkInstallBase Install { get { return NetCoreInstall.NetCoreSdkInstall90.Create(); } }
        public override CompileTimeProfile ReferenceProfile { get { return Profile.Net9Ref; } }
    }

    public class Net9RefProfile : NetCoreSdkProfile
    {
        public override string Name => $"ref-net{MajorVersion}.0";
        public override NPath ProfilePath => Install.ReferenceClassLibraryDirectory;
        public override NetCoreInstall.NetCoreSdkInstallBase Install { get { return NetCoreInstall.NetCoreSdkInstall90.Create(); } }
        public override IEnumerable<NPath> MinimumReferences => AllReferences;
        /// <summary>
        /// Reading this throws, as for the .NET 8 reference profile.
        /// </summary>
        public override CompileTimeProfile ReferenceProfile { get { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// Shared base for modern .NET; every version-dependent value here is built from MajorVersion.
    /// </summary>
    public abstract class NetCoreProfile : RuntimeProfile
    {
        public abstract int MajorVersion { get; }

        public override bool IsAotFriendly => false;

        public override bool HasFacadesPath => false;

        public override string CoreLibraryFileName => "System.Private.CoreLib.dll";

        public override string CoreLibraryPublicKeyToken => "7cec85d7bea7798e";

        /// <summary>
        /// With MajorVersion 9 this gives "net9.0".
        /// </summary>
        public override string Tfm => $"net{MajorVersion}.0";

        public override IEnumerable<string> AdditionalManagedDefines
        {
            get
            {
                yield return "NET";
                yield return $"NET{MajorVersion}_0";
                // For MajorVersion 8 the defines are "NET", "NET8_0", then NET5_0_OR_GREATER
                // through NET8_0_OR_GREATER, six in all. The loop starts at 5, so a major version
                // below 5 gets no OR_GREATER defines.
                for (int i = 5; i <= MajorVersion; ++i)
                    yield return $"NET{i}_0_OR_GREATER";
            }
        }

        /// <summary>
        /// For SDK runtime profiles this is the fixed minimum list; for reference profiles it is
        /// every filtered DLL.
        /// </summary>
        public override IEnumerable<NPath> DefaultReferences => MinimumReferences;

        public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2
        {
            get
            {
                // netstandard.dll under ProfilePath comes first, then everything AllReferences
                // yields.
                yield return ProfilePath.Combine("netstandard.dll");
                foreach (var r in AllReferences)
                    yield return r;
            }
        }

        public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2TypesMissingFromRuntimeProfile
        {
            // Modern .NET profiles have no such list; callers reading it get
            // NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        public override IEnumerable<NPath> CompatibilityReferencesForNetFx
        {
            // Only mscorlib.dll from ProfilePath is offered for .NET Framework compatibility.
            get { yield return ProfilePath.Combine("mscorlib.dll"); }
        }

        public override IEnumerable<NPath> AdditionalDeployedFiles => Enumerable.Empty<NPath>();
    }

    public abstract class NetCoreSdkProfile : NetCoreProfile
    {
        public abstract NetCoreInstall.NetCoreSdkInstallBase Install { get; }

        public override string Name => $"net{MajorVersion}.0";
        /// <summary>
        /// Runtime SDK profiles read the implementation class library directory; reference profiles
        /// override this.
        /// </summary>
        public override NPath ProfilePath => Install.ClassLibraryDirectory;

        public override string CoreLibraryVersion => Install.PrivateCoreLibAssemblyVersionString;
        public override int MajorVersion => Install.MajorVersion;

        public override IEnumerable<NPath> AllReferences
        {
            get
            {
                // Keeps DLLs whose base name starts with System or Microsoft, or is exactly
                // mscorlib or netstandard, and drops any file name containing ".Native.". For
                // example, "Microsoft.CSharp.dll" is kept, "System.IO.Compression.Native.dll" is
                // dropped, and "WindowsBase.dll" fails the name test.
                return ProfilePath.Files("*.dll").Where(f =>
                    (f.FileNameWithoutExtension.StartsWith("System")  ||
                    f.FileNameWithoutExtension.StartsWith("Microsoft") ||
                    (f.FileNameWithoutExtension == "mscorlib") ||
                    (f.FileNameWithoutExtension == "netstandard"))
                    && !f.FileName.Contains(".Native."));
            }
        }

        public override IEnumerable<NPath> MinimumReferences
        {
            get
            {
                // Eleven fixed paths, combined onto ProfilePath, with the core library first.
                yield return ProfilePath.Combine("System.Private.CoreLib.dll");
                yield return ProfilePath.Combine("System.Private.Uri.dll");
                yield return ProfilePath.Combine("System.Console.dll");
                yield return ProfilePath.Combine("System.Memory.dll");
                yield return ProfilePath.Combine("System.Text.Encoding.Extensions.dll");
                yield return ProfilePath.Combine("Microsoft.Win32.Primitives.dll");
                yield return ProfilePath.Combine("System.Runtime.dll");
                yield return ProfilePath.Combine("System.Collections.dll");
                yield return ProfilePath.Combine("System.Threading.dll");
                yield return ProfilePath.Combine("System.Runtime.InteropServices.dll");
                yield return ProfilePath.Combine("System.Collections.Concurrent.dll");
            }
        }

        public override NetCoreSdkProfile NetCoreComparisonProfile
        {
            // An SDK profile compares against itself.
            get { return this; }
        }
    }

    public abstract class NetFxCompileTimeProfile : CompileTimeProfile
    {
        public override string CoreLibraryFileName => "mscorlib.dll";
        public override string CoreLibraryVersion => "4.0.0.0";
        public override string CoreLibraryPublicKeyToken => "b77a5c561934e089";
        public override string Tfm => "net471";

        public override IEnumerable<NPath> DefaultReferences
        {
            get
            {
                // Seven assemblies form the default reference set, starting with mscorlib.
                yield return ProfilePath.Combine("mscorlib.dll");
                yield return ProfilePath.Combine("System.dll");
                yield return ProfilePath.Combine("System.Core.dll");
                yield return ProfilePath.Combine("System.Runtime.Serialization.dll");
                yield return ProfilePath.Combine("System.Xml.dll");
                yield return ProfilePath.Combine("System.Xml.Linq.dll");
                yield return ProfilePath.Combine("System.IO.Compression.dll");
            }
        }

        public override IEnumerable<NPath> AllReferences
        {
            get
            {
                // The ProfilePath DLLs are filtered to mscorlib and System*. Facade DLLs are
                // appended without filtering, and only when HasFacadesPath is true, so FacadesPath
                // is not read otherwise.
                IEnumerable<NPath> all = ProfilePath.Files("*.dll").Where(f => (f.FileNameWithoutExtension == "mscorlib") || f.FileNameWithoutExtension.StartsWith("System"));
                if (HasFacadesPath)
                    all = all.Concat(FacadesPath.Files("*.dll"));

                return all;
            }
        }

        public override IEnumerable<NPath> MinimumReferences
        {
            // mscorlib.dll alone is enough to compile against this profile.
            get { yield return ProfilePath.Combine("mscorlib.dll"); }
        }

        public override IEnumerable<NPath> AdditionalDeployedFiles => Enumerable.Empty<NPath>();
    }

    /// <summary>
    /// Runtime counterpart of the .NET Framework compile-time profile, with the same identity
    /// values and reference lists.
    /// </summary>
    public abstract class NetFxRuntimeProfile : RuntimeProfile
    {
        public override string CoreLibraryFileName => "mscorlib.dll";
        public override string CoreLibraryVersion => "4.0.0.0";
        public override string CoreLibraryPublicKeyToken => "b77a5c561934e089";
        public override string Tfm => "net471";

        public override IEnumerable<NPath> DefaultReferences
        {
            get
            {
                yield return ProfilePath.Combine("mscorlib.dll");
                yield return ProfilePath.Combine("System.dll");
                yield return ProfilePath.Combine("System.Core.dll");
                yield return ProfilePath.Combine("System.Runtime.Serialization.dll");
                yield return ProfilePath.Combine("System.Xml.dll");
                yield return ProfilePath.Combine("System.Xml.Linq.dll");
                yield return ProfilePath.Combine("System.IO.Compression.dll");
            }
        }

        public override IEnumerable<NPath> AllReferences
        {
            get
            {
                // Same filter and facade handling as the compile-time profile.
                IEnumerable<NPath> all = ProfilePath.Files("*.dll").Where(f => (f.FileNameWithoutExtension == "mscorlib") || f.FileNameWithoutExtension.StartsWith("System"));
                if (HasFacadesPath)
                    all = all.Concat(FacadesPath.Files("*.dll"));

                return all;
            }
        }

        public override IEnumerable<NPath> MinimumReferences
        {
            get { yield return ProfilePath.Combine("mscorlib.dll"); }
        }
    }

    public class NetStandard20Profile : NetStandardProfile
    {
        public override Version Version => new Version(2, 0, 0);
        /// <summary>
        /// Version was built with three components, so this yields "2.0.0".
        /// </summary>
        public override string CoreLibraryVersion => Version.ToString();
        public override string CoreLibraryPublicKeyToken => "cc7b13ffcd2ddd51";
        public override string Tfm => "netstandard2.0";

        public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2
        {
            // A .NET Standard profile needs no extra references to consume netstandard2 code.
            get { yield break; }
        }

        public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2TypesMissingFromRuntimeProfile
        {
            get { yield break; }
        }

        public override IEnumerable<NPath> CompatibilityReferencesForNetFx
        {
            // All DLLs in the compatibility-shims directory for this Version.
            get { return NetStandardInstall.FrameworkCompatShimsDirectoryFor(Version).Files("*.dll"); }
        }
    }

    public class NetStandard21Profile : NetStandardProfile
    {
        public override Version Version => new Version(2, 1, 0);
        /// <summary>
        /// Yields "2.1.0".
        /// </summary>
        public override string CoreLibraryVersion => Version.ToString();
        public override string CoreLibraryPublicKeyToken => "cc7b13ffcd2ddd51";
        public override string Tfm => "netstandard2.1";

        public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2
        {
            get { yield break; }
        }

        public override IEnumerable<NPath> CompatibilityReferencesForNetStandard2TypesMissingFromRuntimeProfile
        {
            get { yield break; }
        }

        public override IEnumerable<NPath> CompatibilityReferencesForNetFx
        {
            get { return NetStandardInstall.FrameworkCompatShimsDirectoryFor(Version).Files("*.dll"); }
        }
    }

    /// <summary>
    /// Base for .NET Standard. ProfilePath throws and HasProfilePath is false, so every list comes
    /// from the reference-assemblies directory for Version.
    /// </summary>
    public abstract class NetStandardProfile : CompileTimeProfile
    {
        public abstract Version Version { get; }

        public override bool HasProfilePath => false;

        public override bool HasFacadesPath => false;

        public override string CoreLibraryFileName => "netstandard.dll";

        public override NPath ProfilePath => throw new NotSupportedException();

        public override IEnumerable<string> AdditionalManagedDefines
        {
            get { yield break; }
        }

        /// <summary>
        /// VersionMajorMinorOnly drops the build part, giving "netstandard2.0" or "netstandard2.1".
        /// </summary>
        public override string Name => "netstandard" + VersionMajorMinorOnly;
        /// <summary>
        /// The profile counts as available only when the reference-assemblies directory for Version
        /// exists.
        /// </summary>
        public override bool Available => NetStandardInstall.ReferenceAssembliesDirectoryFor(Version).Exists();

        /// <summary>
        /// Minimum, default and all references are the same globbed set.
        /// </summary>
        public override IEnumerable<NPath> MinimumReferences => DefaultReferences;

        public override IEnumerable<NPath> DefaultReferences
        {
            get { return NetStandardInstall.ReferenceAssembliesDirectoryFor(Version).Files("*.dll"); }
        }

        public override IEnumerable<NPath> AllReferences => DefaultReferences;

        public override IEnumerable<NPath> SearchDirectories
        {
            // The parent directory of each reference DLL, deduplicated; this is empty when no DLL
            // is found.
            get { return DefaultReferences.Select(f => f.Parent).Distinct(); }
        }

        /// <summary>
        /// A Version of 2.1.0 gives "2.1".
        /// </summary>
        public string VersionMajorMinorOnly { get { return $"{Version.Major}.{Version.Minor}"; } }

        public override IEnumerable<NPath> AdditionalDeployedFiles => Enumerable.Empty<NPath>();
    }
}
