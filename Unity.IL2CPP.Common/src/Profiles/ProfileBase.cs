/*
 * Defines what every profile exposes: a name, a directory with the core library and optional
 * Facades, and target framework data. Paths such as CoreLibraryPath and FacadesPath are derived
 * from ProfilePath. Equality and hashing depend only on the concrete class, so any two instances
 * of the same class are interchangeable in comparisons and as dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    public abstract class ProfileBase
    {
        public abstract string Name { get; }
        public virtual string ShortName => Name;
        public abstract NPath ProfilePath { get; }
        public abstract bool HasProfilePath { get; }
        public abstract string CoreLibraryFileName { get; }
        public abstract string CoreLibraryVersion { get; }
        public abstract string CoreLibraryPublicKeyToken { get; }
        public abstract string Tfm { get; }
        public abstract bool HasFacadesPath { get; }

        public string CoreLibraryName
        {
            get
            {
                // A null or empty file name gives an empty string; otherwise "mscorlib.dll" gives
                // "mscorlib".
                if (!string.IsNullOrEmpty(CoreLibraryFileName))
                    return Path.GetFileNameWithoutExtension(CoreLibraryFileName);
                return String.Empty;
            }
        }

        public virtual NPath CoreLibraryPath => ProfilePath.Combine(CoreLibraryFileName);

        public virtual string TfmToUseForLoadingAssembliesBuiltByTheSolution => Tfm;
        
        public virtual NPath FacadesPath => ProfilePath.Combine("Facades");

        /// <summary>
        /// Available only checks that ProfilePath exists on disk.
        /// </summary>
        public virtual bool Available => ProfilePath.Exists();

        public virtual bool SupportsMcs => true;

        /// <summary>
        /// Yields ProfilePath and then FacadesPath, each only when its Has flag is set. This order
        /// decides which directory wins in FindAssemblyInSearchDirectories.
        /// </summary>
        public virtual IEnumerable<NPath> SearchDirectories
        {
            get
            {
                if (HasProfilePath)
                    yield return ProfilePath;
                if (HasFacadesPath)
                    yield return FacadesPath;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            // Two instances of the same class are equal even when their fields differ.
            return GetType() == obj.GetType();
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        public static bool operator ==(ProfileBase left, ProfileBase right)
        {
            // Two nulls are equal and a single null is not equal to anything. Otherwise the same
            // type comparison as Equals applies.
            if (left is null || right is null)
                return ReferenceEquals(left, right);

            return left.GetType() == right.GetType();
        }

        public static bool operator !=(ProfileBase left, ProfileBase right)
        {
            return !(left == right);
        }

        public virtual IEnumerable<NPath> AdditionalSystemDllDependencies => Enumerable.Empty<NPath>();

        public virtual IEnumerable<NPath> AdditionalSystemCoreDllDependencies => Enumerable.Empty<NPath>();

        /// <summary>
        /// Defaults to the profile itself; subclasses may return a shared profile that is not tied
        /// to one platform.
        /// </summary>
        public virtual ProfileBase PlatformAgnostic => this;
    }
}
