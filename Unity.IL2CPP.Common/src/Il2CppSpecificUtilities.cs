using Unity.IL2CPP.Common;

namespace Unity.IL2CPP.Utilities
{
    public static class Il2CppSpecificUtilities
    {
        /// <summary>
        /// Each project sits in a folder of its own name in the root.
        /// </summary>
        public static string GetIl2CppProjectDirectory(string projectName)
        {
            return CommonPaths.Il2CppRoot.Combine(projectName).ToString();
        }
    }
}
