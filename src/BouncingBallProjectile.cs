using UnityEngine;

/// <summary>
/// A ball that bounces as it rolls down its lane.
/// </summary>
public class BouncingBallProjectile : Projectile
{
    [SerializeField] private Transform ball;
    [SerializeField] private float bounceHeight = 1f;
    [SerializeField] private float bounceLength = 2f;

    private float _distanceRolled;

    public override void Init()
    {
        _distanceRolled = 0;
        SetBallHeight();
    }

    public override void OnMove(Vector2 cartesianDelta)
    {
        base.OnMove(cartesianDelta);
        _distanceRolled += cartesianDelta.magnitude;
        SetBallHeight();
    }

    /// <summary>
    /// One bounce every bounceLength rows: a half sine wave from the ground up to bounceHeight.
    /// </summary>
    private void SetBallHeight()
    {
        Vector3 pos = ball.localPosition;
        pos.y = bounceHeight * Mathf.Abs(Mathf.Sin(Mathf.PI * _distanceRolled / bounceLength));
        ball.localPosition = pos;
    }
}
