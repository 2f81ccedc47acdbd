/*
 * Holds a build graph's nodes, signatures, scanners and string table as one
 * MemoryPack-serializable object, rebuilt from bytes by Deserialize. MemoryPack's default layout
 * follows member declaration order, so reordering or inserting members changes the byte format.
 */
using System;
using System.Collections.Generic;
using MemoryPack;

namespace Bee.BuildGraph
{
    [MemoryPackable]
    public partial class DagGeneralData
    {
        public string PayloadsFile { get; init; }

        public int Identifier { get; init; }

        public Dictionary<string, int> TargetDirectoryToNodeIndex { get; init; } = [];

        /// <summary>
        /// Collection members start empty rather than null, so a freshly constructed instance can
        /// be enumerated without null checks.
        /// </summary>
        public DagNode[] DagNodes { get; set; } = [];
        /// <summary>
        /// Unlike its neighbours, this has no initializer and stays null unless assigned or
        /// deserialized.
        /// </summary>
        public int[] DefaultNodes { get; set; }
        public string StructuredLogFileName { get; set; } = "";
        public System.Collections.Immutable.ImmutableHashSet<string> EnvironmentVariableSignatures { get; set; } = System.Collections.Immutable.ImmutableHashSet<string>.Empty;
        public System.Collections.Immutable.ImmutableHashSet<string> ContentDigestExtensions { get; set; } = System.Collections.Immutable.ImmutableHashSet<string>.Empty;
        public int[] StatSignatures { get; set; } = [];
        public FileSignature[] FileSignatures { get; set; } = [];
        public GlobSignature[] GlobSignatures { get; set; } = [];
        public SharedResource[] SharedResources { get; set; } = [];
        public Scanner[] Scanners { get; set; } = [];
        public string[] StringTable = [];

        public static DagGeneralData Deserialize(byte[] data)
        {
            // A null deserialization result becomes an InvalidOperationException, so callers never
            // receive null.
            return MemoryPackSerializer.Deserialize<DagGeneralData>(data) ?? throw new InvalidOperationException();
        }
    }
}
