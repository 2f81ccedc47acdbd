using System.IO;
using System.Linq;

namespace Unity.IL2CPP.Api
{
    public static class Utils
    {
        /// <summary>
        /// The flags given on the command line come first, then those read from the flags file;
        /// either may be missing.
        /// </summary>
        public static string[] CombineLinkerFlags(string linkerFlags, string linkerFlagsFile)
        {
            var fromFile = string.IsNullOrEmpty(linkerFlagsFile) ? null : File.ReadAllText(linkerFlagsFile);
            return CompilationSettings.SplitFlags(linkerFlags).Concat(CompilationSettings.SplitFlags(fromFile)).ToArray();
        }
    }
}
