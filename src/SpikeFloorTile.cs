/// <summary>
/// Spikes that kill a player who touches them on the ground; a jump clears them.
/// </summary>
public class SpikeFloorTile : Tile
{
    public override void OnPlayerCollided(Player player)
    {
        if (player.GetPlayerState().grounded)
        {
            player.Die();
        }
    }
}
