using UnityEngine;

/// <summary>
/// Gives the player its rings (one unless set otherwise), once; the ring disappears when taken.
/// </summary>
public class RingTile : Tile
{
    [SerializeField] private GameObject ring;
    [SerializeField] private int rings = 1;

    private bool _collected;

    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        _collected = false;
        ring.SetActive(true);
    }

    public override void OnPlayerCollided(Player player)
    {
        if (_collected)
            return;

        _collected = true;
        ring.SetActive(false);
        player.SetRings(player.GetPlayerState().rings + rings);
    }
}
