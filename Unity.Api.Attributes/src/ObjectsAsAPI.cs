using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NiceIO;

namespace Unity.Api.Attributes
{
    /// <summary>
    /// Reads the IsPath attributes of option objects, so that a build action that runs with them
    /// knows the files it reads and the files and directories it writes.
    /// </summary>
    public static class ObjectsAsAPI
    {
        /// <summary>
        /// File options as they are, and the files directly inside Directory options (a tool
        /// searches those directories, it does not walk them). A directory that does not exist
        /// holds nothing.
        /// </summary>
        public static IEnumerable<NPath> ExtractInputFilesFromAttributesIn(params object[] optionObjects)
        {
            foreach (var (kind, path) in PathsIn(optionObjects))
            {
                if (kind == PathKind.File)
                    yield return path;
                else if (kind == PathKind.Directory)
                {
                    foreach (var file in path.FilesIfExists())
                        yield return file;
                }
            }
        }

        public static (NPath[] outputFiles, NPath[] outputDirectories) ExtractTargetsFromAttributesIn(params object[] optionObjects)
        {
            var paths = PathsIn(optionObjects).ToArray();
            return (paths.Where(p => p.kind == PathKind.OutputFile).Select(p => p.path).ToArray(),
                paths.Where(p => p.kind == PathKind.OutputDirectory).Select(p => p.path).ToArray());
        }

        static IEnumerable<(PathKind kind, NPath path)> PathsIn(object[] optionObjects)
        {
            foreach (var (field, value) in optionObjects.SelectMany(OptionObjectsGraph.SetOptions))
            {
                var isPath = field.GetCustomAttribute<IsPathAttribute>();
                if (isPath == null)
                    continue;
                var values = value is string ? new[] { value } : ((IEnumerable)value).Cast<object>();
                foreach (var item in values)
                    yield return (isPath.Kind, item.ToString().ToNPath());
            }
        }
    }
}
