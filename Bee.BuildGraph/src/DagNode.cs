using System;
using System.Collections.Generic;
using MemoryPack;

namespace Bee.BuildGraph;

[MemoryPackable]
public partial class DagNode
{
    /// <summary>
    /// MemoryPack writes members in declaration order, so reordering, inserting or removing
    /// properties changes the binary layout that stored graphs were written with.
    /// </summary>
    public CachingMode CachingMode { get; init; }

    // This is for build profiling, not really needed for build graph purposes
    public string Annotation { get; init; } = "";

    // This is for build profiling, not really needed for build graph purposes
    public string DisplayName { get; init; } = "";

    /// <summary>
    /// Has no default, so this stays null unless assigned, unlike the empty-string properties
    /// above.
    /// </summary>
    public string Action { get; set; }

    public ActionType? ActionType { get; set; }


    /// <summary>
    /// The offset is a long but the length an int, so a payload may start beyond 2 GB while each is
    /// capped at int.MaxValue bytes.
    /// </summary>
    public long PayloadOffset { get; set; }
    public int PayloadLength { get; set; }
    public int Index { get; set; }
    public int[] Inputs { get; set; } = Array.Empty<int>();
    public InputFlag[] InputFlags { get; init; } = Array.Empty<InputFlag>();

    public int[] Outputs { get; set; } = Array.Empty<int>();

    public int[] OutputFlags { get; init; } = Array.Empty<int>();

    public int[] TargetDirectories { get; set; } = Array.Empty<int>();

    public int[] TargetDirectoryFlags { get; init; } = Array.Empty<int>();

    public bool AllowUnexpectedOutput { get; init; }

    public int[] AllowedOutputSubstrings { get; set; } = Array.Empty<int>();

    public int[] ConcurrencyPools { get; set; } = Array.Empty<int>();

    public int SchedulingPointModifier { get; set; }

    public KeyValuePair<int, int>[] EnvironmentVariables { get; init; } = Array.Empty<KeyValuePair<int, int>>();

    public KeyValuePair<int, int>[] EnvironmentVariablesWhichDontAffectOuputs { get; init; } = Array.Empty<KeyValuePair<int, int>>();

    /// <summary>
    /// Dependencies should always be considered prerequisites in the sense that these nodes
    /// need to be completed before the that node can start to build. I.e. "dependency" != "dependent".
    /// </summary>
    public int[] ToBuildDependencies { get; set; } = Array.Empty<int>();

    public int[] ToUseDependencies { get; set; } = Array.Empty<int>();

    public bool RunBeforeDependentNodeLeafInputIsCalculated { get; init; }

    public int[] StatSignatures { get; set; } = Array.Empty<int>();

    public int[] FileSignatures { get; init; } = Array.Empty<int>();

    public GlobSignature[] GlobSignatures { get; init; } = Array.Empty<GlobSignature>();

    public int[] SharedResources { get; init; } = Array.Empty<int>();

    public int ScannerIndex { get; init; }
}
