/// <summary>
/// A capsule that gives the player several rings (its rings, set on the template), once; it
/// disappears when opened.
/// </summary>
public class ItemCapsuleTile : RingTile
{
}
