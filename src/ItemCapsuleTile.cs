using UnityEngine;

/// <summary>
/// A capsule that gives the player several rings, once; it disappears when opened.
/// </summary>
public class ItemCapsuleTile : Tile
{
    [SerializeField] private GameObject capsule;
    [SerializeField] private int rings = 5;

    private bool _opened;

    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        _opened = false;
        capsule.SetActive(true);
    }

    public override void OnPlayerCollided(Player player)
    {
        if (_opened)
            return;

        _opened = true;
        capsule.SetActive(false);
        player.SetRings(player.GetPlayerState().rings + rings);
    }
}
