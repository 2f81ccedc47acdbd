using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.IL2CPPExeCompileCppBuildProgram.Data
{
    /// <summary>
    /// What the compile driver hands the build program through the driver's input data file.
    /// </summary>
    public class IL2CPPExeBuildProgramData
    {
        public Mode Mode;
        public EnvironmentData EnvironmentData;
        public ConversionRequest ConversionRequest;
        public CompilationRequest CompilationRequest;
        public SettingsForConversionAndCompilation SettingsForConversionAndCompilation;
    }

    /// <summary>
    /// Whether the graph converts, compiles C++ already on disk, or converts and compiles the
    /// converter's output.
    /// </summary>
    public enum Mode
    {
        OnlyCompile,
        OnlyConvert,
        ConvertAndCompile,
    }
}
