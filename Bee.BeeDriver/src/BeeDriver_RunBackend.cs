using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bee.BinLog;
using NiceIO;
using Unity.TinyProfiler;

namespace Bee.BeeDriver
{
    public enum BuildResult
    {
        Success,
        Failed,
        RanOutOfDag
    }

    /// <summary>
    /// One node the back end ran, successful or not.
    /// </summary>
    public sealed class NodeFinishedMessage
    {
        public FinishedNode Node { get; internal set; }
        public int ExitCode { get; internal set; }
        public string Output { get; internal set; }
        public string CmdLine { get; internal set; }

        public sealed class FinishedNode
        {
            public string Annotation { get; internal set; }

            /// <summary>
            /// The response file the command line names, relative to the project root; null when none.
            /// </summary>
            public string RspFile { get; internal set; }
        }
    }

    static class BeeDriver_RunBackend
    {
        /// <summary>
        /// Runs the back end once for the request's target, with the new dag when there is one (without
        /// a dag it answers RanOutOfDag), and calls onNodeFinished for every node it ran.
        /// </summary>
        internal static async Task<(List<NodeFinishedMessage>, BuildResult)> RunBackend(InternalState state, NPath pathOfNewDagJsonFile, Action<NodeFinishedMessage> onNodeFinished, Track track)
        {
            // The back end checks the dag against the build program's input data, so that file must be
            // complete, also when its writing was deferred.
            await state.WriteDataForBuildProgramTask.ConfigureAwait(false);
            state.StatusProvider.SetStatusMessage("Running backend");

            // The back end reports through this log rather than its standard output, which the request's
            // StdOutMode may hand straight to the console.
            var binLog = state.BuildStateDirectory.MakeAbsolute().Combine($"backend{state.BackendRunCount++}.binlog").DeleteIfExists();
            var arguments = new List<string> { $"--binlog={binLog.InQuotes()}" };
            if (state.BuildRequest.ContinueBuildingAfterFirstFailure)
                arguments.Add("--continue-on-failure");
            if (pathOfNewDagJsonFile != null)
                arguments.Add($"--dagfile={pathOfNewDagJsonFile.MakeAbsolute().InQuotes()}");
            if (state.BuildRequest.Target != null)
                arguments.Add(state.BuildRequest.Target.InQuotes());

            RunningProgram.Result backendResult;
            using (track.Section("await Backend"))
                backendResult = await state.BuildRequest.BackendProgram.Start(state.BuildRequest.ProjectRoot, arguments.ToArray()).WaitForExitAsync(state.CancellationToken).ConfigureAwait(false);

            var messages = new List<NodeFinishedMessage>();
            BuildResult? result = null;
            foreach (var line in BinLogFile.Read(binLog.ToString()))
            {
                if (line.BuildResult != null)
                {
                    result = Enum.Parse<BuildResult>(line.BuildResult);
                    continue;
                }

                var message = new NodeFinishedMessage
                {
                    Node = new NodeFinishedMessage.FinishedNode { Annotation = line.Annotation, RspFile = line.RspFile },
                    ExitCode = line.ExitCode,
                    Output = line.Output,
                    CmdLine = line.CmdLine
                };
                messages.Add(message);
                onNodeFinished?.Invoke(message);
            }

            // A back end that ends without a result crashed; its own output says why.
            if (result == null)
                throw new BeeDriverException($"Backend exited with code {backendResult.ExitCode} without a build result.\n{backendResult.Output}");
            return (messages, result.Value);
        }
    }
}
