/*
 * Fixes the UnityAot profile to Linux, giving the name "UnityAot-Linux".
 */
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAotLinuxProfile : UnityAotProfile
    {
        public UnityAotLinuxProfile()
            : base(Platform.Linux)
        {
        }
    }
}
