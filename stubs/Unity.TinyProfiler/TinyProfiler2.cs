// Stand-in for the small profiler library (outside code): timed sections on named tracks, written as a
// Chrome trace-events JSON array, with trace-event files of other programs merged into the output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace Unity.TinyProfiler
{
    public class ChromeTraceOptions
    {
        public string ProcessName { get; set; }
        public int ProcessId { get; set; }
        public int ProcessSortIndex { get; set; }
    }

    public class TinyProfiler2
    {
        // Timestamps are microseconds since the Unix epoch, so traces of other processes line up.
        static readonly long StartMicroseconds = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10;
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        internal static long Now => StartMicroseconds + Clock.Elapsed.Ticks / 10;

        readonly List<Track> _tracks = new List<Track>();
        readonly List<string> _externalTraceEventsFiles = new List<string>();
        readonly Track _mainTrack;

        public TinyProfiler2()
        {
            _mainTrack = SetupNewTrack("Main");
        }

        public IDisposable Section(string name) => _mainTrack.Section(name);

        public Track SetupNewTrack(string name)
        {
            lock (_tracks)
            {
                var track = new Track(name, _tracks.Count + 1);
                _tracks.Add(track);
                return track;
            }
        }

        public void AddExternalTraceEventsFile(string path)
        {
            lock (_externalTraceEventsFiles)
                _externalTraceEventsFiles.Add(path);
        }

        public void Write(string path, ChromeTraceOptions options)
        {
            using (var stream = File.Create(path))
            using (var json = new Utf8JsonWriter(stream))
            {
                json.WriteStartArray();
                WriteMetadata(json, options, "process_name", null, "name", options.ProcessName ?? "");
                WriteMetadata(json, options, "process_sort_index", null, "sort_index", options.ProcessSortIndex);
                lock (_tracks)
                    foreach (var track in _tracks)
                    {
                        WriteMetadata(json, options, "thread_name", track.Id, "name", track.Name);
                        foreach (var (name, start, duration) in track.Sections())
                        {
                            json.WriteStartObject();
                            json.WriteString("name", name);
                            json.WriteString("ph", "X");
                            json.WriteNumber("pid", options.ProcessId);
                            json.WriteNumber("tid", track.Id);
                            json.WriteNumber("ts", start);
                            json.WriteNumber("dur", duration);
                            json.WriteEndObject();
                        }
                    }

                lock (_externalTraceEventsFiles)
                    foreach (var file in _externalTraceEventsFiles)
                        using (var external = JsonDocument.Parse(File.ReadAllText(file)))
                            foreach (var traceEvent in external.RootElement.EnumerateArray())
                                traceEvent.WriteTo(json);
                json.WriteEndArray();
            }
        }

        static void WriteMetadata(Utf8JsonWriter json, ChromeTraceOptions options, string name, int? tid, string argName, object argValue)
        {
            json.WriteStartObject();
            json.WriteString("name", name);
            json.WriteString("ph", "M");
            json.WriteNumber("pid", options.ProcessId);
            if (tid != null)
                json.WriteNumber("tid", tid.Value);
            json.WriteStartObject("args");
            json.WritePropertyName(argName);
            JsonSerializer.Serialize(json, argValue);
            json.WriteEndObject();
            json.WriteEndObject();
        }
    }

    public class Track
    {
        readonly List<(string name, long start, long duration)> _sections = new List<(string, long, long)>();

        internal Track(string name, int id)
        {
            Name = name;
            Id = id;
        }

        internal string Name { get; }
        internal int Id { get; }

        // A section is recorded when it ends; sections still open when the trace is written are left out.
        public IDisposable Section(string name) => new OpenSection(this, name, TinyProfiler2.Now);

        internal (string, long, long)[] Sections()
        {
            lock (_sections)
                return _sections.ToArray();
        }

        sealed class OpenSection : IDisposable
        {
            readonly Track _track;
            readonly string _name;
            readonly long _start;

            public OpenSection(Track track, string name, long start)
            {
                _track = track;
                _name = name;
                _start = start;
            }

            public void Dispose()
            {
                lock (_track._sections)
                    _track._sections.Add((_name, _start, TinyProfiler2.Now - _start));
            }
        }
    }
}
