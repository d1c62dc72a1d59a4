/// <summary>
/// A hand breaking out of the floor: it kills a player who meets it, on the ground or in the air.
/// </summary>
public class TrainHandTile : Tile
{
    public override void OnPlayerCollided(Player player)
    {
        player.Die();
    }
}
