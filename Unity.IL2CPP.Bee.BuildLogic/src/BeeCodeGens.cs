/*
 * Picks the code generation level from a build configuration name. Debug and the address and
 * thread sanitizer builds get Debug, ReleasePlus and ReleaseSize get Master, and every other name
 * gets Release.
 */
using Bee.NativeProgramSupport;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public static class BeeCodeGens
    {
        public static CodeGen For(BuildConfiguration buildConfiguration)
        {
            // The enum is turned into its name and sent through the string switch, which works
            // because the case labels use nameof for the same members.
            return For(buildConfiguration.ToString());
        }

        public static CodeGen For(string buildConfiguration)
        {
            switch (buildConfiguration)
            {
                case nameof(BuildConfiguration.Debug):
                case nameof(BuildConfiguration.AddressSanitizer):
                case nameof(BuildConfiguration.ThreadSanitizer):
                    return CodeGen.Debug;
                case nameof(BuildConfiguration.Release):
                case nameof(BuildConfiguration.UndefinedBehaviorSanitizer):
                    return CodeGen.Release;
                // ReleaseSize is not a BuildConfiguration member, so it only arrives through the
                // string overload.
                case "ReleasePlus":
                case "ReleaseSize":
                    return CodeGen.Master;
                // Unmatched names fall back to Release instead of throwing, and the match is
                // case-sensitive, so "debug" also gets Release.
                default:
                    return CodeGen.Release;
            }
        }
    }
}
