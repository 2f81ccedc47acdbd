using System;
using NiceIO;
using Unity.Api.Attributes;

namespace Unity.IL2CPP.Api
{
    /// <summary>
    /// Where the distribution and tools are, and what the chosen profile needs, handed from the
    /// compile driver to the build program. Folder names are relative to
    /// Il2CppDistributionDirectory.
    /// </summary>
    public sealed class EnvironmentData
    {
        public string Il2CppDistributionDirectory;
        public string DirectoryHoldingIL2CPP;
        public string DirectoryHoldingUnityLinker;
        /// <summary>
        /// The command that runs this program again; conversion nodes run it to convert.
        /// </summary>
        public string Il2CppInvocationString;
        public string LinkerInvocationString;
        public string LibIL2CPPDirectoryName;
        public string BdwgcDirectory = "bdwgc";
        public string MonoSourcesDirectory = "external/mono/mono";
        public string[] LibIl2CppExcludePaths;
        public string[] AdditionalDefines;
        /// <summary>
        /// Set only when the pinned dependencies are there; PlatformBuildLogic then prefers the
        /// test build logic and the pinned toolchain.
        /// </summary>
        public NPath Il2CppDepsDirectory;
        /// <summary>
        /// Empty means the prebuilt baselib under the distribution's build/baselib folder.
        /// </summary>
        public string BaselibDirectory;
        public string PlatformDirectory;
        public string BclDistributionDirectory;
        public bool SkipNativeDependencies;
        public bool UsingNewBcl;
        public DotnetRuntimeFeatures DotnetRuntimeFeatures;
        public IntrinsicsFeatureFlags[] IntrinsicsFeatures = Array.Empty<IntrinsicsFeatureFlags>();
        public string BuildLogicAssemblyPath;
    }
}
