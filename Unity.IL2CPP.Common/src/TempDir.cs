using System;
using System.IO;
using NiceIO;

namespace Unity.IL2CPP.Common;

public static class TempDir
{
    /// <summary>
    /// The folder under the system temp folder that holds this program's temporary files; made on
    /// first read.
    /// </summary>
    public static NPath Il2CppTemporaryDirectoryRoot => Path.GetTempPath().ToNPath().Combine("il2cpp").EnsureDirectoryExists();

    /// <summary>
    /// Cleaning up must not fail the work that used the folder: an entry still held open (by a
    /// process that is exiting, or a scanner) is left behind.
    /// </summary>
    public static void ForgivingCleanDirectory(NPath directory, bool deleteRootDirectory)
    {
        try
        {
            if (deleteRootDirectory)
                directory.Delete();
            else
                directory.DeleteContents();
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
        }
    }
}
