/*
 * ReadNativeFunctions keeps implementation text; OnlyReadEnabled skips commented-out signatures.
 * Both default off.
 */
namespace Unity.IL2CPP.InternalizedMapping;

public class MappingReaderOptions()
{
    public bool ReadNativeFunctions { get;  set; } = false;
    public bool OnlyReadEnabled { get; set; } = false;

    public static MappingReaderOptions Default { get; } = new MappingReaderOptions();
}
