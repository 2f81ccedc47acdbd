using System;
using System.Threading;

namespace Bee.BeeDriver
{
    public sealed class ActiveBuildStatus
    {
        public ActiveBuildStatus(string description, float? progress)
        {
            Description = description;
        }

        public string Description { get; }
    }

    /// <summary>
    /// While alive, the thread's SynchronizationContext is one that refuses all work with the given
    /// message, so code that captured it fails loudly instead of waiting on the caller's thread.
    /// </summary>
    public sealed class TemporarilyBlockAllSchedulingToSynchronizationContext : IDisposable
    {
        readonly SynchronizationContext _previous = SynchronizationContext.Current;

        public TemporarilyBlockAllSchedulingToSynchronizationContext(string message)
        {
            SynchronizationContext.SetSynchronizationContext(new RefusingContext(message));
        }

        public void Dispose() => SynchronizationContext.SetSynchronizationContext(_previous);

        sealed class RefusingContext : SynchronizationContext
        {
            readonly string _message;

            public RefusingContext(string message) => _message = message;

            public override void Post(SendOrPostCallback d, object state) => throw new InvalidOperationException(_message);

            public override void Send(SendOrPostCallback d, object state) => throw new InvalidOperationException(_message);
        }
    }
}
