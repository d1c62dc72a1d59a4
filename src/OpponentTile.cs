/// <summary>
/// Tile kind for opponents; levels place their Opponent tiles with the spike template.
/// </summary>
public class OpponentTile : Tile
{
}
