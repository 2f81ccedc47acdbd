/*
 * Defines the serializable pieces of a build graph: enums for action kinds, caching modes, input
 * flags and scanner kinds; MemoryPack records for scanners, shared resources and glob signatures;
 * and a builder that interns strings. The builder hands out indices from GetIndex until
 * GetStringTable freezes the table, after which GetIndex throws.
 */
using MemoryPack;
using System.Collections.Immutable;

namespace Bee.BuildGraph;

public enum ActionType
{
    RunShellCommand,
    WriteFile,
    CopyFiles,
    RunRPCCommand,
}

public enum CachingMode
{
    None,
    ByLeafInputs,
    ByDirectInputs,
}

[MemoryPackable]
public partial record Scanner
{
    public ScannerKind Kind;
    public bool BareMeansSystem { get; set; }
    public string[]? IncludePaths { get; set; }
}

[Flags]
public enum InputFlag
{
    None = 0,
    UseTimestamp = 1 << 1,
    PrintContentsOnFailure = 1 << 3,
}

public enum ScannerKind
{
    None,
    Cpp,
    Generic,
};

[MemoryPackable]
public partial record SharedResource
{
    public required string Annotation { get; init; }
    public string? CreateAction { get; init; }
    public string? DestroyAction { get; init; }
}

[MemoryPackable]
public partial record GlobSignature
{
    public required string Path { get; init; }
    public string? Filter { get; set; }
    public bool Recurse { get; init; }
}

public class StringTableBuilder
{
    string[]? StringTable = null;
    /// <summary>
    /// A repeated string gets its existing index and a new one is appended, so "a", "b", "a" yields
    /// 0, 1, 0, matching positions in the final array.
    /// </summary>
    public int GetIndex(string input)
    {
        if(ReverseStringTable == null)
        {
            throw new Exception("GetIndex() cannot be used after calling GetStringTable()");
        }
        if(ReverseStringTable.TryGetValue(input, out int value))
        {
            return value;
        }
        // The dictionary and list grow together, so Count is the next free position.
        int index = ReverseStringTable.Count;
        ReverseStringTable[input] = index;
        StringTableBeingBuilt.Add(input);
        return index;
    }

    /// <summary>
    /// The array is built once and the building structures are dropped; later calls return the same
    /// array.
    /// </summary>
    public string[] GetStringTable()
    {
        if(StringTable != null)
        {
            return StringTable;
        }
        StringTable = StringTableBeingBuilt.ToArray();
        ReverseStringTable = null;
        StringTableBeingBuilt = null;
        return StringTable;
    }
    List<string>? StringTableBeingBuilt = new List<string>();
    Dictionary<string, int>? ReverseStringTable = new Dictionary<string, int>();
}
