// Stand-in for the build system's build log (outside code): the back end writes one JSON line per node
// it ran and a last line with the build result; the driver reads them back after the back end exits.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Bee.Serialization;

namespace Bee.BinLog
{
    public class BinLogMessage
    {
        public string Annotation;
        public int ExitCode;
        public string Output;
        public string CmdLine;
        public string RspFile;

        // Set only on the last line: "Success", "Failed" or "RanOutOfDag".
        public string BuildResult;
    }

    public static class BinLogFile
    {
        public static string ToLine(BinLogMessage message) => JsonSerializer.Serialize(message, ObjectsFromDisk.Options);

        public static BinLogMessage[] Read(string path) =>
            File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => JsonSerializer.Deserialize<BinLogMessage>(l, ObjectsFromDisk.Options)).ToArray() : new BinLogMessage[0];
    }
}
