/*
 * Dictionary wrappers for parsed mappings. MappingTable looks mappings up by method text and
 * assembly name, while the ordering tables record, per header path, each method's position within
 * its file.
 */
using System.Collections.Generic;
using System.Linq;

namespace Unity.IL2CPP.InternalizedMapping;

// C# files order does not have any relevance.
public class FileOrderingTable : Dictionary<string, int>;

/// <summary>
/// Keyed by header path relative to the scanned directory's parent, with forward slashes.
/// </summary>
public class MappingOrderingTable : Dictionary<string, FileOrderingTable>;

public class MappingTable(Dictionary<MappingKey, MappingData> table)
{
    public MappingTable() : this(new Dictionary<MappingKey, MappingData>()) { }

    private readonly Dictionary<MappingKey, MappingData> _table = table;

    public IEnumerable<KeyValuePair<MappingKey, MappingData>> Items => _table;
    /// <summary>
    /// Copies the values into a new array on every access.
    /// </summary>
    public MappingData[] Data => _table.Values.ToArray();

    public bool TryGetValue(in MappingKey key, out MappingData data)
    {
        return _table.TryGetValue(key, out data);
    }

    public bool TryGetValue(string method, string assemblyName, out MappingData data)
    {
        MappingKey key = new MappingKey
        {
            Method = method,
            AssemblyName = assemblyName
        };

        return TryGetValue(key, out data);

    }


    public int Count => _table.Count;
}
