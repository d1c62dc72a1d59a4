using UnityEngine;

/// <summary>
/// Holds an object's position on the runner's cartesian grid (x along the lanes, y along the
/// rows) and places its transform on screen with the track's isometric mapping.
/// </summary>
public class IsometricTransform : MonoBehaviour
{
    [SerializeField] private Vector2 cartesianPosition;
    [SerializeField] private Vector2 unitSize = Vector2.one;

    /// <summary>
    /// The cartesian grid position; setting it moves the transform.
    /// </summary>
    public Vector2 IsoPosition
    {
        get { return cartesianPosition; }
        set { SetPos(value); }
    }

    /// <summary>
    /// The unit's footprint on the grid, centred on its position.
    /// </summary>
    public Rect CartesianRect
    {
        get { return new Rect(cartesianPosition - unitSize / 2f, unitSize); }
    }

    public void SetPos(Vector2 cartesianPos)
    {
        cartesianPosition = cartesianPos;
        // Same mapping as TrackManager.CartesianToIso; the depth (z) is left to the z-sorting.
        Vector3 localPos = transform.localPosition;
        localPos.x = cartesianPos.y - cartesianPos.x;
        localPos.y = (cartesianPos.x + cartesianPos.y) / 2f;
        transform.localPosition = localPos;
    }

    public void Move(Vector2 cartesianDelta)
    {
        SetPos(cartesianPosition + cartesianDelta);
    }

    public bool PointOverlapsUnit(Vector2 cartesianPoint)
    {
        return CartesianRect.Contains(cartesianPoint);
    }
}
