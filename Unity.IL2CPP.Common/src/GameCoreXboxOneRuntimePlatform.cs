/*
 * A GameCore variant for Xbox One whose output does not run on the host machine.
 */
namespace Unity.IL2CPP.Common;

public class GameCoreXboxOneRuntimePlatform : GameCoreRuntimePlatform
{
    public override string Name => "GameCoreXboxOne";

    public override bool ExecutesOnHostMachine => false;
}
