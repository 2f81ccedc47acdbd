/*
 * Sets what the CoreCLR profiles share: "unitycoreclr" as name prefix and base name,
 * "dotnet-unity" as directory prefix, and UNITY_CORECLR ahead of the base managed defines.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    public abstract class UnityCoreClrProfile : UnityNetCoreProfile
    {
        public override string BaseName => ProfileNamePrefix;
        protected override string ProfileNamePrefix => "unitycoreclr";
        protected override string DirectoryNamePrefix => "dotnet-unity";
        public override IEnumerable<string> AdditionalManagedDefines => new[] { "UNITY_CORECLR" }.Concat(base.AdditionalManagedDefines);
    }
}
