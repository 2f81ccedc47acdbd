/*
 * Bundles what ReadMapping gathers: keyed mappings, per-file method order, and which scanned
 * headers held mappings or none.
 */
using System.Collections.ObjectModel;
using NiceIO;

namespace Unity.IL2CPP.InternalizedMapping;

public class MappingReaderResults
{
    public required MappingTable Table;
    public required MappingOrderingTable OrderingTable;
    public required ReadOnlyCollection<NPath> FilesWithMappings;
    public required ReadOnlyCollection<NPath> FilesWithoutMappings;
}
