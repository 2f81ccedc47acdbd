/*
 * Shared names: the snapshot directory under the temp folder, the diagnostics directory, and the
 * profile, pause and analytics file names.
 */
namespace Unity.Linker.Api
{
    public static class Constants
    {
        public const string DefaultSnapshotDirectoryUnderTemp = "UnityLinker//Snapshots";
        public const string DiagnosticsDirectoryName = "UnityLinker_Diagnostics";
        public const string ProfileJsonFileName = "profile.json";
        public const string PauseFileName = "DeleteToResume.txt";
        public const string AnalyticsFileName = "analytics.json";
    }
}
