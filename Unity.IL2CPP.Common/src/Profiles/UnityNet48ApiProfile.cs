/*
 * Reuses the .NET 4.8 API profile under the name "UnityNet48Api", with its files read from
 * UnityReferenceAssembliesInstall.Root.
 */
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityNet48ApiProfile : Net48ApiProfile
    {
        public override string Name => "UnityNet48Api";
        public override NPath ProfilePath => UnityReferenceAssembliesInstall.Root;
    }
}
