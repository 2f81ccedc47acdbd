/*
 * Disposable helpers for temporary files. TempDirContext wraps a given directory, gives out random
 * names inside it, and on Dispose cleans either the contents or the whole directory, unless
 * noClean was set. TempFile picks a random name under the shared il2cpp temp root that is not in
 * use yet, and deletes that file on Dispose.
 */
using System;
using NiceIO;

namespace Unity.IL2CPP.Common;

public sealed class TempDirContext : IDisposable
{
    public readonly NPath Directory;
    private readonly bool _noClean;
    private readonly bool _deleteRootDirectory;

    internal TempDirContext(NPath directory, bool noClean, bool deleteRootDirectory)
    {
        this.Directory = directory;
        this._noClean = noClean;
        this._deleteRootDirectory = deleteRootDirectory;
    }

    public void Dispose()
    {
        // Cleaning goes through ForgivingCleanDirectory, so an entry that is still held open does
        // not make Dispose throw.
        if (!_noClean && Directory.Exists())
            TempDir.ForgivingCleanDirectory(Directory, _deleteRootDirectory);
    }

    public NPath CreateRandomFile()
    {
        return RandomPath().CreateFile();
    }

    public NPath RandomPath()
    {
        return Directory.Combine(System.IO.Path.GetRandomFileName());
    }
}

public sealed class TempFile : IDisposable
{
    public readonly NPath Path;

    private TempFile(NPath path)
    {
        this.Path = path;
    }

    public static TempFile CreateRandom()
    {
        var temporaryFile = TempDir.Il2CppTemporaryDirectoryRoot.Combine(System.IO.Path.GetRandomFileName());
        // The loop retries until the name is free. No file is created here, so Dispose deletes
        // something only if the caller wrote to Path.
        while (temporaryFile.Exists())
            temporaryFile = TempDir.Il2CppTemporaryDirectoryRoot.Combine(System.IO.Path.GetRandomFileName());

        return new(temporaryFile);
    }

    public void Dispose()
    {
        if (Path.Exists())
            Path.Delete();
    }
}
