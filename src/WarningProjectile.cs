using UnityEngine;

/// <summary>
/// A projectile that first flashes its lane for its launch delay, then flies down it.
/// </summary>
public class WarningProjectile : Projectile
{
    private float _spawnTime;
    private bool _warningStarted;

    public override void Init()
    {
        _spawnTime = Time.time;
        _warningStarted = false;
    }

    public override void OnMove(Vector2 cartesianDelta)
    {
        if (!_warningStarted)
        {
            _warningStarted = true;
            TrackManager track = GetComponentInParent<TrackManager>();
            // The projectile's x is its negated lane.
            track.StartCoroutine(track.FlickerCoroutine(Mathf.RoundToInt(-CartesianPos.x), ProjectileLaunchDelay));
        }

        if (Time.time - _spawnTime < ProjectileLaunchDelay)
            return;

        base.OnMove(cartesianDelta);
    }
}
