/*
 * Distinct exception type carrying only a message, so callers can catch it separately.
 */
using System;

namespace Unity.IL2CPP.Bee.BuildLogic
{
    public class ToolchainNotFoundException : Exception
    {
        public ToolchainNotFoundException(string message) : base(message) { }
    }
}
