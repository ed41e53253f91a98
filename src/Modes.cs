/*
 * Option sets for the anti-aliasing and MSAA config entries and panel buttons.
 */
namespace RepoPrototypeLook;

public enum AaMode
{
    Game = 0,
    Off = 1,
    Fxaa = 2,
    Smaa = 3,
}

public enum MsaaMode
{
    Game = 0,
    Off = 1,
    X2 = 2,
    X4 = 3,
    X8 = 4,
}
