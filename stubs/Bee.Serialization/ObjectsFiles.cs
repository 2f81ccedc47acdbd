// Stand-in for the build system's typed JSON files (outside code): the driver hands objects to the build
// program, and the build program hands objects back, as one JSON object keyed by each object's type name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Bee.Serialization;

namespace Bee.Serialization
{
    public class ObjectsFromDisk
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        readonly Dictionary<string, JsonElement> _objects = new Dictionary<string, JsonElement>();

        public ObjectsFromDisk(string path)
        {
            // No file (a build program that wrote no data, or no build program run) reads as empty.
            if (path == null || !File.Exists(path))
                return;
            using (var document = JsonDocument.Parse(File.ReadAllText(path)))
                foreach (var property in document.RootElement.EnumerateObject())
                    _objects[property.Name] = property.Value.Clone();
        }

        public T Get<T>() => _objects.TryGetValue(typeof(T).FullName, out var element) ? element.Deserialize<T>(Options) : default;
    }
}

namespace Bee.GenericJsonFiles
{
    public class ObjectsToDisk
    {
        readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public void Add(Type type, object obj) => _objects[type.FullName] = obj;

        public void Write(string path) => File.WriteAllText(path, JsonSerializer.Serialize(_objects, ObjectsFromDisk.Options));
    }
}
