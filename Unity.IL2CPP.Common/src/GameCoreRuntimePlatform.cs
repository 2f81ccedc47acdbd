/*
 * A Windows games platform named GameCore, with its own platform directory name and with COM
 * support turned off.
 */
namespace Unity.IL2CPP.Common;

public class GameCoreRuntimePlatform : WindowsGamesRuntimePlatform
{
    public override string Name => "GameCore";
    public override string PlatformDirectoryName => "GameCore";

    public override bool SupportsCom => false;
}
