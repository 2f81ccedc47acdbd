/*
 * Pairs an app package format with a CompilationRequestConfiguration and returns that
 * configuration typed, by casting the base NativeProgramConfiguration.
 */
using Bee.NativeProgramSupport;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public class Il2CppAppPackageConfiguration : NativeAppPackageConfiguration
    {
        public Il2CppAppPackageConfiguration(CompilationRequestConfiguration config, AppPackageFormat format) : base(config, format)
        {}

        public CompilationRequestConfiguration CompilationRequestConfiguration => (CompilationRequestConfiguration) NativeProgramConfiguration;
    }
}
