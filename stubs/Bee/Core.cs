// Stand-in for the build system's front end (outside code), namespace Bee.Core: the backend that
// records the build actions and writes them as the dag, platforms and architectures as classes,
// deployable files, the copy tool and the loader that finds types in assemblies beside the program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NiceIO;

namespace Bee.Core
{
    /// <summary>A list that also takes a whole sequence in a collection initializer.</summary>
    public class AddableList<T> : List<T>
    {
        public void Add(IEnumerable<T> items)
        {
            if (items != null)
                AddRange(items);
        }
    }

    public class ShellCommandArgs
    {
        public string Name;
        public string DisplayName;
        public string Command;
        public AddableList<string> Arguments { get; } = new AddableList<string>();
        public AddableList<NPath> Inputs { get; } = new AddableList<NPath>();
        public AddableList<NPath> Outputs { get; } = new AddableList<NPath>();
        public AddableList<NPath> OutputDirectories { get; } = new AddableList<NPath>();
        /// <summary>The arguments go into a response file that the command gets as "@file".</summary>
        public bool ResponseFile;
        public string ProfilerOutput;

        public string CommandLine => Arguments.Count == 0 ? Command : Command + " " + string.Join(" ", Arguments);
    }

    public enum BackendActionKind { Shell, Copy }

    /// <summary>One recorded action: what it runs (or copies) and the files it touches.</summary>
    public class BackendAction
    {
        public BackendActionKind Kind;
        public string Name;
        public string DisplayName;
        public ShellCommandArgs Shell;
        public List<NPath> Inputs = new List<NPath>();
        public List<NPath> Outputs = new List<NPath>();
        public List<NPath> OutputDirectories = new List<NPath>();
    }

    /// <summary>
    /// Collects the actions a build program sets up. A build program installs a fresh one in
    /// Current; WriteDag turns what was recorded into the dag file the back end runs.
    /// </summary>
    public partial class Backend
    {
        public static Backend Current { get; set; } = new Backend();

        public NPath ArtifactsPath { get; set; } = "artifacts";
        public List<BackendAction> Actions { get; } = new List<BackendAction>();
        public Dictionary<string, List<NPath>> Aliases { get; } = new Dictionary<string, List<NPath>>();
        /// <summary>Files that must be built before the action producing the key runs.</summary>
        public Dictionary<NPath, List<NPath>> Dependencies { get; } = new Dictionary<NPath, List<NPath>>();
        public List<NPath> GlobSignatures { get; } = new List<NPath>();

        public void AddShellCommandAction(ShellCommandArgs args)
        {
            Actions.Add(new BackendAction
            {
                Kind = BackendActionKind.Shell, Name = args.Name, DisplayName = args.DisplayName ?? args.Name, Shell = args,
                Inputs = args.Inputs.ToList(), Outputs = args.Outputs.ToList(), OutputDirectories = args.OutputDirectories.ToList()
            });
        }

        public void AddCopyAction(NPath from, NPath to)
        {
            Actions.Add(new BackendAction { Kind = BackendActionKind.Copy, Name = "CopyFiles", DisplayName = $"Copying {to}", Inputs = { from }, Outputs = { to } });
        }

        /// <summary>Whatever builds <paramref name="target"/> also needs the dependencies built.</summary>
        public void AddDependency(NPath target, IEnumerable<NPath> dependencies)
        {
            if (!Dependencies.TryGetValue(target, out var list))
                Dependencies[target] = list = new List<NPath>();
            list.AddRange(dependencies);
        }

        public void AddAliasDependency(string alias, params NPath[] paths)
        {
            if (!Aliases.TryGetValue(alias, out var list))
                Aliases[alias] = list = new List<NPath>();
            list.AddRange(paths);
        }

        /// <summary>A folder whose listing the back end watches: a change means the build program must run again.</summary>
        public void RegisterGlobSignature(NPath path) => GlobSignatures.Add(path);
    }

    /// <summary>Classes that stand for the members of an enum: two instances are equal when they are the same kind.</summary>
    public abstract class ClassInsteadOfEnumPatternBase
    {
        public static bool operator ==(ClassInsteadOfEnumPatternBase a, ClassInsteadOfEnumPatternBase b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ClassInsteadOfEnumPatternBase a, ClassInsteadOfEnumPatternBase b) => !(a == b);
        public override bool Equals(object obj) => obj is ClassInsteadOfEnumPatternBase other && other.GetType() == GetType();
        public override int GetHashCode() => GetType().GetHashCode();
    }

    public abstract class Platform : ClassInsteadOfEnumPatternBase
    {
        public static Platform Mac { get; } = new MacOSXPlatform();
        public abstract string Name { get; }
        public override string ToString() => Name;
    }

    public class LinuxPlatform : Platform { public override string Name => "Linux"; }
    public class MacOSXPlatform : Platform { public override string Name => "OSX"; }
    public class WindowsPlatform : Platform { public override string Name => "Windows"; }
    public class UniversalWindowsPlatform : Platform { public override string Name => "UniversalWindows"; }
    public class WindowsGamesPlatform : Platform { public override string Name => "WindowsGames"; }
    public class AndroidPlatform : Platform { public override string Name => "Android"; }
    public class IosPlatform : Platform { public override string Name => "IOS"; }
    public class TvosPlatform : Platform { public override string Name => "TVOS"; }
    public class VisionOSPlatform : Platform { public override string Name => "VisionOS"; }
    public class WebGLPlatform : Platform { public override string Name => "WebGL"; }

    public abstract class Architecture : ClassInsteadOfEnumPatternBase
    {
        public static Architecture x64 { get; } = new x64Architecture();
        public static Architecture x86 { get; } = new x86Architecture();
        public static Architecture Armv7 { get; } = new Armv7Architecture();
        public static Architecture Arm64 { get; } = new Arm64Architecture();

        public abstract string Name { get; }
        public virtual string DisplayName => Name;
        public bool IsX64 => this is x64Architecture;
        public bool IsX86 => this is x86Architecture;
        public bool IsArmv7 => this is Armv7Architecture;
        public bool IsArm64 => this is Arm64Architecture;
        public override string ToString() => Name;
    }

    public class x64Architecture : Architecture { public override string Name => "x64"; }
    public class x86Architecture : Architecture { public override string Name => "x86"; }
    public class Armv7Architecture : Architecture { public override string Name => "armv7"; }
    public class Arm64Architecture : Architecture { public override string Name => "arm64"; }

    public abstract class EmscriptenArchitecture : Architecture
    {
        public static Architecture Wasm { get; } = new WasmArchitecture();
    }

    public class WasmArchitecture : EmscriptenArchitecture { public override string Name => "wasm"; }

    /// <summary>Something that can be copied into a folder, keeping its place below that folder.</summary>
    public interface IDeployable
    {
        /// <summary>Sets up the copies and returns where they go.</summary>
        IDeployable DeployTo(NPath targetDirectory);
        IEnumerable<NPath> Paths { get; }
    }

    public record DeployableFile : IDeployable
    {
        public NPath Path { get; init; }
        /// <summary>The path below the deploy folder; the file name when not given.</summary>
        public NPath RelativeDeployPath { get; init; }

        public DeployableFile(NPath path, NPath relativeDeployPath = null)
        {
            Path = path;
            RelativeDeployPath = relativeDeployPath ?? path.FileName;
        }

        public static implicit operator DeployableFile(string path) => path == null ? null : new DeployableFile(new NPath(path));

        public IEnumerable<NPath> Paths => new[] { Path };

        public DeployableFile DeployTo(NPath targetDirectory)
        {
            var target = targetDirectory.Combine(RelativeDeployPath);
            if (target != Path)
                CopyTool.Instance().Setup(target, Path);
            return new DeployableFile(target, RelativeDeployPath);
        }

        IDeployable IDeployable.DeployTo(NPath targetDirectory) => DeployTo(targetDirectory);
    }

    /// <summary>A group of deployables that deploy together, optionally into a sub folder.</summary>
    public abstract record DeployablesCollection<TSelf, T> : IDeployable
        where TSelf : DeployablesCollection<TSelf, T>
        where T : IDeployable
    {
        public AddableList<T> Deployables { get; init; } = new AddableList<T>();
        public NPath DestinationSubDirectory { get; init; }

        public NPath[] Files => Deployables.SelectMany(d => d.Paths).ToArray();
        public IEnumerable<NPath> Paths => Files;

        public TSelf DeployTo(NPath targetDirectory) => DeployToInternal(targetDirectory, DestinationSubDirectory ?? "");

        protected virtual TSelf DeployToInternal(NPath destinationDirectory, NPath destinationSubDirectory)
        {
            var folder = destinationSubDirectory.ToString().Length == 0 ? destinationDirectory : destinationDirectory.Combine(destinationSubDirectory);
            var deployed = new AddableList<T>();
            deployed.AddRange(Deployables.Select(d => (T)d.DeployTo(folder)));
            return (TSelf)(this with { Deployables = deployed, DestinationSubDirectory = null });
        }

        IDeployable IDeployable.DeployTo(NPath targetDirectory) => DeployTo(targetDirectory);
    }

    public sealed record DeployablesCollection<T> : DeployablesCollection<DeployablesCollection<T>, T>, IEnumerable<T> where T : IDeployable
    {
        public void Add(T item)
        {
            if (item != null)
                Deployables.Add(item);
        }

        public IEnumerator<T> GetEnumerator() => Deployables.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CopyTool
    {
        static readonly CopyTool s_Instance = new CopyTool();
        public static CopyTool Instance() => s_Instance;

        public NPath Setup(NPath target, NPath source)
        {
            Backend.Current.AddCopyAction(source, target);
            return target;
        }
    }

    public static class DynamicLoader
    {
        /// <summary>Loads the assemblies matching the pattern from the program's own folder and returns their types.</summary>
        public static IEnumerable<Type> GetAllTypesInAssemblies(string fileNamePattern)
        {
            var folder = AppContext.BaseDirectory;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .GroupBy(a => Path.GetFullPath(a.Location)).ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
            foreach (var file in Directory.GetFiles(folder, fileNamePattern).OrderBy(f => f, StringComparer.Ordinal))
            {
                var full = Path.GetFullPath(file);
                var assembly = loaded.TryGetValue(full, out var a) ? a : Assembly.LoadFrom(full);
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types)
                    yield return type;
            }
        }
    }
}
