/*
 * Carries the outcome of a build: overall success, per-node finished messages, driver messages
 * from the build program and updaters, data read from the build program output, the dag json path
 * and a task writing profiler output. Results built for failures leave BuildRequest and
 * DataFromBuildProgram at their defaults and have no node messages. ToString and WriteSummary turn
 * a result into readable text.
 */
using System;
using System.IO;
using System.Linq;
using Bee.BinLog;
using Bee.Serialization;
using System.Threading.Tasks;
using NiceIO;
using static ProcessExtensions;

namespace Bee.BeeDriver
{
    public sealed class BeeDriverResult
    {
        public BuildRequest BuildRequest { get; internal set; }

        public NodeFinishedMessage[] NodeFinishedMessages { get; internal set; } = { };

        public Message[] BeeDriverMessages { get; internal set; } = { };

        /// <summary>
        /// Failure results keep this default rather than data read from disk.
        /// </summary>
        public ObjectsFromDisk DataFromBuildProgram { get; internal set; } = new ObjectsFromDisk(null);

        public bool Success { get; internal set; }

        public string DagJsonFile { get; internal set; }

        // The result of this task will be null if no profiler output file was generated
        public Task<string> ProfileOutputWritingTask { get; set; } = Task.FromResult<string>(null);

        public sealed class Message
        {
            public Message(string text, MessageKind kind)
            {
                Text = text;
                Kind = kind;
            }

            public string Text { get; }

            public MessageKind Kind { get; }

            public override string ToString()
            {
                return $"{Kind}: {Text}";
            }
        }

        public enum MessageKind
        {
            Warning,
            Error
        }

        public override string ToString()
        {
            // A failed build with one error prints "Failed: " and then "Error: " followed by the
            // message text on the next line.
            return $"{(Success ? "Success" : "Failed")}: \n{BeeDriverMessages.Select(m => m.ToString()).SeparateWith("\n")}";
        }

        /// <summary>
        /// Prints overall counts, every driver message, then details for at most
        /// maxFailedNodesToReport failed nodes, in the order they appear in NodeFinishedMessages.
        /// </summary>
        public void WriteSummary(TextWriter textWriter, int maxFailedNodesToReport = 1)
        {
            var failedNodes = NodeFinishedMessages.Where(r => r.ExitCode != 0).ToArray();
            textWriter.WriteLine($"Build {(Success ? "succeeded" : "failed")} with {NodeFinishedMessages.Count(r => r.ExitCode == 0)} successful nodes and {failedNodes.Length} failed ones");

            foreach (var msg in BeeDriverMessages)
            {
                textWriter.WriteLine($"{msg.Kind}: {msg.Text}");
            }

            var shownFailedNodes = failedNodes.Take(maxFailedNodesToReport);
            foreach (var failedNode in shownFailedNodes)
            {
                textWriter.WriteLine($"Annotation: {failedNode.Node.Annotation}");
                textWriter.WriteLine($"Cmdline: {failedNode.CmdLine}");
                textWriter.WriteLine($"ExitCode: {failedNode.ExitCode}");
                if (failedNode.Node.RspFile != null)
                {
                    // A response file path is resolved against ProjectRoot; failure results have
                    // no node messages, so this line is only reached on results that carry a
                    // BuildRequest.
                    var rspPath = new NPath(failedNode.Node.RspFile).MakeAbsolute(BuildRequest.ProjectRoot);
                    textWriter.WriteLine($"rsp at {rspPath}:");
                    textWriter.WriteLine(rspPath.FileExists() ? rspPath.ReadAllText() : "not found");
                }

                textWriter.WriteLine($"Stdout: \n{failedNode.Output}");
            }
        }
    }
}
