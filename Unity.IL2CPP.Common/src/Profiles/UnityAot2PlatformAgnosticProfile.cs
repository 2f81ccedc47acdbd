using System;

namespace Unity.IL2CPP.Common.Profiles
{
    /// <summary>
    /// Not available, and it has no platform. Path and platform members throw, so it should only be
    /// used for its name.
    /// </summary>
    public class UnityAot2PlatformAgnosticProfile : UnityAot2Profile
    {
        // Weird one, this is used as the directory name in the Artifacts path which
        // doesn't include the platform
        public override string Name => ProfileNamePrefix;
        protected override string PlatformNameInPath => throw new NotSupportedException();
        protected override string ArchitectureNameInPath => throw new NotSupportedException();
        public override bool Available => false;

        public override RuntimePlatform Platform
        {
            get => throw new NotSupportedException();
        }
    }
}
