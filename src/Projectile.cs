using UnityEngine;

/// <summary>
/// Something launched down a lane toward the player, AdditionalSpeed faster than the track. It
/// kills a player it meets on the ground.
/// </summary>
public class Projectile : MonoBehaviour
{
    [SerializeField] private ProjectileType projectileType;
    [SerializeField] private float additionalSpeed = 2f;
    [SerializeField] private float launchDelay;
    [SerializeField] private float colliderSize = 0.6f;

    public IsometricTransform IsometricTransform
    {
        get { return GetComponent<IsometricTransform>(); }
    }

    public ProjectileType ProjectileType
    {
        get { return projectileType; }
    }

    public float AdditionalSpeed
    {
        get { return additionalSpeed; }
    }

    /// <summary>
    /// Seconds the projectile waits where it spawned before it starts down its lane.
    /// </summary>
    public float ProjectileLaunchDelay
    {
        get { return launchDelay; }
    }

    public float ColliderSize
    {
        get { return colliderSize; }
    }

    public Vector2 CartesianPos
    {
        get { return IsometricTransform.IsoPosition; }
    }

    public virtual void Init()
    {
    }

    public virtual void OnMove(Vector2 cartesianDelta)
    {
        IsometricTransform.Move(cartesianDelta);
    }

    public void OnPlayerCollided(Player player)
    {
        if (player.GetPlayerState().grounded)
        {
            player.Die();
        }
    }
}
