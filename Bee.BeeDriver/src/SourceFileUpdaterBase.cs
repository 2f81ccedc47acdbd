using System.Threading;
using System.Threading.Tasks;
using Bee.Serialization;

namespace Bee.BeeDriver
{
    /// <summary>
    /// Offered every node that finishes; one that recognises a problem it can fix in the sources
    /// returns the updates, and the driver reruns the build once they are applied.
    /// </summary>
    public abstract class SourceFileUpdaterBase
    {
        public abstract Task<Results> StartIfYouCanFixProblemsInTheseMessages(NodeFinishedMessage message, ObjectsFromDisk dataFromBuildProgram, CancellationToken cancellationToken);

        public sealed class Results
        {
            public BeeDriverResult.Message[] Messages { get; set; } = new BeeDriverResult.Message[0];
            public Update[] ProducedUpdates { get; set; } = new Update[0];
        }

        /// <summary>
        /// New contents for one source file.
        /// </summary>
        public sealed class Update
        {
            public string File { get; set; }
            public string NewContents { get; set; }
        }
    }

    /// <summary>
    /// Decides what happens to the updates (writes them, asks the user, ...); true means they were
    /// applied and the build must run again.
    /// </summary>
    public interface IProcessSourceFileUpdatersResult
    {
        Task<bool> ProcessUpdaterResultsAsync(SourceFileUpdaterBase.Update[] updates, CancellationToken cancellationToken);
    }
}
