/// <summary>
/// Values stored in a level's tile grid; the order is the value, and the level editor's dropdown
/// index maps straight onto it.
/// </summary>
public enum TileType
{
    Standard,
    Spring,
    Ring,
    SpikeFloor,
    Opponent,
    EmptyGap,
    FallingStar,
    ChaosSpear,
    StarBreakingUp,
    HandBreakOut,
    RingCapsule,
    BreakDown,
    Safe1
}
