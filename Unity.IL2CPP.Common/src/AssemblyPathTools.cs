/*
 * Builds paths to the build outputs of projects whose folders come from
 * Il2CppSpecificUtilities.GetIl2CppProjectDirectory, using the layout
 * bin/<configuration>/<tfm>/[subdir]/<name><extension>. Every public method except the CI-artifact
 * helper ends in the private GetAssemblyPath, which fills each missing piece in order:
 * configuration, TFM, assembly name, extension, then subdirectory. Only TFM and extension
 * inference read the disk, and both throw InvalidOperationException when the disk does not settle
 * the answer. Executables use .exe on Windows and no extension elsewhere, while library lookups
 * always use .dll.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using Unity.IL2CPP.Common;
using Unity.IL2CPP.Utilities;
using NiceIO;

namespace Unity.IL2CPP.Common
{
    public static class AssemblyPathTools
    {
        public static NPath GetDeployedExecutablePathInCIArtifacts(string nameWithoutExtension, string tfm)
        {
            // Skips the bin layout and goes straight into the CI publish tree, keyed by TFM and
            // PlatformUtils.VersionlessRid; on Windows the file name gets .exe appended.
            return CommonPaths.Il2CppRoot.Combine($"CI/artifacts/publish_ci/build/deploy/{tfm}/{PlatformUtils.VersionlessRid}/publish/{nameWithoutExtension}{ExtensionWithDotForCurrentPlatform()}");
        }

        public static NPath GetExecutablePathWithDefaultTFM(string projectName)
        {
            return GetExecutablePath(projectName, NetCoreInstall.Current.TargetFramework);
        }

        public static NPath GetPublishedExecutablePathWithDefaultTFM(string projectName)
        {
            return GetPublishedExecutablePath(projectName, NetCoreInstall.Current.TargetFramework);
        }

        public static NPath GetNativeExecutablePathWithDefaultTFM(string projectName)
        {
            var publishedPath = GetPublishedExecutablePathWithDefaultTFM(projectName);

            return publishedPath.Parent.Parent.Combine("native").Combine(publishedPath.FileName);
        }

        public static NPath GetToolLibraryPathWithDefaultTFM(string projectName)
        {
            return GetLibraryPath(projectName, NetCoreInstall.Current.TargetFramework);
        }

        public static NPath GetExecutablePath(string projectName, string tfm = null, string configuration = null, string assemblyName = null)
        {
            return GetExecutablePath(Il2CppSpecificUtilities.GetIl2CppProjectDirectory(projectName).ToNPath(), tfm, configuration, assemblyName);
        }

        public static NPath GetPublishedExecutablePath(string projectName, string tfm = null, string configuration = null, string assemblyName = null)
        {
            // Passing the extension explicitly means no disk probe happens here, and the
            // <platform>-<arch>/publish subdirectory is placed below the TFM folder.
            return GetAssemblyPath(Il2CppSpecificUtilities.GetIl2CppProjectDirectory(projectName).ToNPath(), tfm, configuration, assemblyName, ExtensionWithDotForCurrentPlatform(), RelativePublishedPath());
        }

        public static NPath GetExecutablePath(NPath projectDirectory, string tfm = null, string configuration = null, string assemblyName = null)
        {
            return GetAssemblyPath(projectDirectory, tfm, configuration, assemblyName, ExtensionWithDotForCurrentPlatform());
        }

        public static NPath GetLibraryPathWithSameTFMAsCurrentProcess(string projectName, string configuration = null, string assemblyName = null)
        {
            // Uses the name of PlatformUtils.ExecutingProfile as the TFM instead of the .NET
            // install's target framework.
            return GetLibraryPath(projectName, PlatformUtils.ExecutingProfile.Name, configuration, assemblyName);
        }

        public static NPath GetLibraryPath(string projectName, string tfm = null, string configuration = null, string assemblyName = null)
        {
            return GetLibraryPath(Il2CppSpecificUtilities.GetIl2CppProjectDirectory(projectName).ToNPath(), tfm, configuration, assemblyName);
        }

        public static NPath GetLibraryPath(NPath projectDirectory, string tfm = null, string configuration = null, string assemblyName = null)
        {
            // Libraries are fixed to .dll, so no extension probe runs.
            return GetAssemblyPath(projectDirectory, tfm, configuration, assemblyName, ".dll");
        }

        public static NPath GetAssemblyPath(NPath projectDirectory, string tfm = null, string configuration = null, string assemblyName = null, string extensionWithDot = null)
        {
            // A null subdirectory puts the result directly in the TFM folder.
            return GetAssemblyPath(projectDirectory, tfm, configuration, assemblyName, extensionWithDot, null);
        }

        private static NPath GetAssemblyPath(NPath projectDirectory, string tfm = null, string configuration = null, string assemblyName = null, string extensionWithDot = null, NPath subDirUnderTFM = null)
        {
            if (configuration == null)
            {
                configuration = GetExecutingConfiguration();
            }

            NPath configurationDirectory = projectDirectory.Combine("bin", configuration);

            // TFM inference lists the subfolders of the configuration directory, so it has to run
            // after the configuration is settled.
            if (tfm == null)
            {
                tfm = AttemptToInferTFM(configurationDirectory);
            }

            if (assemblyName == null)
            {
                // Defaults to the last path segment; for example, a project folder ending in
                // "il2cpp" gives the name "il2cpp".
                assemblyName = projectDirectory.FileName;
            }

            NPath tfmDir = configurationDirectory.Combine(tfm);

            if (extensionWithDot == null)
            {
                // The probe needs the final TFM and name, and it runs before the subdirectory is
                // appended, so it always looks in the TFM folder itself.
                extensionWithDot = AttemptToInferExtensionWithDot(tfmDir, assemblyName);
            }

            if (subDirUnderTFM != null)
            {
                tfmDir = tfmDir.Combine(subDirUnderTFM);
            }

            return tfmDir.Combine(assemblyName + extensionWithDot);
        }

        /// <summary>
        /// Outside Windows the executable has no extension, so the name is used bare.
        /// </summary>
        private static string ExtensionWithDotForCurrentPlatform()
        {
            if (!PlatformUtils.IsWindows())
            {
                return string.Empty;
            }

            return ".exe";
        }

        /// <summary>
        /// Prefers the platform executable over a .dll when both exist. On non-Windows the first
        /// probe checks the bare name.
        /// </summary>
        private static string AttemptToInferExtensionWithDot(NPath tfmDir, string assemblyName)
        {
            var withExe = ExtensionWithDotForCurrentPlatform();
            if (tfmDir.Combine(assemblyName + withExe).FileExists(""))
            {
                return withExe;
            }
            else if (tfmDir.Combine(assemblyName + ".dll").FileExists(""))
            {
                return ".dll";
            }
            else
            {
                throw new InvalidOperationException($"Could not determine the extension of {assemblyName} by looking for the assembly in {tfmDir}");
            }
        }

        private static string AttemptToInferTFM(NPath configurationDirectory)
        {
            NPath[] tfmDirs = configurationDirectory.Directories(false).ToArray();
            // With several TFM folders, only the one named exactly like
            // NetCoreInstall.Current.TargetFramework is accepted. For example, folders "A" and "B"
            // with current framework "B" give "B", and with current framework "C" it throws.
            if (tfmDirs.Length > 1)
            {
                NPath chosenProfileDirMatchingTFM = tfmDirs.FirstOrDefault(d => d.FileName == NetCoreInstall.Current.TargetFramework);
                if (chosenProfileDirMatchingTFM != null)
                {
                    return chosenProfileDirMatchingTFM.FileName;
                }

                throw new InvalidOperationException($"Cannot infer TFM for multi targeted projects.  You must specific the TFM : {configurationDirectory}");
            }
            else if (tfmDirs.Length == 0)
            {
                throw new InvalidOperationException($"Cannot infer TFM.  No TFM dirs existed in : {configurationDirectory}");
            }

            // Exactly one folder is taken as the TFM even if it differs from the current
            // framework.
            return tfmDirs[0].FileName;
        }

        private static string GetExecutingConfiguration()
        {
            // Always "Release", so outputs of other configurations are found only when a caller
            // passes the configuration.
            return "Release";
        }

        /// <summary>
        /// For example, PlatformName "win" and Architecture "x64" give win-x64/publish.
        /// </summary>
        private static NPath RelativePublishedPath() => $"{NetCoreInstall.Current.PlatformName}-{NetCoreInstall.Current.Architecture}".ToNPath().Combine("publish");
    }
}
