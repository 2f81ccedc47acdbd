// Stand-in for the NiceIO path library (outside code): an immutable path value with the members
// the project calls, doing real file-system work through System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NiceIO
{
    public enum SlashMode
    {
        Native,
        Forward
    }

    public class NPath : IEquatable<NPath>
    {
        // The path is kept normalised with forward slashes; a rooted path keeps its root "/".
        readonly string _path;

        public NPath(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            _path = Normalize(path);
        }

        static string Normalize(string path)
        {
            path = path.Replace('\\', '/');
            string root = "";
            // Only a leading slash counts as a root, so a Windows drive path such as C:/work is
            // kept as a relative path whose first part is C:, unlike NiceIO, which reads the drive
            // letter as the root.
            if (path.StartsWith("/"))
                root = "/";
            var parts = new List<string>();
            foreach (var part in path.Substring(root.Length).Split('/'))
            {
                if (part.Length == 0 || part == ".")
                    continue;
                if (part == ".." && parts.Count > 0 && parts[parts.Count - 1] != "..")
                    parts.RemoveAt(parts.Count - 1);
                else if (part == ".." && root.Length > 0)
                    continue;
                else
                    parts.Add(part);
            }
            var result = root + string.Join("/", parts);
            return result.Length == 0 ? "." : result;
        }

        public static implicit operator NPath(string path) => path == null ? null : new NPath(path);

        public static implicit operator string(NPath path) => path?.ToString(SlashMode.Native);

        public static NPath CurrentDirectory => new NPath(Directory.GetCurrentDirectory());

        bool IsRelative => !_path.StartsWith("/");

        public NPath Combine(params string[] append)
        {
            var result = this;
            foreach (var a in append)
            {
                var next = new NPath(a);
                if (!next.IsRelative)
                    throw new ArgumentException($"You cannot combine a non-relative path: {a}");
                result = new NPath(result._path == "." ? next._path : result._path + "/" + next._path);
            }
            return result;
        }

        public NPath Combine(params NPath[] append) => Combine(append.Select(a => a._path).ToArray());

        public NPath Parent
        {
            get
            {
                var idx = _path.LastIndexOf('/');
                if (idx < 0)
                    return _path == "." || _path == ".." ? new NPath(_path + "/..") : new NPath(".");
                if (idx == _path.Length - 1)
                    throw new InvalidOperationException($"Root path {_path} has no parent");
                return new NPath(_path.Substring(0, idx + 1));
            }
        }

        public string FileName
        {
            get
            {
                var idx = _path.LastIndexOf('/');
                return idx < 0 ? _path : _path.Substring(idx + 1);
            }
        }

        public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FileName);

        public string ExtensionWithDot => Path.GetExtension(FileName);

        public string Extension => ExtensionWithDot.TrimStart('.');

        public bool HasExtension(params string[] extensions) =>
            extensions.Any(e => string.Equals(Extension, e.TrimStart('.'), StringComparison.OrdinalIgnoreCase));

        public NPath ChangeExtension(string extension)
        {
            extension = extension.TrimStart('.');
            var withoutExtension = ExtensionWithDot.Length == 0 ? _path : _path.Substring(0, _path.Length - ExtensionWithDot.Length);
            return new NPath(extension.Length == 0 ? withoutExtension : withoutExtension + "." + extension);
        }

        public NPath MakeAbsolute() => MakeAbsolute(CurrentDirectory);

        public NPath MakeAbsolute(NPath baseDirectory)
        {
            if (!IsRelative)
                return this;
            return baseDirectory.MakeAbsolute().Combine(this);
        }

        public NPath RelativeTo(NPath path)
        {
            var mine = MakeAbsolute()._path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var theirs = path.MakeAbsolute()._path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            int common = 0;
            while (common < mine.Length && common < theirs.Length && mine[common] == theirs[common])
                common++;
            var parts = Enumerable.Repeat("..", theirs.Length - common).Concat(mine.Skip(common));
            return new NPath(string.Join("/", parts));
        }

        public bool Exists() => FileExists() || DirectoryExists();

        public bool FileExists(string append = "") => File.Exists(Combine(append).ToString(SlashMode.Native));

        public bool DirectoryExists(string append = "") => Directory.Exists(Combine(append).ToString(SlashMode.Native));

        public NPath EnsureDirectoryExists()
        {
            Directory.CreateDirectory(ToString(SlashMode.Native));
            return this;
        }

        public NPath EnsureParentDirectoryExists()
        {
            Parent.EnsureDirectoryExists();
            return this;
        }

        public NPath CreateFile()
        {
            EnsureParentDirectoryExists();
            File.WriteAllBytes(ToString(SlashMode.Native), Array.Empty<byte>());
            return this;
        }

        public NPath[] Files(string filter, bool recurse = false) =>
            Directory.GetFiles(ToString(SlashMode.Native), filter, recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(f => new NPath(f)).ToArray();

        public NPath[] Files(bool recurse = false) => Files("*", recurse);

        public NPath[] Files(string[] extensions, bool recurse = false) =>
            Files("*", recurse).Where(f => f.HasExtension(extensions)).ToArray();

        public NPath[] Files(params string[] extensions) => Files(extensions, false);

        public NPath[] FilesIfExists(string filter = "*", bool recurse = false) =>
            DirectoryExists() ? Files(filter, recurse) : Array.Empty<NPath>();

        public NPath[] Directories(bool recurse = false) =>
            Directory.GetDirectories(ToString(SlashMode.Native), "*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(d => new NPath(d)).ToArray();

        public void Delete()
        {
            var native = ToString(SlashMode.Native);
            if (File.Exists(native))
                File.Delete(native);
            else if (Directory.Exists(native))
                Directory.Delete(native, true);
            else
                throw new InvalidOperationException($"Trying to delete {_path}, but it does not exist");
        }

        public NPath DeleteIfExists()
        {
            if (Exists())
                Delete();
            return this;
        }

        public void DeleteContents()
        {
            foreach (var file in Files())
                file.Delete();
            foreach (var dir in Directories())
                dir.Delete();
        }

        public string ReadAllText() => File.ReadAllText(ToString(SlashMode.Native));

        public NPath WriteAllText(string contents)
        {
            EnsureParentDirectoryExists();
            File.WriteAllText(ToString(SlashMode.Native), contents);
            return this;
        }

        public override string ToString() => _path;

        // Linux is the only host: native slashes are forward slashes.
        public string ToString(SlashMode slashMode) => _path;

        public string InQuotes() => "\"" + _path + "\"";

        public string InQuotes(SlashMode slashMode) => "\"" + ToString(slashMode) + "\"";

        public bool Equals(NPath other) => !(other is null) && _path == other._path;

        public override bool Equals(object obj) => obj is NPath other && Equals(other);

        public override int GetHashCode() => _path.GetHashCode();

        public static bool operator ==(NPath a, NPath b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(NPath a, NPath b) => !(a == b);
    }

    public static class NPathExtensions
    {
        public static NPath ToNPath(this string path) => path == null ? null : new NPath(path);

        public static string InQuotes(this string s) => "\"" + s + "\"";

        public static string SeparateWith(this IEnumerable<string> values, string separator) => string.Join(separator, values);

        public static bool Empty<T>(this IEnumerable<T> values) => !values.Any();
    }
}
