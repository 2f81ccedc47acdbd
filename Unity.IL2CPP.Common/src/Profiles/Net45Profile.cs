/*
 * Runtime profile that reads the 4.5 folder under the Mono install root, is marked as not
 * AOT-friendly, and adds the NET45 define.
 */
using System.Collections.Generic;
using NiceIO;

namespace Unity.IL2CPP.Common.Profiles;

public class Net45Profile : MonoRuntimeProfile
{
    public override string Name => "Net45";

    public override NPath ProfilePath => MonoInstall.RootProfileDirectory.Combine("4.5");

    public override bool IsAotFriendly => false;

    public override IEnumerable<string> AdditionalManagedDefines
    {
        get { yield return "NET45"; }
    }
}
