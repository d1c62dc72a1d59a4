using UnityEngine;

/// <summary>
/// The runner's player. TrackManager moves it between lanes; the player itself jumps, falls
/// with gravity, keeps its rings and dies when it falls with no floor under it or meets a hazard.
/// </summary>
public class Player : MonoBehaviour
{
    public const KeyCode JumpKey = KeyCode.Space;

    public struct PlayerState
    {
        public bool isDead;
        public int rings;
        public bool grounded;
        public float verticalPos;
    }

    [SerializeField] private Transform playerSkin;
    [SerializeField] private Animator animator;
    [SerializeField] private float jumpVelocity = 12f;
    [SerializeField] private float gravity = 30f;
    [SerializeField] private float deathDepth = -2f;

    public bool playerCanInput;

    private PlayerState _state;
    private float _verticalVelocity;
    private bool _floor = true;

    public Transform PlayerSkin
    {
        get { return playerSkin; }
    }

    private void Update()
    {
        if (_state.isDead)
            return;

        if (playerCanInput && Input.GetKeyDown(JumpKey))
        {
            PressJump();
        }

        float previousPos = _state.verticalPos;
        _verticalVelocity -= gravity * Time.deltaTime;
        _state.verticalPos += _verticalVelocity * Time.deltaTime;

        // Lands only when coming down onto a floor from above; once below the floor's level (in a
        // gap) the player keeps falling.
        if (_floor && previousPos >= 0 && _state.verticalPos <= 0)
        {
            _state.verticalPos = 0;
            _verticalVelocity = 0;
            _state.grounded = true;
        }
        else
        {
            _state.grounded = false;
        }

        SetSkinHeight();

        if (_state.verticalPos < deathDepth)
        {
            Die();
        }
    }

    public void SetRunSpeed(int runSpeed)
    {
        animator.SetFloat("RunSpeed", runSpeed);
    }

    public void Reset()
    {
        _state = new PlayerState() { grounded = true };
        _verticalVelocity = 0;
        _floor = true;
        SetSkinHeight();
    }

    public PlayerState GetPlayerState()
    {
        return _state;
    }

    public void SetFloor(bool floor)
    {
        _floor = floor;
    }

    public void SetRings(int rings)
    {
        _state.rings = rings;
    }

    /// <summary>
    /// Jumps if the player stands on the ground.
    /// </summary>
    public void PressJump()
    {
        if (_state.grounded)
        {
            SetVerticalVelocity(jumpVelocity);
        }
    }

    public void SetVerticalVelocity(float velocity)
    {
        _verticalVelocity = velocity;
        _state.grounded = false;
    }

    /// <summary>
    /// Kills the player once and tells the track.
    /// </summary>
    public void Die()
    {
        if (_state.isDead)
            return;

        _state.isDead = true;
        _state.grounded = false;
        EventManager.TriggerEvent("RunnerPlayerDied", null);
    }

    private void SetSkinHeight()
    {
        Vector3 pos = playerSkin.localPosition;
        pos.y = _state.verticalPos;
        playerSkin.localPosition = pos;
    }
}
