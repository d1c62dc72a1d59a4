using UnityEngine;

/// <summary>
/// One square of the runner track. The plain tile is a floor; its kinds override OnMove and
/// OnPlayerCollided for what they do as they near and meet the player.
/// </summary>
public class Tile : MonoBehaviour
{
    [SerializeField] protected SpriteRenderer tileRenderer;
    [SerializeField] private Color highlightColor = Color.red;

    public bool floor = true;
    public int levelRowIndex = -1;
    public float colliderSize = 0.6f;
    public bool drawGizmo;

    private Color _tileColor;

    public IsometricTransform IsometricTransform
    {
        get { return GetComponent<IsometricTransform>(); }
    }

    public Vector2 CartesianPos
    {
        get { return IsometricTransform.IsoPosition; }
    }

    /// <summary>
    /// levelRow is the level row the tile belongs to; rows outside the level (before it starts or
    /// after it ends) still carry the track's row counter.
    /// </summary>
    public virtual void Init(Color color, int levelRow = -1)
    {
        _tileColor = color;
        tileRenderer.color = color;
        levelRowIndex = levelRow;
        floor = true;
    }

    public void LevelEditorPreviewInit(Color color, int levelRow)
    {
        Init(color, levelRow);
    }

    /// <summary>
    /// The top corner of the tile's diamond, half a unit above its centre, used for depth sorting.
    /// </summary>
    public Vector3 GetTopPoint()
    {
        return transform.position + new Vector3(0, 0.5f, 0);
    }

    public void SetHighlighted(bool flag)
    {
        tileRenderer.color = flag ? highlightColor : _tileColor;
    }

    /// <summary>
    /// Called each frame the track moves, with the tile's row distance ahead of the player.
    /// </summary>
    public virtual void OnMove(float distanceToPlayer)
    {
    }

    public virtual void OnPlayerCollided(Player player)
    {
    }
}
