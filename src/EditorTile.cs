using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes a level editor tile clickable and keeps the projectile placed on it.
/// </summary>
public class EditorTile : MonoBehaviour
{
    public Projectile tileProjectile;

    public int Lane { get; private set; }
    public int Row { get; private set; }

    public void Init(int lane, int row, Action onClick)
    {
        Lane = lane;
        Row = row;
        gameObject.AddComponent<Button>().onClick.AddListener(() => onClick());
    }

    /// <summary>
    /// Puts the projectile on this tile, removing the one it held before; null leaves it empty.
    /// </summary>
    public void SetProjectile(Projectile projectile)
    {
        if (tileProjectile != null && tileProjectile != projectile)
        {
            Destroy(tileProjectile.gameObject);
        }

        tileProjectile = projectile;
    }
}
