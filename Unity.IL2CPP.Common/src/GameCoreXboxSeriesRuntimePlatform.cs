/*
 * A GameCore variant for Xbox Series whose output does not run on the host machine; it inherits
 * everything else from GameCore.
 */
namespace Unity.IL2CPP.Common;

public class GameCoreXboxSeriesRuntimePlatform : GameCoreRuntimePlatform
{
    public override string Name => "GameCoreXboxSeries";

    public override bool ExecutesOnHostMachine => false;
}
