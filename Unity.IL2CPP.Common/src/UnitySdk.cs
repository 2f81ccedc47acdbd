/*
 * Fixed locations of two Unity reference-assembly sets under the il2cpp dependencies folder: the
 * engine API set and the 4.8 API set.
 */
using NiceIO;

namespace Unity.IL2CPP.Common;

public class UnityEngineAssembliesInstall
{
    public static NPath Root => CommonPaths.Il2CppDependencies.Combine("reference-assemblies-unity")
        .Combine("unity-engine-api");
}

public static class UnityReferenceAssembliesInstall
{
    public static NPath Root => CommonPaths.Il2CppDependencies.Combine("reference-assemblies-unity")
        .Combine("unity-4.8-api");
}
