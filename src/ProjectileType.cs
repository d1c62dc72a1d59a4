/// <summary>
/// Values stored in a level's projectile grid; 0 means no projectile.
/// </summary>
public enum ProjectileType
{
    BouncingBall = 1,
    NinjaStar,
    ShootingStar
}
