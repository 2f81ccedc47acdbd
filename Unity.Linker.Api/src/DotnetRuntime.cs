/*
 * Runtime targets for LinkRequest.Dotnetruntime; Undefined, value 0, marks an unset field.
 */
namespace Unity.Linker.Api
{
    public enum DotnetRuntime
    {
        Undefined,
        Il2Cpp,
        Mono,
        CoreClr,
    }
}
