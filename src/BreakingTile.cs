using UnityEngine;

/// <summary>
/// A floor that gives way when it comes within breakDistance rows of the player.
/// </summary>
public class BreakingTile : Tile
{
    [SerializeField] private float breakDistance = 3f;

    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        tileRenderer.enabled = true;
    }

    public override void OnMove(float distanceToPlayer)
    {
        if (floor && distanceToPlayer <= breakDistance)
        {
            floor = false;
            tileRenderer.enabled = false;
        }
    }
}
