/*
 * Feature names that LinkRequest's EnableFeature lists can hold; All has value 0 and the rest
 * follow in order from 1.
 */
namespace Unity.Linker.Api
{
    public enum Feature
    {
        All,
        EmptyNonReturningMethodRemoval,
        EmptyScopeRemoval,
        UnreachableBranchRemoval,
        PlatformFixing,
        ArchitectureFixing,
        Inlining,
        InlineGetters,
        InlineSetters,
        ConstantCompareReduction,
        CleanupStrandedUnusedStores,
        CleanupEmptyBranches,
        CleanupUnusedLocals
    }
}
