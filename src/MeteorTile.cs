using UnityEngine;

/// <summary>
/// A meteor that falls onto its tile as the tile nears the player: it starts falling fallDistance
/// rows ahead, lands landDistance rows ahead, and from then on kills a grounded player on the tile.
/// </summary>
public class MeteorTile : Tile
{
    [SerializeField] private Transform meteor;
    [SerializeField] private float fallHeight = 8f;
    [SerializeField] private float fallDistance = 10f;
    [SerializeField] private float landDistance = 2f;

    private bool _landed;

    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        _landed = false;
        SetMeteorHeight(fallHeight);
    }

    public override void OnMove(float distanceToPlayer)
    {
        float clampedDistance = Mathf.Clamp(distanceToPlayer, landDistance, fallDistance);
        SetMeteorHeight(MathUtils.Map(clampedDistance, landDistance, fallDistance, 0, fallHeight));
        _landed = distanceToPlayer <= landDistance;
    }

    public override void OnPlayerCollided(Player player)
    {
        if (_landed && player.GetPlayerState().grounded)
        {
            player.Die();
        }
    }

    private void SetMeteorHeight(float height)
    {
        Vector3 pos = meteor.localPosition;
        pos.y = height;
        meteor.localPosition = pos;
    }
}
