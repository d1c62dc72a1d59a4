/*
 * A Tile that initializes like its base, then marks itself as not floor.
 */
using DG.Tweening;
using UnityEngine;

public class GapTile : Tile
{
    public override void Init(Color color, int levelRow = -1)
    {
        base.Init(color, levelRow);
        floor = false;
    }

}
