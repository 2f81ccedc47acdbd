// Stand-in for the build system's dag file handling (outside code): the front end writes the graph
// as Bee.BuildGraph.DagGeneralData serialized to JSON, and the back-end stand-in reads it back.
using System.IO;
using System.Text.Json;
using Bee.BuildGraph;

namespace Bee.Serialization
{
    public static class DagJson
    {
        public static void Write(DagGeneralData data, string path) => File.WriteAllText(path, JsonSerializer.Serialize(data, ObjectsFromDisk.Options));

        public static DagGeneralData Read(string path) => JsonSerializer.Deserialize<DagGeneralData>(File.ReadAllText(path), ObjectsFromDisk.Options);
    }
}
