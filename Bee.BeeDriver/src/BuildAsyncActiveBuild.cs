/*
 * Exposes a running build's task together with a status that is rebuilt from the most recent
 * status message each time it is read.
 */
using System;
using System.Threading.Tasks;

namespace Bee.BeeDriver
{
    public class ActiveBuild
    {
        public Task<BeeDriverResult> TaskObject { get; set; }

        public ActiveBuildStatus Status => CurrentStatusProvider.Provide();

        internal StatusProvider CurrentStatusProvider { get; set; }
    }

    class StatusProvider
    {
        public ActiveBuildStatus Provide()
        {
            return GenerateStatusFunc.Invoke();
        }

        internal Func<ActiveBuildStatus> GenerateStatusFunc { get; set; }

        /// <summary>
        /// Replaces the generator with a closure over msg, so later reads of Status return this
        /// message until the next call.
        /// </summary>
        public void SetStatusMessage(string msg)
        {
            GenerateStatusFunc = () => new ActiveBuildStatus(msg, null);
        }
    }

    class BeeDriverException : Exception
    {
        public BeeDriverException(string problem) : base($"Internal build system error. {problem}")
        {
        }
    }
}
