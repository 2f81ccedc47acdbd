using Bee.Core;
using Bee.Tools;
using NiceIO;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    /// <summary>
    /// The usym file maps addresses in a built program back to the generated C++ and the managed
    /// code it came from. usymtool, shipped beside the converter, makes it from the program's
    /// symbols and the generated C++ folder.
    /// </summary>
    public static class Usymtool
    {
        public static IDeployable Setup(NPath symbolFile, EnvironmentData environmentData, SettingsForConversionAndCompilation settings, NPath generatedCppDir, NPath outputDirectory, NPath il2cppFileRoot)
        {
            var usymtool = environmentData.DirectoryHoldingIL2CPP.ToNPath().Combine("usymtool" + HostPlatform.Exe);
            var usymFile = outputDirectory.Combine(symbolFile.FileNameWithoutExtension + ".usym");

            Backend.Current.AddShellCommandAction(new ShellCommandArgs
            {
                Name = "Usymtool",
                DisplayName = $"Generating usym {usymFile}",
                Command = usymtool.InQuotes(SlashMode.Native),
                Arguments =
                {
                    "-symbolFile", symbolFile.InQuotes(SlashMode.Native),
                    "-il2cppOutput", generatedCppDir.InQuotes(SlashMode.Native),
                    "-il2cppFileRoot", il2cppFileRoot.InQuotes(SlashMode.Native),
                    "-output", usymFile.InQuotes(SlashMode.Native),
                },
                // The symbols come from another action (dsymutil, objcopy or the link itself), so
                // this runs after it.
                Inputs = { symbolFile, usymtool },
                Outputs = { usymFile },
            });

            return new DeployableFile(usymFile);
        }
    }
}
