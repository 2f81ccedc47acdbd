/*
 * Serializable MemoryPack record holding two strings and an input-file flag.
 */
using MemoryPack;

namespace Bee.BuildGraph;

[MemoryPackable]
public partial record FileSignature
{
    public string File { get; set; }
    public string BuildProgram { get; set; }

    public bool IsInputFile { get; set; }
}
