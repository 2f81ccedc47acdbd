// Stand-in for the build system's front end (outside code), namespace Bee.Core: writes what the
// Backend recorded as the dag file (Bee.BuildGraph.DagGeneralData as JSON) that the back end runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.BuildGraph;
using Bee.Serialization;
using Bee.Tools;
using NiceIO;

namespace Bee.Core
{
    public partial class Backend
    {
        class PendingNode
        {
            public string Annotation, DisplayName, Action;
            public ActionType? Type;
            public List<NPath> Inputs = new(), Outputs = new(), TargetDirectories = new();
            public List<NPath> AfterFiles = new();
        }

        static string Key(NPath path) => path.MakeAbsolute().ToString();

        /// <summary>
        /// One node per action ("&lt;Name&gt; &lt;first output&gt;"), a written response file for each
        /// command that asks for one, then one node per alias that runs nothing. A node depends on
        /// the nodes producing its inputs, or owning the output folder an input lies in.
        /// </summary>
        public void WriteDag(NPath dagJsonFile)
        {
            var nodes = new List<PendingNode>();
            foreach (var action in Actions)
            {
                var node = new PendingNode
                {
                    Annotation = $"{action.Name} {action.Outputs.Concat(action.OutputDirectories).FirstOrDefault()}".TrimEnd(),
                    DisplayName = action.DisplayName,
                    Inputs = action.Inputs.ToList(),
                    Outputs = action.Outputs.ToList(),
                    TargetDirectories = action.OutputDirectories.ToList(),
                };
                switch (action.Kind)
                {
                    case BackendActionKind.Shell:
                        node.Type = ActionType.RunShellCommand;
                        node.Action = action.Shell.CommandLine;
                        if (action.Shell.ResponseFile && action.Shell.Arguments.Count > 0)
                        {
                            // One argument per line; the command gets the file as its only argument.
                            var hash = KnuthHash.Create();
                            hash.Add(action.Shell.CommandLine);
                            var rsp = ArtifactsPath.Combine("rsp", hash.GetStringValue(16) + ".rsp");
                            nodes.Add(new PendingNode { Annotation = $"WriteResponseFile {rsp}", DisplayName = $"Writing {rsp.FileName}", Type = ActionType.WriteFile, Action = string.Join("\n", action.Shell.Arguments) + "\n", Outputs = { rsp } });
                            node.Action = $"{action.Shell.Command} @{rsp}";
                            node.Inputs.Add(rsp);
                        }
                        break;
                    case BackendActionKind.Copy:
                        node.Type = ActionType.CopyFiles;
                        break;
                }
                nodes.Add(node);
            }

            foreach (var node in nodes)
                foreach (var output in node.Outputs.Where(o => Dependencies.ContainsKey(o)))
                    node.AfterFiles.AddRange(Dependencies[output]);
            foreach (var (alias, paths) in Aliases)
                nodes.Add(new PendingNode { Annotation = alias, DisplayName = alias, Inputs = paths.ToList() });

            var producers = new Dictionary<string, int>();
            for (var i = 0; i < nodes.Count; i++)
                foreach (var output in nodes[i].Outputs)
                    producers[Key(output)] = i;
            var folders = nodes.SelectMany((n, i) => n.TargetDirectories.Select(d => (Folder: Key(d), Index: i))).ToArray();

            int[] DependenciesOf(int self, IEnumerable<NPath> files) => files.Select(Key).SelectMany(file =>
                    producers.TryGetValue(file, out var producer) ? new[] { producer }
                    : folders.Where(f => file == f.Folder || file.StartsWith(f.Folder + "/")).Select(f => f.Index))
                .Where(i => i != self).Distinct().OrderBy(i => i).ToArray();

            var strings = new StringTableBuilder();
            int[] Indices(IEnumerable<NPath> paths) => paths.Select(p => strings.GetIndex(p.ToString())).ToArray();
            var dagNodes = nodes.Select((n, i) => new DagNode
            {
                Index = i,
                Annotation = n.Annotation,
                DisplayName = n.DisplayName,
                Action = n.Action,
                ActionType = n.Type,
                Inputs = Indices(n.Inputs),
                Outputs = Indices(n.Outputs),
                TargetDirectories = Indices(n.TargetDirectories),
                ToBuildDependencies = DependenciesOf(i, n.Inputs.Concat(n.AfterFiles)),
            }).ToArray();

            var data = new DagGeneralData
            {
                DagNodes = dagNodes,
                GlobSignatures = GlobSignatures.Select(g => new GlobSignature { Path = g.ToString(), Filter = "*", Recurse = true }).ToArray(),
                StringTable = strings.GetStringTable(),
            };
            dagJsonFile.EnsureParentDirectoryExists();
            DagJson.Write(data, dagJsonFile.ToString());
        }
    }
}
