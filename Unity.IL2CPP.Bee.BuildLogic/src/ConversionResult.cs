/*
 * Groups the three file bundles produced by a conversion: generated sources, metadata files and
 * symbol files, each read from disk. The constructor is private, so instances come only from the
 * factories. The request-based factory picks the three directories and delegates to the path-based
 * one.
 */
using NiceIO;
using Unity.IL2CPP.Api;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public sealed class ConversionResult
    {
        public FilesBundle GeneratedCpp { get; }
        public FilesBundle MetadataFiles { get; }
        public FilesBundle SymbolFiles { get; }

        private ConversionResult(FilesBundle generatedCpp, FilesBundle metadataFiles, FilesBundle symbolFiles)
        {
            this.MetadataFiles = metadataFiles;
            this.GeneratedCpp = generatedCpp;
            this.SymbolFiles = symbolFiles;
        }

        public static ConversionResult ConversionResultReadFromDisk(ConversionRequest conversionRequest, SettingsForConversionAndCompilation settingsForConversionAndCompilation)
        {
            return ConversionResultReadFromDisk(conversionRequest.Generatedcppdir, settingsForConversionAndCompilation.DataFolder, conversionRequest.SymbolsFolder);
        }

        /// <summary>
        /// Generated sources use ReadFromDisk with "cpp" first, so a dummy .cpp path is included
        /// whenever no .cpp file exists, even if .c or .h files do. Metadata and symbols take every
        /// file recursively and never get a dummy.
        /// </summary>
        public static ConversionResult ConversionResultReadFromDisk(NPath generatedcppDir, NPath dataDir, NPath symbolDir)
        {
            return new ConversionResult(
                FilesBundle.ReadFromDisk(generatedcppDir, new[] { "cpp", "c", "mm", "m", "h" }),
                FilesBundle.ReadFromDiskIfFilesExist(dataDir),
                FilesBundle.ReadFromDiskIfFilesExist(symbolDir)
                );
        }
    }
}
