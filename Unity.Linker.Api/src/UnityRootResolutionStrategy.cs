/*
 * Root strategies for LinkRequest.UnityRootStrategy; Undefined, value 0, is what it holds when
 * unset.
 */
namespace Unity.Linker.Api
{
    public enum UnityRootResolutionStrategy
    {
        Undefined,
        AllNonEngineAndNonClassLibraries,
        UltraConservative,
        LessConservative,
        RootMonoBehaviours,
        TypesInScenes
    }
}
