/*
 * Runs the Bee driver end to end against the bee_backend binary, in a fresh temporary root per
 * test, with build programs that run in process and write a dag of one shell node and a target.
 * Request assembles each BuildRequest, DagWith and WriteDag supply the build program, and Build
 * blocks on the driver's task. The tests check node output, failure summaries, build program
 * errors, profiler traces, data passed to and from the build program, and a source-file updater
 * that repairs an input so the backend runs again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bee.BeeDriver;
using Bee.BuildGraph;
using Bee.GenericJsonFiles;
using Bee.Serialization;
using NiceIO;
using Unity.TinyProfiler;
using Xunit;

namespace Tests
{
    public class BeeDriverTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own root, and Dispose
        /// deletes it again.
        /// </summary>
        readonly string _root = Directory.CreateTempSubdirectory("beedriver").FullName;
        string State => Path.Combine(_root, "state");

        /// <summary>
        /// BuildStateDirectory in every request points here, so the folder exists before any build
        /// starts.
        /// </summary>
        public BeeDriverTests() => Directory.CreateDirectory(State);

        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void ShellNodeRunsAndReportsItsOutput()
        {
            // The redirected echo creates the declared output file, and the second echo goes to
            // stdout, which the driver reports as the node's output.
            var first = Build(Request(DagWith("echo hi > out/a.txt; echo made", null, "out/a.txt")));
            Assert.True(first.Success);
            Assert.Equal("made", Assert.Single(first.NodeFinishedMessages).Output.Trim());
            Assert.True(File.Exists(Path.Combine(_root, "out/a.txt")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FailedNodeIsSummarised(bool rspExists)
        {
            // The theory runs once with the response file that the command names and once without
            // it, and the summary must show either its contents or "not found".
            if (rspExists)
                File.WriteAllText(Path.Combine(_root, "args.rsp"), "-O2");
            var result = Build(Request(DagWith("echo oops @args.rsp; exit 3", null, "out/x")));

            Assert.False(result.Success);
            var summary = new StringWriter();
            result.WriteSummary(summary);
            Assert.Contains("Build failed with 0 successful nodes and 1 failed ones", summary.ToString());
            // The summary lists the failed node's annotation, command line and exit code, each on
            // its own line.
            Assert.Contains("Annotation: Shell out/x\nCmdline: echo oops @args.rsp; exit 3\nExitCode: 3\n", summary.ToString());
            Assert.Contains(rspExists ? ":\n-O2\n" : ":\nnot found\n", summary.ToString());
            Assert.Contains("Stdout: \noops @args.rsp", summary.ToString());
        }

        [Theory]
        [InlineData("echo error: no toolchain", "error: no toolchain")]
        [InlineData("echo partial; exit 4", "BuildProgram exited with code 4.\npartial")]
        // This build program's node adds a file to the folder it lists, so every dag is stale once run.
        [InlineData(null, "Backend has requested a buildprogram run 6 times.")]
        public void BuildProgramProblemsEndTheBuild(string script, string message)
        {
            // A non-null script runs through /bin/sh -c and is quoted so the shell receives it as
            // one argument.
            var buildProgram = script != null
                ? new SystemProcessRunnableProgram("/bin/sh", ["-c", script.InQuotes()])
                : DagWith("mkdir -p listed && touch listed/$$", null, "never-made", "listed");
            var result = Build(Request(buildProgram));

            Assert.False(result.Success);
            // Each failure mode must produce exactly one driver message, and its text must contain
            // the expected phrase.
            Assert.Contains(message, Assert.Single(result.BeeDriverMessages).Text);
        }

        [Theory]
        [InlineData(ProfilerMode.TraceEvents)]
        [InlineData(ProfilerMode.None)]
        public async Task ProfilerWritesTraceOnlyWhenAsked(ProfilerMode mode)
        {
            // The build program writes its own trace to the path in its third argument, then
            // writes the dag to the path in its first.
            var request = Request(new InProcessProgram(args =>
            {
                var profiler = new TinyProfiler2();
                using (profiler.Section("InsideBuildProgram")) { }
                profiler.Write(args[2], new ChromeTraceOptions());
                WriteDag(args[0], "true", null, "x");
            }));
            request.ProfilerMode = mode;

            // The content check runs only when the task yields a path; with TraceEvents the
            // driver's trace is expected in the state folder and must include the build program's
            // section.
            var trace = await Build(request).ProfileOutputWritingTask;
            Assert.Equal(mode == ProfilerMode.TraceEvents, File.Exists(Path.Combine(State, "beedriver.traceevents")));
            if (trace != null)
                Assert.Contains("InsideBuildProgram", File.ReadAllText(trace));
        }

        /// <summary>
        /// A small object that is passed through ObjectsToDisk and ObjectsFromDisk between the test
        /// and the build program.
        /// </summary>
        public class Payload
        {
            public int Value;
        }

        [Fact]
        public async Task DataGoesToTheBuildProgramAndBack()
        {
            var request = Request(new InProcessProgram(args =>
            {
                var output = new ObjectsToDisk();
                // Reads the payload from the data file in the second argument and writes it back
                // incremented, so 41 becomes 42.
                output.Add(typeof(Payload), new Payload { Value = new ObjectsFromDisk(args[1]).Get<Payload>().Value + 1 });
                // The output data sits beside the dag path with the .outputdata extension, and the
                // test expects the driver to read DataFromBuildProgram from there.
                output.Write(Path.ChangeExtension(args[0], ".outputdata"));
                WriteDag(args[0], "true", null, "x");
            }));
            // Added as a factory that returns a fresh Payload of 41.
            request.DataForBuildProgram.Add(() => new Payload { Value = 41 });

            // Keeps the driver's own handle instead of using the Build helper, so its Status can
            // be checked after the task finishes.
            var build = BeeDriver.BuildAsync(request);
            Assert.Equal(42, (await build.TaskObject).DataFromBuildProgram.Get<Payload>().Value);
            Assert.Equal("Finished", build.Status.Description);
        }

        [Fact]
        public void SourceFixMakesTheBackendRunAgain()
        {
            // The input starts without the word that grep looks for, so the node's first run exits
            // non-zero.
            File.WriteAllText(Path.Combine(_root, "src.txt"), "broken");
            var request = Request(DagWith("grep fixed src.txt > out.txt", "src.txt", "out.txt"));
            // The updater proposes the fix and the processor writes it to disk; after that,
            // success and a single finished node with exit code 0 are expected.
            request.SourceFileUpdaters = [new FixingUpdater()];
            request.ProcessSourceFileUpdatersResult = new WritingProcessor(_root);

            var result = Build(request);
            Assert.True(result.Success);
            Assert.Equal(0, Assert.Single(result.NodeFinishedMessages).ExitCode);
        }

        class FixingUpdater : SourceFileUpdaterBase
        {
            /// <summary>
            /// Proposes replacing src.txt with "fixed" only for a failed node; a successful node
            /// gets no updates, which lets the build settle.
            /// </summary>
            public override Task<Results> StartIfYouCanFixProblemsInTheseMessages(NodeFinishedMessage message, ObjectsFromDisk dataFromBuildProgram, CancellationToken cancellationToken) =>
                Task.FromResult(new Results { ProducedUpdates = message.ExitCode == 0 ? [] : [new Update { File = "src.txt", NewContents = "fixed" }] });
        }

        class WritingProcessor(string root) : IProcessSourceFileUpdatersResult
        {
            /// <summary>
            /// Writes every update relative to the project root and always reports true.
            /// </summary>
            public Task<bool> ProcessUpdaterResultsAsync(SourceFileUpdaterBase.Update[] updates, CancellationToken cancellationToken)
            {
                foreach (var update in updates)
                    File.WriteAllText(Path.Combine(root, update.File), update.NewContents);
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Blocks on the driver's task so that tests can read the result synchronously.
        /// </summary>
        static BeeDriverResult Build(BuildRequest request) => BeeDriver.BuildAsync(request).TaskObject.Result;

        /// <summary>
        /// The backend is the bee_backend binary below the test output folder, run with two
        /// threads; Target names the alias node that WriteDag places at index 1.
        /// </summary>
        BuildRequest Request(RunnableProgram buildProgram) => new BuildRequest
        {
            BuildProgram = buildProgram,
            BackendProgram = new SystemProcessRunnableProgram(Path.Combine(AppContext.BaseDirectory, "bee_backend/linux-x64/bee_backend"), ["--threads=2"]),
            BuildStateDirectory = State,
            ProjectRoot = _root,
            DagName = "bee",
            Target = "FinalProgram",
        };

        // A build program, as the driver's callers hand in theirs: it writes a dag of one shell node and the target.
        static RunnableProgram DagWith(string command, string input, string output, string listedFolder = null) =>
            new InProcessProgram(args => WriteDag(args[0], command, input, output, listedFolder));

        static void WriteDag(string path, string command, string input, string output, string listedFolder = null)
        {
            // Inputs and outputs are stored as indices into the string table, so the table is
            // taken only after the node has registered all its strings.
            var strings = new StringTableBuilder();
            var node = new DagNode
            {
                Annotation = "Shell " + output, DisplayName = "Shell", Action = command, ActionType = ActionType.RunShellCommand,
                Inputs = input == null ? [] : [strings.GetIndex(input)], Outputs = [strings.GetIndex(output)]
            };
            // The target node depends on node 0 through ToBuildDependencies, and its annotation
            // matches the request's Target.
            var target = new DagNode { Index = 1, Annotation = "FinalProgram", ToBuildDependencies = [0] };
            DagJson.Write(new DagGeneralData
            {
                DagNodes = [node, target],
                GlobSignatures = listedFolder == null ? [] : [new GlobSignature { Path = listedFolder }],
                StringTable = strings.GetStringTable()
            }, path);
        }

        /// <summary>
        /// Runs the build program synchronously inside the test process instead of starting a
        /// process, and returns a program that has already finished.
        /// </summary>
        class InProcessProgram(Action<string[]> main) : RunnableProgram
        {
            protected override RunningProgram StartImpl(string workingDirectory, string[] arguments, Dictionary<string, string> envVars)
            {
                // Surrounding quotes are trimmed from each argument so that the arguments can be
                // used as plain paths.
                main(arguments.Select(a => a.Trim('"')).ToArray());
                return new Finished();
            }

            /// <summary>
            /// Reports exit code 0 with empty output, whether it is awaited or polled.
            /// </summary>
            class Finished() : RunningProgram(StdOutMode.CaptureButDontStream)
            {
                static readonly Result Done = new Result { Output = "", ExitCode = 0 };

                public override Task<Result> WaitForExitAsync(CancellationToken cancellationToken = default) => Task.FromResult(Done);

                public override bool HasExited(out Result result)
                {
                    result = Done;
                    return true;
                }
            }
        }
    }
}
