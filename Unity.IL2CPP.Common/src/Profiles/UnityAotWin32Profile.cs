/*
 * Fixes the UnityAot profile to Win32, giving the name "UnityAot-Win32".
 */
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityAotWin32Profile : UnityAotProfile
    {
        public UnityAotWin32Profile()
            : base(Platform.Win32)
        {
        }
    }
}
