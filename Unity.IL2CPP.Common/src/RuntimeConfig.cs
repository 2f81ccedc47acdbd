/*
 * Writes the .NET runtimeconfig.json file that sits next to an executable and names its target
 * framework and runtime version. Three overloads take their values from a comparison profile, an
 * SDK install or explicit strings. Each passes a directory, assembly name, framework moniker and
 * runtime version to the four-argument overload, which does the only write.
 */
using NiceIO;
using Unity.IL2CPP.Common.Profiles;
using static NetCoreInstall;

namespace Unity.IL2CPP.Common;

public static class RuntimeConfig
{
    /// <summary>
    /// Doubled braces are string.Format escapes that come out as single braces; {0} receives the
    /// framework moniker and {1} the runtime version.
    /// </summary>
    private const string NetCoreRuntimeConfigJson = @"{{""runtimeOptions"": {{""tfm"": ""{0}"",""framework"": {{""name"": ""Microsoft.NETCore.App"",""version"": ""{1}""}}}}}}";

    public static void GenerateRuntimeConfig(NetCoreProfile profile, NPath executable)
    {
        GenerateRuntimeConfig(executable.Parent, executable.FileNameWithoutExtension, profile.NetCoreComparisonProfile.Install.TargetFramework, profile.NetCoreComparisonProfile.Install.RuntimeVersion);
    }

    public static void GenerateRuntimeConfig(this NetCoreSdkInstallBase install, NPath executable)
    {
        GenerateRuntimeConfig(executable.Parent, executable.FileNameWithoutExtension, install.TargetFramework, install.RuntimeVersion);
    }

    public static void GenerateRuntimeConfig(NPath executable, string tfm, string runtimeVersion)
    {
        GenerateRuntimeConfig(executable.Parent, executable.FileNameWithoutExtension, tfm, runtimeVersion);
    }

    /// <summary>
    /// The file is named after the assembly: for example, the executable out/App.exe gives
    /// out/App.runtimeconfig.json.
    /// </summary>
    public static void GenerateRuntimeConfig(NPath destinationDirectory, string assemblyName, string tfm, string runtimeVersion)
    {
        destinationDirectory.Combine($"{assemblyName}.runtimeconfig.json").WriteAllText(string.Format(NetCoreRuntimeConfigJson, tfm, runtimeVersion));
    }
}
