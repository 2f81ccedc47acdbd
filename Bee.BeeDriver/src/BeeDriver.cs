/*
 * Runs a build asynchronously by alternating between a backend run and a build program that
 * regenerates the dag, until the backend no longer runs out of dag. BuildAsync writes the build
 * program's input data file, then starts EntryPoint, whose loop calls
 * BeeDriver_RunBackend.RunBackend, runs ExecuteBuildProgram when the backend reports RanOutOfDag,
 * and optionally lets source file updaters fix failed nodes before running again. All steps share
 * one InternalState: the request, cancellation token, status provider, profiler and the
 * dag-related file paths. Exceptions are turned into failed results by AwaitAndCatchExceptions,
 * except cancellation, which propagates.
 */
using Bee.BinLog;
using Bee.Core;
using Bee.Serialization;
using System.Threading.Tasks;
using System.Threading;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using static ProcessExtensions;
using Bee.GenericJsonFiles;
using NiceIO;
using Unity.TinyProfiler;

namespace Bee.BeeDriver
{
    public static class BeeDriver
    {
        /// <summary>
        /// Returns at once with a running task and a status provider; the build's outcome is read
        /// from ActiveBuild.TaskObject. A null BuildStateDirectory throws ArgumentNullException
        /// synchronously, before any task starts.
        /// </summary>
        public static ActiveBuild BuildAsync(BuildRequest buildRequest, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The scope covers all synchronous setup, including the part of EntryPoint that runs
            // before its first await, so a post to the caller's SynchronizationContext during that
            // time is reported with this message.
            using (new TemporarilyBlockAllSchedulingToSynchronizationContext("It looks like some code inside the BeeDriver has captured the SynchronizationContext and posted something to it. Most likely it called await without .ConfigureAwait(false)"))
            {
                // Completed by WriteDataForBuildProgram and exposed through
                // state.WriteDataForBuildProgramTask, so work that needs the input data file can
                // wait for it to be written.
                var dagGenerationCompletionSource = new TaskCompletionSource<int>();

                NPath buildStateDirectory = new NPath(buildRequest.BuildStateDirectory ?? throw new ArgumentNullException("BuildStateDirectory"));

                // For BuildStateDirectory "out" and DagName "main" the files below become
                // out/main.dag, out/main.dag.json, out/main-inputdata.json and
                // out/main.dag.outputdata.
                string pathWithoutExtension = buildStateDirectory + "/" + buildRequest.DagName;

                var state = new InternalState
                {
                    BuildRequest = buildRequest,
                    StatusProvider = new StatusProvider(),
                    CancellationToken = cancellationToken,
                    MainProfiler = new TinyProfiler2(),
                    WriteDataForBuildProgramTask = dagGenerationCompletionSource.Task,
                    BuildStateDirectory = buildStateDirectory,
                    DagFile = (pathWithoutExtension + ".dag"),
                    DagJsonFile = (pathWithoutExtension + ".dag.json"),
                    InputDataFile = (pathWithoutExtension + "-inputdata.json"),
                    OutputDataFile = (pathWithoutExtension + ".dag.outputdata")
                };

                //this needs to happen after assigning to state, because the BuildProgramConfiguration
                //will be consumed to build up the datas that need to be written.

                if (!buildRequest.DeferDagVerification)
            {
                // Without deferral the input data is fully written before the build task is
                // started.
                WriteDataForBuildProgram(state,  dagGenerationCompletionSource);
            }

                var ab = new ActiveBuild
                {
                    CurrentStatusProvider = state.StatusProvider,
                    TaskObject = AwaitAndCatchExceptions(async () => await EntryPoint(state).ConfigureAwait(false))
                };

            if (buildRequest.DeferDagVerification)
            {
                // With deferral the build task is already running while the input data is written
                // here on the calling thread.
                WriteDataForBuildProgram(state, dagGenerationCompletionSource);
            }

            return ab;
            }
        }

        /// <summary>
        /// Reads the build program's output file on the thread pool; it is restarted after every
        /// build program run so it always reflects the latest output.
        /// </summary>
        static Task<ObjectsFromDisk> ReadBuildProgramOutputAsync(InternalState state)
        {
            return Task.Run(() =>
            {
                return new ObjectsFromDisk(state.OutputDataFile.ToString());
            }, state.CancellationToken);
        }

        /// <summary>
        /// Calls each registered data producer in order, each inside a profiler section named after
        /// its method, and collects every non-null object keyed by its runtime type. All objects
        /// are then written to InputDataFile in one go before the completion source is signalled;
        /// an exception from a producer leaves the completion source unsignalled.
        /// </summary>
        static void WriteDataForBuildProgram(InternalState state, TaskCompletionSource<int> dagGenerationCompletionSource)
        {

            var toDisk = new ObjectsToDisk();
            foreach (var data in state.BuildRequest.DataForBuildProgram.Storage)
            {
                using (state.MainProfiler.Section(data.Method.Name))
                {
                    foreach (var obj in data.Invoke())
                    {
                        if (obj != null)
                            toDisk.Add(obj.GetType(), obj);
                    }
                }
            }

            using (state.MainProfiler.Section("WriteJson"))
            {
                toDisk.Write(state.InputDataFile.ToString());
            }

            dagGenerationCompletionSource.SetResult(0);
        }

        /// <summary>
        /// Loops until a backend run neither runs out of dag nor has its failures fixed by source
        /// file updaters, then combines the node messages gathered over all runs into one result.
        /// </summary>
        static async Task<BeeDriverResult> EntryPoint(InternalState state)
        {
            var mainAsyncTrack = state.MainProfiler.SetupNewTrack("BuildAsync");

            // Started before the first backend run so updaters and the final result can use data
            // from an earlier build program run without waiting.
            var taskToReadBuildProgramOutput = ReadBuildProgramOutputAsync(state);

            // Null on the first backend run and after every run that did not regenerate the dag;
            // set to DagJsonFile only right after the build program has rewritten it.
            NPath pathOfNewDagJsonFile = null;
            int buildProgramRunCount = 0;
            BeeDriverResult.Message[] lastBuildProgramRunMessages = new BeeDriverResult.Message[] { };

            // Node annotations already handed to updaters during the current dag; keeps updaters
            // from being started twice for the same node.
            var attemptedScriptUpdaterOn = new HashSet<string>();
            // Maps each updater task back to the node message it was started for, so messages
            // whose failures were fixed can be dropped later.
            var messagesAttemptedScriptUpdaterOn = new Dictionary<Task<SourceFileUpdaterBase.Results>, NodeFinishedMessage>();
            var allUpdaterMessages = new List<BeeDriverResult.Message>();

            var aggregatedNodeFinishedMessages = new HashSet<NodeFinishedMessage>();
            (List<NodeFinishedMessage>, BuildResult) runBackendResult;
            IEnumerable<NodeFinishedMessage> nodeFinishedMessagesForBackendRun;
            while (true)
            {
                var scriptUpdaterTasks = new List<Task<SourceFileUpdaterBase.Results>>();
                // Null when there are no updaters, so the backend gets no callback. Otherwise each
                // message from a new annotation starts one task per updater, each getting the
                // message, the build program output and the token.
                Action<NodeFinishedMessage> accumulateNewMessage = state.BuildRequest.SourceFileUpdaters == null || state.BuildRequest.SourceFileUpdaters.Length == 0 ? null : msg =>
                {
                    if (!attemptedScriptUpdaterOn.Add(msg.Node.Annotation))
                        return;

                    // taskToReadBuildProgramOutput.Result blocks inside the pool task until the
                    // output file has been read, not on the backend's thread.
                    var updaterTasks = state.BuildRequest.SourceFileUpdaters.Select(updater => Task.Run(() => updater.StartIfYouCanFixProblemsInTheseMessages(msg, taskToReadBuildProgramOutput.Result, state.CancellationToken), state.CancellationToken)).ToArray();
                    scriptUpdaterTasks.AddRange(updaterTasks);
                    foreach (var task in updaterTasks)
                    {
                        messagesAttemptedScriptUpdaterOn[task] = msg;
                    }
                };

                runBackendResult = await BeeDriver_RunBackend.RunBackend(state, pathOfNewDagJsonFile, accumulateNewMessage, mainAsyncTrack).ConfigureAwait(false);
                nodeFinishedMessagesForBackendRun = runBackendResult.Item1;

                foreach (var task in scriptUpdaterTasks)
                {
                    // Every updater task must finish before its result is inspected or the dag is
                    // regenerated.
                    await task; //wait for all
                }

                //the file on disk (if any) no longer contains valid dag information. It will be rewritten by the full run of the build program.
                pathOfNewDagJsonFile = null;

                if (runBackendResult.Item2 == BuildResult.RanOutOfDag)
                {
                    // A regenerated dag may give nodes new failures, so updaters may run again for
                    // annotations tried before.
                    attemptedScriptUpdaterOn.Clear();

                    state.StatusProvider.SetStatusMessage($"Running BuildProgram");

                    using (mainAsyncTrack.Section("await ExecuteBuildProgram"))
                        lastBuildProgramRunMessages = await ExecuteBuildProgram(state, buildProgramRunCount++).ConfigureAwait(false);

                    taskToReadBuildProgramOutput = ReadBuildProgramOutputAsync(state);

                    // Error lines from the build program's stdout end the build with no node
                    // messages.
                    if (lastBuildProgramRunMessages.Any(m => m.Kind == BeeDriverResult.MessageKind.Error))
                        return FailResult(lastBuildProgramRunMessages);

                    // Only succeeded nodes from the interrupted run are kept; failed ones are
                    // expected to be re-run against the new dag and reported then.
                    aggregatedNodeFinishedMessages.UnionWith(nodeFinishedMessagesForBackendRun.Where(message => message.ExitCode == 0));

                    pathOfNewDagJsonFile = state.DagJsonFile;
                    continue;
                }

                using (mainAsyncTrack.Section("await WaitForAndApplyScriptUpdaters"))
                {

                    var (scriptUpdatersMadeUpdates, updaterMessages, updaterTasksThatMadeUpdates) = await WaitForAndApplyScriptUpdaters(state, scriptUpdaterTasks.ToArray(), mainAsyncTrack).ConfigureAwait(false);
                    allUpdaterMessages.AddRange(updaterMessages);
                    if (scriptUpdatersMadeUpdates)
                    {
                        // Messages of nodes whose updaters produced updates are dropped, since
                        // those nodes are re-run in the next iteration and report anew; all other
                        // messages from this run are kept.
                        nodeFinishedMessagesForBackendRun = nodeFinishedMessagesForBackendRun.Except(updaterTasksThatMadeUpdates.Select(task => messagesAttemptedScriptUpdaterOn[task]));
                        aggregatedNodeFinishedMessages.UnionWith(nodeFinishedMessagesForBackendRun);
                        continue;
                    }
                }

                // Reached when the backend did not run out of dag and updaters made no accepted
                // updates, so this run is final.
                break;
            }

            state.StatusProvider.SetStatusMessage($"Finished");

            ObjectsFromDisk objectsFromDisk;
            using (mainAsyncTrack.Section("await taskToReadBuildProgramOutput"))
                objectsFromDisk = await taskToReadBuildProgramOutput.ConfigureAwait(false);

            // The final run's messages join those kept from earlier runs; the set drops any
            // message added twice.
            aggregatedNodeFinishedMessages.UnionWith(nodeFinishedMessagesForBackendRun);

            var result = aggregatedNodeFinishedMessages.ToArray();

            return new BeeDriverResult
            {
                BuildRequest = state.BuildRequest,
                NodeFinishedMessages = result,
                Success = runBackendResult.Item2 == BuildResult.Success,
                BeeDriverMessages = lastBuildProgramRunMessages.Concat(allUpdaterMessages).ToArray(),
                DataFromBuildProgram = objectsFromDisk,
                DagJsonFile = state.DagJsonFile.ToString(SlashMode.Native),
                ProfileOutputWritingTask = MakeWriteProfilerOutputTask(state)
            };
        }

        /// <summary>
        /// Returns a completed null-result task when there is neither an output file nor a profiler
        /// mode; otherwise writes the profile on the thread pool and yields the path written.
        /// </summary>
        private static Task<string> MakeWriteProfilerOutputTask(InternalState internalState)
        {
            if (internalState.BuildRequest.ProfilerOutputFile == null && internalState.BuildRequest.ProfilerMode == ProfilerMode.None)
                return Task.FromResult<string>(null);

            return Task.Run(() =>
            {
                string outputFileParamUsed = internalState.BuildRequest.ProfilerOutputFile;
                // An explicit output file wins; otherwise the default path under the build state
                // directory is used, even if ProfilerMode is None.
                var outputFile = outputFileParamUsed != null ? (NPath)outputFileParamUsed : GetDefaultBeeDriverProfilerOutputPath(internalState);
                outputFile.EnsureParentDirectoryExists();
                internalState.MainProfiler.Write(outputFile.ToString(),
                    new ChromeTraceOptions
                    {
                        ProcessName = internalState.BuildRequest.ProfilerProcessName,
                        ProcessId = Process.GetCurrentProcess().Id,
                        ProcessSortIndex = -2
                    });

                return outputFile.ToString();
            }, internalState.CancellationToken);
        }

        /// <summary>
        /// Waits for all updater tasks, gathers their messages, and passes any produced updates to
        /// the request's processor. The flag is true only when updates exist and the processor
        /// returns true; the task array is null whenever the flag is false because nothing was
        /// produced.
        /// </summary>
        static async Task<(bool scriptUpdatersMadeUpdates, BeeDriverResult.Message[] messages, Task<SourceFileUpdaterBase.Results>[] updaterTasksThatMadeUpdates)> WaitForAndApplyScriptUpdaters(InternalState state, Task<SourceFileUpdaterBase.Results>[] scriptUpdaterTasks, Track buildAsyncTrack)
        {
            if (!scriptUpdaterTasks.Any())
                return (false, Array.Empty<BeeDriverResult.Message>(), null);

            var allScriptUpdatersReady = Task.WhenAll(scriptUpdaterTasks);

            using (buildAsyncTrack.Section("await ScriptUpdaters"))
            {
                //just to provide debug output
                var waiter = await Task.WhenAny(allScriptUpdatersReady, Task.Delay(500, state.CancellationToken)).ConfigureAwait(false);
                if (waiter != allScriptUpdatersReady)
                {
                    state.StatusProvider.SetStatusMessage("Waiting for script updater");
                    await allScriptUpdatersReady.ConfigureAwait(false);
                }
            }


            var updaterMessages = scriptUpdaterTasks.SelectMany(r => r.Result.Messages).ToArray();
            // Only tasks with at least one produced update count as having made updates; their
            // messages are later removed from the aggregate in EntryPoint.
            var updaterTasksThatMadeUpdates = scriptUpdaterTasks.Where(r => r.Result.ProducedUpdates.Length != 0).ToArray();
            var updates = updaterTasksThatMadeUpdates.SelectMany(r => r.Result.ProducedUpdates).ToArray();

            if (!updates.Any())
            {
                return (false, updaterMessages, null);
            }

            state.StatusProvider.SetStatusMessage("Processing results of script updaters");

            using (buildAsyncTrack.Section("await ProcessScriptUpdaterResult"))
            {
                var res = await state.BuildRequest.ProcessSourceFileUpdatersResult.ProcessUpdaterResultsAsync(updates, state.CancellationToken).ConfigureAwait(false);
                return (res, updaterMessages, updaterTasksThatMadeUpdates);
            }
        }

        /// <summary>
        /// Starts the build program in the project root with the dag json path, input data path and
        /// a per-run trace events file, waits for it to exit, and parses warning and error lines
        /// from its stdout. A nonzero exit code throws, which AwaitAndCatchExceptions turns into a
        /// failed result.
        /// </summary>
        static async Task<BeeDriverResult.Message[]> ExecuteBuildProgram(InternalState state, int buildProgramRunCount)
        {
            if (buildProgramRunCount == 6)
                throw new BeeDriverException($"Backend has requested a buildprogram run {buildProgramRunCount} times.");

            // A file left from an earlier build with the same run number is deleted so a stale one
            // is not added to the profile.
            var traceEventsFile = state.DagJsonFile.Parent.Combine($"buildprogram{buildProgramRunCount}.traceevents").DeleteIfExists();

            var buildProgramArguments = new[]
            {
                state.DagJsonFile.ToString().InQuotes(),
                state.InputDataFile.InQuotes(SlashMode.Forward),
                traceEventsFile.InQuotes()
            };

            var runningProgram = state.BuildRequest.BuildProgram.Start(
                state.BuildRequest.ProjectRoot,
                buildProgramArguments);


            var buildProgramResult = await runningProgram.WaitForExitAsync().ConfigureAwait(false);
            var stdout = buildProgramResult.Output;

            if (buildProgramResult.ExitCode != 0)
                throw new BeeDriverException($"BuildProgram exited with code {buildProgramResult.ExitCode}.\n{stdout}");

            if (traceEventsFile.FileExists())
                state.MainProfiler.AddExternalTraceEventsFile(traceEventsFile.ToString());

            return ExtractDriverMessagesFromStdout(stdout).ToArray();
        }

        static BeeDriverResult FailResult(BeeDriverResult.Message[] messages)
        {
            return new BeeDriverResult
            {
                NodeFinishedMessages = new NodeFinishedMessage[] { },
                BeeDriverMessages = messages,
                Success = false
            };
        }

        /// <summary>
        /// Splitting on both '\r' and '\n' yields empty strings between CRLF pairs; they match
        /// neither prefix and are skipped. Only lines starting exactly with "warning:" or "error:"
        /// become messages, with the full line as text.
        /// </summary>
        private static IEnumerable<BeeDriverResult.Message> ExtractDriverMessagesFromStdout(string buildProgramStdOut)
        {
            var allLines = buildProgramStdOut.Split(new char[] { '\r', '\n' });
            foreach (var line in allLines)
            {
                if (line.StartsWith("warning:"))
                    yield return new BeeDriverResult.Message(line, BeeDriverResult.MessageKind.Warning);

                if (line.StartsWith("error:"))
                    yield return new BeeDriverResult.Message(line, BeeDriverResult.MessageKind.Error);
            }
        }

        private static async Task<BeeDriverResult> AwaitAndCatchExceptions(Func<Task<BeeDriverResult>> action)
        {
            try
            {
                return await action().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Don't try to catch and re-raise the OCE, it will get lost somewhere in AggregateExceptions.
                throw;
            }
            catch (Exception e)
            {
                // BeeDriverException messages already begin with "Internal build system error.",
                // so they are used as they are; any other exception is reported with its full
                // ToString.
                var explanation = e is BeeDriverException beeDriverException
                    ? beeDriverException.Message
                    : $"Unhandled exception during build: {e}";
                return new BeeDriverResult
                {
                    Success = false,
                    BeeDriverMessages = new [] { new BeeDriverResult.Message(explanation, BeeDriverResult.MessageKind.Error) },
                    NodeFinishedMessages = new NodeFinishedMessage[0],
                };
            }
        }

        /// <summary>
        /// With ProfilerMode.TraceEvents and BuildStateDirectory "out" this gives
        /// out/beedriver.traceevents; every other mode gives out/beedriver.json.
        /// </summary>
        internal static NPath GetDefaultBeeDriverProfilerOutputPath(InternalState internalState)
        {
            var extension = internalState.BuildRequest.ProfilerMode == ProfilerMode.TraceEvents ? "traceevents" : "json";
            return new NPath(internalState.BuildRequest.BuildStateDirectory).Combine("beedriver").ChangeExtension(extension);
        }

    }

    /// <summary>
    /// Holds everything a single BuildAsync call shares between the driver loop, the backend run
    /// and the build program steps.
    /// </summary>
    class InternalState
    {
        public BuildRequest BuildRequest { get; set; }
        public StatusProvider StatusProvider { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public TinyProfiler2 MainProfiler { get; set; }
        public Task WriteDataForBuildProgramTask { get; set; }
        public int BackendRunCount { get; set; }

        //internal build process stuff
        public NPath BuildStateDirectory { get; set; }
        public NPath DagFile { get; set; }
        public NPath DagJsonFile { get; set; }
        public NPath InputDataFile { get; set; }
        public NPath OutputDataFile { get; set; }
    }

}
