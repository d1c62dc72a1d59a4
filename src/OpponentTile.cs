/// <summary>
/// An opponent standing on the track: like spikes, it kills a player who meets it on the ground,
/// and a jump clears it.
/// </summary>
public class OpponentTile : SpikeFloorTile
{
}
