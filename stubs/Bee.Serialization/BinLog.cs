// Stand-in for the build system's build log (outside code): the back end writes one JSON line per node
// it ran and a last line with the build result; the driver reads them back after the back end exits.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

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
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToLine(BinLogMessage message) => JsonSerializer.Serialize(message, Options);

        public static BinLogMessage[] Read(string path) =>
            File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => JsonSerializer.Deserialize<BinLogMessage>(l, Options)).ToArray() : new BinLogMessage[0];
    }
}
