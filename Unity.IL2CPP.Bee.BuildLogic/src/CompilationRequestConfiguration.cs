/*
 * Extends the native program configuration with IL2CPP compilation and conversion settings, taking
 * its CodeGen from the compilation settings' build configuration through BeeCodeGens.For. The
 * extension helpers cast configurations to this type when they evaluate their conditions.
 */
using Bee.NativeProgramSupport;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public class CompilationRequestConfiguration : NativeProgramConfiguration
    {
        public CompilationSettings CompilationSettings { get; }
        public SettingsForConversionAndCompilation SettingsForConversionAndCompilation { get; }

        public CompilationRequestConfiguration(CompilationSettings compilationSettings, ToolChain toolChain, SettingsForConversionAndCompilation settingsForConversionAndCompilation, bool lump)
            : base(BeeCodeGens.For(compilationSettings.Configuration), toolChain, lump)
        {
            CompilationSettings = compilationSettings;
            SettingsForConversionAndCompilation = settingsForConversionAndCompilation;
        }

        /// <summary>
        /// A null settings identifier leaves the base identifier as it is. Otherwise the two are
        /// joined with an underscore, so a base of "abc" and a settings identifier of "x" give
        /// "abc_x".
        /// </summary>
        public override string Identifier => (CompilationSettings.Identifier == null) ? base.Identifier : base.Identifier + "_" + CompilationSettings.Identifier;
    }
}
