using System;
using UnityEngine;

/// <summary>
/// One runner level. The grids are indexed [row, lane] and kept flat (row after row) so that
/// serialization, which cannot hold a two-dimensional array, keeps them.
/// </summary>
[Serializable]
public class RunnerLevelData
{
    public string name;
    public int databaseID;
    public float speed;
    public int ringsToWin;
    public int numRows;
    public int numLanes;
    public Color tileColor1 = Color.white;
    public Color tileColor2 = new Color(0.5f, 0.5f, 0.5f, 1f);
    public Material backgroundMaterial1;
    public Material backgroundMaterial2;

    [SerializeField] private int[] tileData;
    [SerializeField] private int[] projectileData;

    // Two-dimensional views of the flat grids, rebuilt on first use after loading.
    [NonSerialized] private int[,] _tileData;
    [NonSerialized] private int[,] _projectileData;

    public int[,] TileData
    {
        get
        {
            if (_tileData == null)
                _tileData = Unflatten(tileData);
            return _tileData;
        }
    }

    public int[,] ProjectileData
    {
        get
        {
            if (_projectileData == null)
                _projectileData = Unflatten(projectileData);
            return _projectileData;
        }
    }

    /// <summary>
    /// An empty level: a 3 by 3 grid of standard tiles with no projectiles.
    /// </summary>
    public RunnerLevelData()
    {
        numRows = 3;
        numLanes = 3;
        tileData = new int[numRows * numLanes];
        projectileData = new int[numRows * numLanes];
    }

    public RunnerLevelData(RunnerLevelData other)
    {
        name = other.name;
        databaseID = other.databaseID;
        speed = other.speed;
        ringsToWin = other.ringsToWin;
        numRows = other.numRows;
        numLanes = other.numLanes;
        tileColor1 = other.tileColor1;
        tileColor2 = other.tileColor2;
        backgroundMaterial1 = other.backgroundMaterial1;
        backgroundMaterial2 = other.backgroundMaterial2;
        tileData = (int[])other.tileData.Clone();
        projectileData = (int[])other.projectileData.Clone();
    }

    /// <summary>
    /// Replaces both grids; the row and lane counts follow the tile grid's size.
    /// </summary>
    public void SetLevelData(int[,] tiles, int[,] projectiles)
    {
        numRows = tiles.GetLength(0);
        numLanes = tiles.GetLength(1);
        tileData = Flatten(tiles);
        projectileData = Flatten(projectiles);
        _tileData = null;
        _projectileData = null;
    }

    public void SetTileValueAtIndex(int row, int lane, int value)
    {
        tileData[row * numLanes + lane] = value;
        _tileData = null;
    }

    public void SetProjectileValueAtIndex(int row, int lane, int value)
    {
        projectileData[row * numLanes + lane] = value;
        _projectileData = null;
    }

    private int[] Flatten(int[,] grid)
    {
        int[] flat = new int[numRows * numLanes];
        for (int i = 0; i < numRows; i++)
            for (int j = 0; j < numLanes; j++)
                flat[i * numLanes + j] = grid[i, j];
        return flat;
    }

    private int[,] Unflatten(int[] flat)
    {
        int[,] grid = new int[numRows, numLanes];
        for (int i = 0; i < numRows; i++)
            for (int j = 0; j < numLanes; j++)
                grid[i, j] = flat[i * numLanes + j];
        return grid;
    }
}
