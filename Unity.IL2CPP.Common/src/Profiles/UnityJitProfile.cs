/*
 * Describes the Mono JIT profile named "UnityJit". Its directory under the Mono profile root is
 * chosen from the current runtime platform's name on each ProfilePath read. It adds the NET45 and
 * UNITY_JIT managed defines and that directory's Mono.*.dll files to the base references, and
 * reports itself as not AOT friendly.
 */
using System.Collections.Generic;
using System.Linq;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles
{
    public class UnityJitProfile : MonoRuntimeProfile
    {
        public override string Name
        {
            get { return "UnityJit"; }
        }

        public override NPath ProfilePath
        {
            get { return MonoInstall.RootProfileDirectory.Combine(ProfileDirectoryForCurrentPlatform()); }
        }

        public override IEnumerable<string> AdditionalManagedDefines
        {
            get
            {
                yield return "NET45";
                yield return "UNITY_JIT";
            }
        }

        public override bool IsAotFriendly => false;

        public override IEnumerable<NPath> AllReferences => base.AllReferences.Concat(ProfilePath.Files("Mono.*.dll"));

        /// <summary>
        /// WindowsDesktop and MacOSX get their own directories. Any other platform name, not only
        /// Linux, falls back to "unityjit-linux".
        /// </summary>
        string ProfileDirectoryForCurrentPlatform()
        {
            var platform = RuntimePlatform.Current;

            if (platform.Name == "WindowsDesktop")
                return "unityjit-win32";
            if (platform.Name == "MacOSX")
                return "unityjit-macos";
            return "unityjit-linux";
        }
    }
}
