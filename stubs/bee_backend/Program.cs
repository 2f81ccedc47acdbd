// Stand-in for the build system's back end (outside code, a native program): reads the dag the front end
// wrote, runs the nodes a target needs, skips those that are up to date, and writes each node it ran and
// the build result to the build log the driver names.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bee.BinLog;
using Bee.BuildGraph;
using Bee.Serialization;

namespace BeeBackend
{
    // Arguments: [--verbose] [--threads=N] [--continue-on-failure] --binlog=<file> [--dagfile=<dag json>] [target]
    static class Program
    {
        static int Main(string[] args)
        {
            string dagFile = null, binLog = null, target = null;
            var threads = int.TryParse(Environment.GetEnvironmentVariable("BEE_BUILD_THREADS"), out var fromEnvironment) ? fromEnvironment : Environment.ProcessorCount;
            bool verbose = false, continueOnFailure = false;
            foreach (var arg in args)
            {
                if (arg.StartsWith("--dagfile="))
                    dagFile = arg.Substring("--dagfile=".Length);
                else if (arg.StartsWith("--binlog="))
                    binLog = arg.Substring("--binlog=".Length);
                else if (arg.StartsWith("--threads="))
                    threads = int.Parse(arg.Substring("--threads=".Length));
                else if (arg == "--verbose")
                    verbose = true;
                else if (arg == "--continue-on-failure")
                    continueOnFailure = true;
                else
                    target = arg;
            }

            using (var log = new StreamWriter(binLog))
            {
                // Without a dag there is nothing to check the build against: the driver must run the build program.
                var result = dagFile == null ? "RanOutOfDag" : new DagRun(DagJson.Read(dagFile), dagFile, log, Math.Max(1, threads), verbose, continueOnFailure).Run(target);
                log.WriteLine(BinLogFile.ToLine(new BinLogMessage { BuildResult = result }));
                return result == "Failed" ? 1 : 0;
            }
        }
    }

    class DagRun
    {
        readonly DagGeneralData _dag;
        readonly TextWriter _log;
        readonly int _threads;
        readonly bool _verbose;
        readonly bool _continueOnFailure;
        readonly string _stateFile;
        readonly Dictionary<string, string> _recorded;
        readonly string[] _globListings;

        public DagRun(DagGeneralData dag, string dagFile, TextWriter log, int threads, bool verbose, bool continueOnFailure)
        {
            _dag = dag;
            _log = log;
            _threads = threads;
            _verbose = verbose;
            _continueOnFailure = continueOnFailure;
            // The command lines of the nodes that last succeeded live beside the dag in the build-state
            // folder, so emptying that folder rebuilds everything.
            _stateFile = Path.ChangeExtension(dagFile, ".cmdlines.json");
            _recorded = File.Exists(_stateFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_stateFile)) : new Dictionary<string, string>();
            _globListings = dag.GlobSignatures.Select(Listing).ToArray();
        }

        string S(int index) => _dag.StringTable[index];

        public string Run(string target)
        {
            var roots = _dag.DagNodes.Where(n => target == null || (n.ActionType == null && n.Annotation == target)).ToArray();
            if (roots.Length == 0)
                throw new ArgumentException($"The dag has no target named {target}");
            var needed = new HashSet<int>();
            var toVisit = new Stack<int>(roots.Select(n => n.Index));
            while (toVisit.Count > 0)
            {
                var i = toVisit.Pop();
                if (needed.Add(i))
                    foreach (var dependency in _dag.DagNodes[i].ToBuildDependencies)
                        toVisit.Push(dependency);
            }

            var succeeded = new Dictionary<int, bool>();
            var running = new Dictionary<Task<bool?>, int>();
            bool failed = false, dagOutOfDate = false;
            while (true)
            {
                // After a failure (unless told to go on) or a changed glob, running nodes finish but no new one starts.
                if ((!failed || _continueOnFailure) && !dagOutOfDate)
                {
                    var ready = needed.Where(i => !succeeded.ContainsKey(i) && !running.ContainsValue(i)
                                                  && _dag.DagNodes[i].ToBuildDependencies.All(d => succeeded.TryGetValue(d, out var ok) && ok));
                    foreach (var index in ready.Take(_threads - running.Count).ToArray())
                        running.Add(Task.Run(() => RunNode(_dag.DagNodes[index])), index);
                }

                if (running.Count == 0)
                    break;
                var finished = Task.WhenAny(running.Keys).Result;
                succeeded[running[finished]] = finished.Result != false;
                running.Remove(finished);
                failed |= finished.Result == false;
                // A node that ran may have added files to a folder the build program listed: its dag is then stale.
                if (finished.Result != null && !_dag.GlobSignatures.Select(Listing).SequenceEqual(_globListings))
                    dagOutOfDate = true;
            }

            File.WriteAllText(_stateFile, JsonSerializer.Serialize(_recorded));
            return dagOutOfDate ? "RanOutOfDag" : failed ? "Failed" : "Success";
        }

        // null: nothing ran (an alias, or up to date); otherwise whether the node succeeded.
        bool? RunNode(DagNode node)
        {
            if (node.ActionType == null)
                return null;
            var cmdLine = node.ActionType == ActionType.RunShellCommand ? node.Action : $"{node.ActionType} {string.Join(" ", node.Inputs.Concat(node.Outputs).Select(S))}";
            var signature = node.ActionType == ActionType.WriteFile ? cmdLine + "\n" + node.Action : cmdLine;
            if (UpToDate(node, signature))
                return null;

            if (_verbose)
                Console.WriteLine(node.Annotation);
            foreach (var output in node.Outputs)
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(S(output))));
            var (exitCode, text) = Execute(node);
            lock (_recorded)
            {
                if (exitCode == 0)
                    _recorded[node.Annotation] = signature;
                else
                    _recorded.Remove(node.Annotation);
            }

            var rspFile = node.ActionType == ActionType.RunShellCommand ? Regex.Match(node.Action, @"(?:^|\s)@""?([^""\s;&|<>()]+)") : Match.Empty;
            lock (_log)
                _log.WriteLine(BinLogFile.ToLine(new BinLogMessage
                {
                    Annotation = node.Annotation,
                    ExitCode = exitCode,
                    Output = text,
                    CmdLine = cmdLine,
                    RspFile = rspFile.Success ? rspFile.Groups[1].Value : null
                }));
            return exitCode == 0;
        }

        bool UpToDate(DagNode node, string signature)
        {
            lock (_recorded)
                if (!_recorded.TryGetValue(node.Annotation, out var recorded) || recorded != signature)
                    return false;
            var outputs = node.Outputs.Select(S).ToArray();
            var directories = node.TargetDirectories.Select(S).ToArray();
            if (!outputs.All(o => File.Exists(o) || Directory.Exists(o)) || !directories.All(Directory.Exists))
                return false;
            var inputs = node.Inputs.Select(S).Where(i => File.Exists(i) || Directory.Exists(i)).ToArray();
            var times = outputs.Select(LastWriteTime).Concat(directories.Select(NewestWriteTime)).ToArray();
            return inputs.Length == 0 || times.Length == 0 || inputs.Max(LastWriteTime) <= times.Min();
        }

        static DateTime LastWriteTime(string path) => File.Exists(path) ? File.GetLastWriteTimeUtc(path) : Directory.GetLastWriteTimeUtc(path);

        // A target directory is as new as the newest file in it; one that holds no files (the Symbols folder) only has to exist.
        static DateTime NewestWriteTime(string directory) =>
            Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories).Select(File.GetLastWriteTimeUtc).DefaultIfEmpty(DateTime.MaxValue).Max();

        (int, string) Execute(DagNode node)
        {
            try
            {
                switch (node.ActionType)
                {
                    case ActionType.WriteFile:
                        File.WriteAllText(S(node.Outputs[0]), node.Action);
                        return (0, "");
                    case ActionType.CopyFiles:
                        for (var i = 0; i < node.Inputs.Length; i++)
                            File.Copy(S(node.Inputs[i]), S(node.Outputs[i]), true);
                        return (0, "");
                    case ActionType.RunShellCommand:
                        // Shell commands run in the back end's working directory, the project root.
                        var startInfo = new ProcessStartInfo("/bin/sh") { RedirectStandardOutput = true, RedirectStandardError = true };
                        startInfo.ArgumentList.Add("-c");
                        startInfo.ArgumentList.Add(node.Action);
                        var output = new StringBuilder();
                        using (var process = new Process { StartInfo = startInfo })
                        {
                            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                            process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                            process.Start();
                            process.BeginOutputReadLine();
                            process.BeginErrorReadLine();
                            process.WaitForExit();
                            return (process.ExitCode, output.ToString());
                        }
                    default:
                        throw new NotSupportedException($"{node.Annotation}: action type {node.ActionType}");
                }
            }
            catch (IOException e)
            {
                return (1, e.Message);
            }
        }

        static string Listing(GlobSignature glob) =>
            Directory.Exists(glob.Path)
                ? string.Join("\n", Directory.GetFiles(glob.Path, string.IsNullOrEmpty(glob.Filter) ? "*" : glob.Filter, glob.Recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).OrderBy(f => f, StringComparer.Ordinal))
                : "";
    }
}
