/*
 * Plain sequential values 0 to 4, not bit flags, so LinkRequest holds several in a list.
 */
namespace Unity.Linker.Api
{
    public enum EngineStrippingFlags
    {
        EnableAnalytics,
        EnablePerformanceReporting,
        EnableUnityConnect,
        EnableCrashReporting,
        EnableVR
    }
}
