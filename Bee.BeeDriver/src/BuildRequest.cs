using System;
using System.Collections.Generic;
using System.Reflection;

namespace Bee.BeeDriver
{
    /// <summary>
    /// Everything one build needs: the two programs to run, where the build state lives, the target,
    /// and the objects handed to the build program.
    /// </summary>
    public class BuildRequest
    {
        public RunnableProgram BuildProgram { get; set; }
        public RunnableProgram BackendProgram { get; set; }
        public string BuildStateDirectory { get; set; }
        public string ProjectRoot { get; set; }
        public string DagName { get; set; }
        public string Target { get; set; }
        public bool ContinueBuildingAfterFirstFailure { get; set; }
        public bool DeferDagVerification { get; set; }
        public ProfilerMode ProfilerMode { get; set; }
        public string ProfilerOutputFile { get; set; }
        public string ProfilerProcessName { get; set; }
        public DataForBuildProgram DataForBuildProgram { get; } = new DataForBuildProgram();
        public SourceFileUpdaterBase[] SourceFileUpdaters { get; set; }
        public IProcessSourceFileUpdatersResult ProcessSourceFileUpdatersResult { get; set; }
    }

    public enum ProfilerMode
    {
        None,
        Disabled = None,
        TraceEvents,
        GenerateTraceEvents = TraceEvents
    }

    /// <summary>
    /// Providers are called only when the input data is written, so the objects are made as late as
    /// possible; each keeps the method of the caller's delegate so it is profiled under that name.
    /// </summary>
    public class DataForBuildProgram
    {
        public List<Provider> Storage { get; } = new List<Provider>();

        public void Add<T>(Func<T> provider) => Storage.Add(new Provider(provider.Method, () => new object[] { provider() }));

        public sealed class Provider
        {
            readonly Func<IEnumerable<object>> _objects;

            internal Provider(MethodInfo method, Func<IEnumerable<object>> objects)
            {
                Method = method;
                _objects = objects;
            }

            public MethodInfo Method { get; }

            public IEnumerable<object> Invoke() => _objects();
        }
    }
}
