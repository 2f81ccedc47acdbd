using System.Linq;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    // A profile that can actually be run on some runtime.
    // Some compile time profiles (say reference assemblies for example) cannot be directly run.
    public abstract class RuntimeProfile : CompileTimeProfile
    {
        /// <summary>
        /// Defaults to Name. Subclasses override it to group per-platform profiles under one family
        /// name.
        /// </summary>
        public virtual string BaseName => Name;
        public abstract bool IsAotFriendly { get; }
        public override bool HasProfilePath => true;
        /// <summary>
        /// Throws unless a subclass supplies native defines. Only call it for profiles that
        /// override it.
        /// </summary>
        public virtual string[] AdditionalNativeDefines => throw new System.NotSupportedException();
        public abstract CompileTimeProfile ReferenceProfile { get; }
        public abstract NetCoreSdkProfile NetCoreComparisonProfile { get; }

        // These properties will throw an exception for runtimes that do not support il2cpp
        public virtual string LibIl2CppDirectoryName
        {
            get => throw new System.NotSupportedException();
        }

        public virtual string ICallFileName
        {
            get => throw new System.NotSupportedException();
        }

        public virtual string ICallDirectoryName
        {
            get => throw new System.NotSupportedException();
        }

        public virtual string IntrinsicDirectoryName
        {
            get => throw new System.NotSupportedException();
        }

        // This only applies to il2cpp runtime profiles. It returns the list of files/folders exluded from libil2cpp for this profile. Paths are relative to libil2cpp folder
        public virtual string[] ExcludedRelativeLibIl2CppPaths => [];
    }
}
