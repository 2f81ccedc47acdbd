using System;

namespace Unity.Api.Attributes
{
    /// <summary>
    /// .NET runtime features the build is made with. Invariant is the short name of
    /// GlobalizationInvariant: both names are one value.
    /// </summary>
    [Flags]
    public enum DotnetRuntimeFeatures
    {
        GlobalizationInvariant = 1 << 0,
        Invariant = GlobalizationInvariant,
        SlimGlobalization = 1 << 1,
        FullGlobalization = 1 << 2,
        ReflectionEmit = 1 << 3
    }
}
