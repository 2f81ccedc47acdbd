/*
 * Supplies the path names "browser" and "wasm" and a WebGL runtime platform for this unityaot2
 * profile.
 */
using NiceIO;
using Unity.IL2CPP.Building;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAot2WebGLProfile : UnityAot2Profile
    {
        protected override string PlatformNameInPath => "browser";
        protected override string ArchitectureNameInPath => "wasm";
        public override RuntimePlatform Platform { get; } = new WebGLRuntimePlatform();
    }
}
