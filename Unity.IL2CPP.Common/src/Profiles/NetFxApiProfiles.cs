using System.Collections.Generic;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    /// <summary>
    /// .NET Framework reference assemblies as the Mono install ships them, in "&lt;version&gt;-api"
    /// folders beside its runtime profiles, with their facades.
    /// </summary>
    public class Net471ApiProfile : MonoCompileTimeProfile
    {
        public override string Name => "Net471Api";
        public override NPath ProfilePath => MonoInstall.RootProfileDirectory.Combine("4.7.1-api");
        public override bool HasProfilePath => true;

        public override IEnumerable<string> AdditionalManagedDefines
        {
            get { yield return "NET471"; }
        }
    }

    public class Net48ApiProfile : MonoCompileTimeProfile
    {
        public override string Name => "Net48Api";
        public override NPath ProfilePath => MonoInstall.RootProfileDirectory.Combine("4.8-api");
        public override bool HasProfilePath => true;
        public override string Tfm => "net48";

        public override IEnumerable<string> AdditionalManagedDefines
        {
            get { yield return "NET48"; }
        }
    }
}
