/*
 * Fixes the UnityAot profile to macOS, giving the name "UnityAot-MacOS".
 */
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAotMacOSProfile : UnityAotProfile
    {
        public UnityAotMacOSProfile()
            : base(Platform.MacOS)
        {
        }
    }
}
