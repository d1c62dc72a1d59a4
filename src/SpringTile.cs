using UnityEngine;

/// <summary>
/// Launches a grounded player into a jump higher than its own.
/// </summary>
public class SpringTile : Tile
{
    [SerializeField] private float launchVelocity = 16f;

    public override void OnPlayerCollided(Player player)
    {
        if (player.GetPlayerState().grounded)
        {
            player.SetVerticalVelocity(launchVelocity);
        }
    }
}
