/*
 * Runs an isometric lane runner. The track is a grid of tile objects in track coordinates, where x
 * is the lane (0, -1, -2 …) and y runs along the track, and Update scrolls it toward negative y
 * while the player is alive. Rows are refilled at the far edge from the level's tile grid, and
 * tiles are destroyed once they pass a destroy point. Init lays out the first plain rows, and
 * StartLevel queues projectiles and arms the level; the level clock starts when data row 0 reaches
 * the player's row. Keyboard input moves the player between lanes, collisions are tested in track
 * coordinates, and every position is converted to screen coordinates and depth-sorted. Reaching
 * the last data row ends the level through win or lose coroutines that report the result through
 * EventManager.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.Pool;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Init must run before Update: Update reads _levelData, projectilesToSpawn and the first child of
/// tilesRoot, and only Init sets up all three.
/// </summary>
public class TrackManager : MonoBehaviour
{
    [SerializeField] private RunnerInputCheck _inputCheck;


    [Header("Tile Prefabs")]
    [SerializeField] private Tile templateTile;
    [SerializeField] private SpringTile templateSpringTile;
    [SerializeField] private RingTile templateRingTile;
    [SerializeField] private SpikeFloorTile templateSpikeFloorTile;
    [SerializeField] private OpponentTile templateOpponentTile;
    [SerializeField] private GapTile templateGapTile;
    [SerializeField] private MeteorTile templateChaosSpearTile;
    [SerializeField] private MeteorTile temlateFallingStarTile;
    [SerializeField] private BreakingTile templateStarBreakingTile;
    [SerializeField] private TrainHandTile templateHandBreakoutTile;
    [SerializeField] private ItemCapsuleTile ringCapsuleTile;
    [SerializeField] private BreakingTile templateBreakDownTile;
    
    [Header("Projectile Prefabs")]
    [SerializeField] private BouncingBallProjectile templateBouncingBall;
    [SerializeField] private WarningProjectile templateNinjaStar;
    [SerializeField] private WarningProjectile templateShootingStar;

    [Header("End Game Elements")]
    [SerializeField] private Transform winnerPrize;
    [SerializeField] private Graphic cameraFade;
    [SerializeField] private GameObject loseText;
    [Header("Train")]
    [SerializeField] public TrainChaseBehavior trainBack;
    [SerializeField] private TrainBattleBehavior trainFront;


    [Header("Other Data")]
    [SerializeField] private Color tileColor1;
    [Header("Other Data")]
    [SerializeField] private Color tileColor2;
    /// <summary>
    /// Tiles and projectiles whose world x falls left of this point are destroyed, and its world y
    /// is the depth-0 end of zSortWorldPoint.
    /// </summary>
    [SerializeField] private Transform destoyPoint;
    
    [Header("Background")]
    [SerializeField] private GameObject placeholderBackground;
    [SerializeField] private MeshRenderer backgroundLayer1;
    [SerializeField] private MeshRenderer backgroundLayer2;
    [SerializeField] private SpriteRenderer backgroundBlackout;

    /// <summary>
    /// Track scroll rate in rows per second along y; set from level data and zeroed by StopLevel.
    /// </summary>
    [SerializeField] public float speed = 1f;
    /// <summary>
    /// Selects the final-push win path and the faded background swap.
    /// </summary>
    private bool isFinalPush = false;
    
    /// <summary>
    /// Index of the next data row to spawn at the far edge. Any value outside the TileData row
    /// range spawns Standard tiles, so the large start value keeps the track plain until StartLevel
    /// sets it to 0.
    /// </summary>
    private int levelRow = 999999;
    /// <summary>
    /// The player's row sits at track y = -18; row checks use a band of ±0.5 around it, and
    /// projectile timing uses this distance.
    /// </summary>
    private int playerDistanceFromLevelStart = 18;
    
    /// <summary>
    /// A value of -1 means the level clock has not started. Update sets it when data row 0 reaches
    /// the player's row, and projectile spawn times and progress are measured from it.
    /// </summary>
    private float levelStartTime = -1f;
    private float levelEndTime = -1f;

    public RunnerInputCheck InputReadyCheck
    {
        get { return _inputCheck; }
    }
    
    /// <summary>
    /// The level requirement scaled by the MinigameRingsRequired preference and rounded, e.g. 15 ×
    /// 0.8 = 12; it is recomputed on Init, on StartLevel and on a preference change.
    /// </summary>
    private int ringsToWin = 0;

    #region object pooling

    private ObjectPool<Tile> _tilePool;
    [SerializeField] private Transform _tilePoolTransform;

    #endregion

    private float _distanceTraveled = 0;
    [SerializeField] private Player _player;
    /// <summary>
    /// Player position in track coordinates: x is clamped to the lane range and y stays at the
    /// player row except during the win tweens.
    /// </summary>
    private Vector2 playerCartPos;

    /// <summary>
    /// Counts laid-out and spawned rows; its parity combined with the lane index alternates the two
    /// tile colours, giving a checkerboard floor.
    /// </summary>
    private int rowsSpawned = 0;

    /// <summary>
    /// Created lazily under this object. Every child is expected to carry a Tile, and the newest
    /// tile is kept as child 0 through SetAsFirstSibling so that Update can read the front row from
    /// it.
    /// </summary>
    private Transform tilesRoot
    {
        get
        {
            if (_tilesRoot != null)
                return _tilesRoot;
            
            _tilesRoot = new GameObject() { name = "TilesRoot" }.transform;
            _tilesRoot.parent = transform;
            _tilesRoot.localPosition = Vector3.zero;
            return _tilesRoot;
        }
    }
    [SerializeField] private Transform projectilesRoot;

    /// <summary>
    /// Stops CheckLevelComplete from starting a second ending while a win or lose coroutine runs;
    /// StartLevel clears it.
    /// </summary>
    private bool endCoroutineRunning = false;

    
    /// <summary>
    /// Subscribes to death and preference events for as long as the component is enabled, and reads
    /// the no-gaps preference once here; later changes arrive through OnPlayerPrefUpdated.
    /// </summary>
    private void OnEnable()
    {
        EventManager.StartListening("RunnerPlayerDied", OnPlayerDied);
        EventManager.StartListening("PlayerPrefUpdated", OnPlayerPrefUpdated);

        noFloorGaps = PlayerPrefs.GetInt("MinigameNoFloorGaps", 0) > 0;
    }

    private void OnDisable()
    {
        EventManager.StopListening("RunnerPlayerDied", OnPlayerDied);
        EventManager.StopListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }

    /// <summary>
    /// Reacts only to the two minigame preferences, and ignores a message without PlayerPrefKey. A
    /// new ring multiplier takes effect at once and is rebroadcast so listeners show the new
    /// target.
    /// </summary>
    private void OnPlayerPrefUpdated(Dictionary<string, object> message)
    {

        if (!message.ContainsKey("PlayerPrefKey"))
        {
            return;
        }

        string updatedKey = (string)message["PlayerPrefKey"];

        if (updatedKey == "MinigameNoFloorGaps")
        {
            noFloorGaps = PlayerPrefs.GetInt("MinigameNoFloorGaps", 0) > 0;
        }
        
        if (updatedKey == "MinigameRingsRequired")
        {
            ringsToWin = Mathf.RoundToInt(_levelData.ringsToWin * PlayerPrefs.GetFloat("MinigameRingsRequired", 1f));
            EventManager.TriggerEvent("RunnerSetRingsToWin", new Dictionary<string, object>() { { "RingsToWin", ringsToWin } });
        }
    }
    
    /// <summary>
    /// Prepares the track. It uses the built-in test layout when no data is given and otherwise a
    /// new RunnerLevelData built from the data passed in. It then sets the background, speed and
    /// ring target, shifts the track for its lane count, lays out plain rows and centres the
    /// player. Level rows only start spawning once StartLevel sets levelRow to 0.
    /// </summary>
    public void Init(RunnerLevelData levelData = null, bool finalPushLevel = false)
    {
        _tilePool = new ObjectPool<Tile>(
            createFunc: () => { 
                Tile newObj = Instantiate(templateTile);
                newObj.gameObject.SetActive(true);
                newObj.transform.parent = _tilePoolTransform;
                newObj.transform.localPosition = Vector3.zero;
                return newObj; },
            actionOnGet: obj => obj.gameObject.SetActive(true),
            actionOnRelease: obj =>
            {
                obj.transform.parent = _tilePoolTransform;
                obj.transform.localPosition = Vector3.zero;
                obj.gameObject.SetActive(false);
            },
            actionOnDestroy: obj => Destroy(obj.gameObject),
            collectionCheck: false,
            defaultCapacity: 50,
            maxSize: 100);
        
        if (levelData == null)
            _levelData = GetLevelData();
        else
            _levelData = new RunnerLevelData(levelData);

        ringsToWin = Mathf.RoundToInt(_levelData.ringsToWin * PlayerPrefs.GetFloat("MinigameRingsRequired", 1f));
        // Passing true swaps the materials straight away instead of fading, whatever isFinalPush
        // holds from an earlier level.
        LoadLevelBG(_levelData, true);
        isFinalPush = finalPushLevel;
        speed = _levelData.speed;
        
        // Shifts the track up half a unit per lane beyond three, e.g. 5 lanes gives 0.5 × (5 − 3)
        // = 1, while 3 lanes leaves it in place. The shift adds to the current position, so each
        // Init call moves the track again.
        float levelYOffset = 0.5f * (_levelData.TileData.GetLength(1) - 3);
        Vector3 pos = transform.localPosition;
        pos.y += levelYOffset;
        transform.localPosition = pos;
        
        LayoutTiles();
        // Init queues no projectiles; StartLevel fills this list.
        projectilesToSpawn = new List<QueuedProjectile>();

        SetPlayerPosToCenter();
        EventManager.TriggerEvent("RunnerSetRingsToWin", new Dictionary<string, object>(){{"RingsToWin", ringsToWin}});
        EventManager.TriggerEvent("RunnerResetLevel", null);
    }

    /// <summary>
    /// Re-runs StartLevel with the stored data and final-push flag; unlike RestartFinalPushLevel,
    /// it keeps the tiles already on the track.
    /// </summary>
    public void RestartLevel()
    {
       StartLevel(_levelData, isFinalPush);
    }

    /// <summary>
    /// Arms a level: it takes new data if given, rebuilds the projectile queue, resets the player
    /// and sends the ring target and reset events. Setting levelRow to 0 makes Update spawn data
    /// row 0 at the far edge next. Setting levelStartTime to -1 holds projectiles back until that
    /// row reaches the player.
    /// </summary>
    public void StartLevel(RunnerLevelData levelData = null, bool finalPushLevel = false, bool centerSonic = true)
    {
        
        endCoroutineRunning = false;


        _player.playerCanInput = true;
        
        if (levelData != null)
        {
            _levelData = new RunnerLevelData(levelData);
            speed = _levelData.speed;
            
        }
        
        ringsToWin = Mathf.RoundToInt(_levelData.ringsToWin * PlayerPrefs.GetFloat("MinigameRingsRequired", 1f));
        isFinalPush = finalPushLevel;
        LoadLevelBG(_levelData);
        
        projectilesToSpawn = new List<QueuedProjectile>();
        
        // ProjectileData is indexed [row, lane]. Each positive cell queues one projectile of that
        // type in that lane, and zero cells queue nothing.
        for (int i = 0; i < _levelData.ProjectileData.GetLength(0); i++)
        {
            for (int j = 0; j < _levelData.ProjectileData.GetLength(1); j++)
            {
                if (_levelData.ProjectileData[i, j] > 0)
                {
                    QueuedProjectile queuedProjectile = new QueuedProjectile(i, j, GetProjectilePrefab((ProjectileType)_levelData.ProjectileData[i,j]), speed, Mathf.Abs(playerDistanceFromLevelStart));
                    projectilesToSpawn.Add(queuedProjectile);
                }
            }
        }
        // Queued by spawn time, so a projectile due earlier never waits behind an earlier row's.
        projectilesToSpawn.Sort((a, b) => a.SpawnTime.CompareTo(b.SpawnTime));
        
        // The run speed is derived from the level speed through MathUtils.Map, with source range
        // 5–12 and target range 12–22, and then rounded.
        _player.SetRunSpeed(Mathf.RoundToInt(MathUtils.Map(speed, 5, 12, 12, 22)));
        
        _player.Reset();
        // RestartCoroutine passes false because it has already centred the player before fading
        // back in.
        if(centerSonic)
            SetPlayerPosToCenter();
        EventManager.TriggerEvent("RunnerSetRingsToWin", new Dictionary<string, object>(){{"RingsToWin", ringsToWin}});
        EventManager.TriggerEvent("RunnerResetLevel", null);

        levelRow = 0;
        levelStartTime = -1f;
    }

    /// <summary>
    /// Freezes the track: speed 0 stops tile movement, and a levelRow past every data row makes any
    /// further rows plain Standard tiles.
    /// </summary>
    public void StopLevel()
    {
        levelRow = 99999;
        speed = 0;
    }

    public void RestartFinalPushLevel()
    {
        StartCoroutine(RestartCoroutine());
    }

    /// <summary>
    /// Fades to black over 2 s, then builds a fresh track of plain rows and resets the player and
    /// the chasing train. It fades back in over 1 s and restarts the same level 0.5 s later.
    /// StartLevel runs last, so levelRow and the projectile queue are reset only after the screen
    /// is visible again.
    /// </summary>
    IEnumerator RestartCoroutine()
    {
        //fade to black
        cameraFade.color = Vector4.zero;
        yield return cameraFade.DOFade(1, 2f).WaitForCompletion();

        //clear level
        ClearLevel();
        LayoutTiles();
        _player.Reset();
        SetPlayerPosToCenter();
        speed = _levelData.speed;
        trainBack.Reset();
        levelStartTime = -1;
        loseText.gameObject.SetActive(false);
        yield return new WaitForSeconds(1f);
        yield return cameraFade.DOFade(0, 1f).WaitForCompletion();
        yield return new WaitForSeconds(0.5f);
        StartLevel(_levelData, isFinalPush, false);
    }

    /// <summary>
    /// Does the same rebuild as RestartCoroutine but without the fade, the train reset or
    /// StartLevel, so the track is left with plain rows and no projectiles queued.
    /// </summary>
    public void ResetGameToEmpty()
    {
        
        
        //clear level
        ClearLevel();
        LayoutTiles();
        _player.Reset();
        SetPlayerPosToCenter();
        speed = _levelData.speed;
        levelStartTime = -1;
        loseText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Lanes sit at x = 0, -1, -2 …, so the centre is -floor(lanes / 2): 3 lanes gives -1 and 4
    /// lanes gives -2.
    /// </summary>
    void SetPlayerPosToCenter()
    {
        playerCartPos = new Vector2(-Mathf.FloorToInt(_levelData.TileData.GetLength(1) / 2f),
            -playerDistanceFromLevelStart);
    }

    /// <summary>
    /// Empties the projectile queue and removes every spawned projectile and tile. Callers lay out
    /// new tiles right after this, because Update needs at least one tile under tilesRoot.
    /// </summary>
    void ClearLevel()
    {
        projectilesToSpawn.Clear();
        foreach (Transform child in projectilesRoot)
        {
            Destroy(child.gameObject);
        }
        // Destroyed objects go at the end of the frame; detached now, the next Update walks none.
        projectilesRoot.DetachChildren();

        foreach (Transform child in tilesRoot)
        {
            Destroy(child.gameObject);
        }
        tilesRoot.DetachChildren();
    }

    /// <summary>
    /// Highlights the tiles of one lane, passed as a positive index and matched at x = -lane. The
    /// highlight toggles every 0.1 s until 0.5 s before the duration ends, then stays on for 0.5 s
    /// and turns off; e.g. a duration of 2 flickers for 1.5 s. A duration of 0.5 s or less skips
    /// the flicker entirely.
    /// </summary>
    public IEnumerator FlickerCoroutine(int lane, float duration)
    {
        float flickerRate = 0.1f;
        float finalHoldDuration = 0.5f;
        float timeStart = Time.time;
        float timeOfLastFlicker = timeStart;
        
        // Starts false, so the first toggle, 0.1 s in, turns the initial highlight off.
        bool flag = false;
        
        ToggleLaneHighlight(-lane, true);
        
        while (Time.time - timeStart < duration - finalHoldDuration)
        {
            if (Time.time - timeOfLastFlicker >= flickerRate)
            {
                ToggleLaneHighlight(-lane, flag);
                flag = !flag;
                timeOfLastFlicker = Time.time;
            }
            yield return null;
        }
        
        ToggleLaneHighlight(-lane, true);
        yield return new WaitForSeconds(finalHoldDuration);
        ToggleLaneHighlight(-lane, false);
    }

    /// <summary>
    /// An exact float comparison works here because a tile's x is set to a whole lane number on
    /// spawn and Update moves tiles only along y.
    /// </summary>
    void ToggleLaneHighlight(float cartXPos, bool flag)
    {
        foreach (Transform tileTransform in tilesRoot)
        {
            Tile tile = tileTransform.GetComponent<Tile>();
            if (tile.CartesianPos.x == cartXPos)
            {
                tile.SetHighlighted(flag);
            }
        }
    }


  
    /// <summary>
    /// Runs one frame of the track in a fixed order. It releases due projectiles, moves the tiles
    /// and applies their effects on the player, then moves projectiles. Finally it places the
    /// player, applies lane input and refills the far row. Tile movement and projectile release
    /// stop while the player is dead, but projectiles already spawned keep moving.
    /// </summary>
    void Update()
    {
        // Rows travelled this frame, e.g. speed 5 with a 0.02 s frame gives 0.1 rows.
        float moveAmount = speed * Time.deltaTime;
        _distanceTraveled += moveAmount;

        debugCoordinates = new List<(Vector3, string)>();

        int projectileIndex = 0;
        // Projectiles are released in list order, which is spawn-time order. The loop only
        // advances the index when the current entry's time has passed but it did not spawn, and
        // that branch cannot be reached once the time has started, so in practice it stops at the
        // first entry that is not due yet.
        while(!_player.GetPlayerState().isDead && projectileIndex < projectilesToSpawn.Count){
            QueuedProjectile toSpawn = projectilesToSpawn[projectileIndex];
            if (levelStartTime > 0 && (Time.time - levelStartTime) >= toSpawn.SpawnTime)
            {
                Projectile projectile = CreateProjectileOfType(toSpawn.ProjectileType);
                // A projectile starts at the far edge (y 0) in its queued lane and travels toward
                // the player row, and its queued spawn time allows for that distance.
                projectile.IsometricTransform.SetPos(new Vector2(-toSpawn.Lane, 0));
                projectile.Init();
                zSortTransform(projectile.transform);
                projectilesToSpawn.RemoveAt(projectileIndex);
            }
            else if (levelStartTime < 0 || ((Time.time - levelStartTime) < toSpawn.SpawnTime))
            {
                break;
            }
            else
            {
                projectileIndex++;
            }
        }
        
        
        
        //prevent enemies and obstacles from spawning/moving when the player is dead.
        if(!_player.GetPlayerState().isDead){
        //move all currently spawned tiles
            foreach (Transform tileTransform in tilesRoot)
            {
                Tile tile = tileTransform.GetComponent<Tile>();
                tile.drawGizmo = false;
                tile.IsometricTransform.Move(new Vector2(0, -1) * moveAmount);
                zSortTile(tile);
                Vector2 curCartPos = tile.CartesianPos;
                debugCoordinates.Add((tileTransform.transform.position, $"{curCartPos.x}, {curCartPos.y}"));
                
                tile.OnMove(curCartPos.y - playerCartPos.y);
                
                // A tile row stays inside this ±0.5 band for about 1 / speed seconds, so the
                // checks below repeat on every frame during that time.
                if (curCartPos.y < -playerDistanceFromLevelStart + 0.5f && curCartPos.y > -playerDistanceFromLevelStart - 0.5f) //tile is in the player's row
                {
                    // The tile under the player's exact position sets the floor the player stands
                    // on this frame.
                    if (tile.IsometricTransform.PointOverlapsUnit(playerCartPos))
                    {
                        _player.SetFloor(tile.floor);
                        tile.drawGizmo = true;
                    }
                    
                    // A hit needs the tile within one lane, within half its colliderSize along y
                    // and within colliderSize along x. For example, colliderSize 0.5 allows |dx| ≤
                    // 0.5 and a y window of ±0.25. OnPlayerCollided can fire on several
                    // consecutive frames while the overlap lasts.
                    if (Mathf.Abs(curCartPos.x - playerCartPos.x) <= 1
                        && curCartPos.y < -playerDistanceFromLevelStart + tile.colliderSize / 2f
                        && curCartPos.y > -playerDistanceFromLevelStart - tile.colliderSize / 2f
                        && Mathf.Abs(curCartPos.x - playerCartPos.x) <= tile.colliderSize
                       )//player is colliding with tile
                    {
                        tile.OnPlayerCollided(_player);
                    }

                    // Only lane-0 tiles report, so each data row is checked once per frame rather
                    // than once per lane; rows whose index falls outside TileData are skipped.
                    if (curCartPos.x == 0 && tile.levelRowIndex >= 0 && tile.levelRowIndex < _levelData.TileData.GetLength(0))
                    {
                        CheckLevelComplete(tile.levelRowIndex);
                    }

                    // The levelStartTime < 0 test makes this fire once per start, and the ring
                    // count restarts from zero together with the clock.
                    if (tile.levelRowIndex == 0 && levelStartTime < 0)
                    {
                        //trigger level start
                        levelStartTime = Time.time;
                        _player.SetRings(0);
                    }
                }

                // Destroy takes effect at the end of the frame, so the loop over tilesRoot's
                // children still visits every tile this frame.
                if(tileTransform.transform.position.x < destoyPoint.position.x)
                    Destroy(tileTransform.gameObject);

            }
        }

        //move all current projectiles
        foreach (Transform transformObj in projectilesRoot)
        {
            Projectile proj = transformObj.GetComponent<Projectile>();
            
            // While the player is dead the track is stopped, so projectiles move only by their own
            // extra speed; otherwise that extra speed is added to the track speed.
            if(_player.GetPlayerState().isDead)
                proj.OnMove(new Vector2(0, -1) * (proj.AdditionalSpeed * Time.deltaTime));
            else
                proj.OnMove(new Vector2(0, -1) * ((speed + proj.AdditionalSpeed) * Time.deltaTime));
            
            // Uses the same row band and hit test as the tiles, with the projectile's ColliderSize
            // in place of the tile's.
            if (proj.CartesianPos.y < -playerDistanceFromLevelStart + 0.5f && proj.CartesianPos.y > -playerDistanceFromLevelStart - 0.5f)//is in player row
            {
                if (Mathf.Abs(proj.CartesianPos.x - playerCartPos.x) <= 1
                    && proj.CartesianPos.y < -playerDistanceFromLevelStart + proj.ColliderSize / 2f
                    && proj.CartesianPos.y > -playerDistanceFromLevelStart - proj.ColliderSize / 2f
                    && Mathf.Abs(proj.CartesianPos.x - playerCartPos.x) <= proj.ColliderSize
                    )//player is colliding with projectile
                {
                    proj.OnPlayerCollided(_player);
                }
            }
            
            zSortTransform(transformObj);
            
            if(transformObj.position.x < destoyPoint.position.x)
                Destroy(proj.gameObject);
            
        }

        //isometric cart player pos
        Vector3 convertedPlayerpos = CartesianToIso(playerCartPos);
        // For example, the player at (-1, -18) maps to (-17, -9.5).
        _player.transform.localPosition = convertedPlayerpos;

        zSortTransform(_player.transform);
        
        //update the player cart pos
        float playerMoveSpeed = 5f;
        // playerMoveSpeed is in lanes per second and is halved to 2.5 while the player is
        // airborne. On the ground, holding keys from both groups cancels out.
        if (_player.playerCanInput && !_player.GetPlayerState().isDead)
        {
            if (Input.GetKey(KeyCode.LeftArrow) ||
                Input.GetKey(KeyCode.UpArrow) ||
                Input.GetKey(KeyCode.Z) ||
                Input.GetKey(KeyCode.Q) ||
                Input.GetKey(KeyCode.W) ||
                Input.GetKey(KeyCode.A) ||
                Input.GetKey(KeyCode.Semicolon)
                ) //move down lanes
            {
                if (!_player.GetPlayerState().grounded)
                {
                    playerMoveSpeed *= 0.5f;
                }

                playerCartPos.x += Time.deltaTime * playerMoveSpeed;
            }

            if (Input.GetKey(KeyCode.RightArrow) ||
                Input.GetKey(KeyCode.DownArrow) ||
                Input.GetKey(KeyCode.D) ||
                Input.GetKey(KeyCode.S) ||
                Input.GetKey(KeyCode.U) ||
                Input.GetKey(KeyCode.I)
                )//move up lanes
            {
                if (!_player.GetPlayerState().grounded)
                {
                    playerMoveSpeed *= 0.5f;
                }

                playerCartPos.x -= Time.deltaTime * playerMoveSpeed;
            }
        }

        // Keeps the player on the track, e.g. 3 lanes gives x in [-2, 0]. Since x is continuous,
        // the player can stand between two lanes.
        playerCartPos.x = Mathf.Clamp(playerCartPos.x, 
            -(_levelData.TileData.GetLength(1) - 1),
            0
            );

        // Child 0 is the last tile placed, which belongs to the newest row. Once that row moves
        // below y = 1, a single new row goes one unit ahead of it, so rows stay evenly spaced;
        // e.g. a front row at 0.95 places the next one at 1.95.
        Tile frontRow = tilesRoot.GetChild(0).GetComponent<Tile>();
        if (frontRow.CartesianPos.y < 1)
        {
            for (int i = 0; i < _levelData.TileData.GetLength(1); i++)
            {
                Color newTileCol = ((rowsSpawned + i) % 2 == 0) ? _levelData.tileColor1 : _levelData.tileColor2;
                int[,] levelTileData = _levelData.TileData;
                TileType spawnTileType = TileType.Standard;
                
                // Rows spawned before StartLevel, or after the data runs out, become Standard
                // tiles.
                if(levelRow >= 0 && levelRow < levelTileData.GetLength(0) )
                    spawnTileType = (TileType)levelTileData[levelRow,i];
                
                Tile newTile = CreateTileOfType(spawnTileType, levelRow, newTileCol);

                Transform newTileTransform = newTile.transform;
                newTileTransform.SetParent(tilesRoot);
                
                newTileTransform.gameObject.SetActive(true);
                newTile.IsometricTransform.SetPos(new Vector2(-i, frontRow.CartesianPos.y + 1));
                newTileTransform.SetAsFirstSibling();
            }

            levelRow++;
            rowsSpawned++;
        }
    }

    /// <summary>
    /// Swaps the two background materials only when the new first material is set and differs from
    /// the current one. In a final-push level, unless forced, a blackout fades in over 1 s after a
    /// 0.5 s delay, the materials swap at full black, and the blackout fades out over 1.5 s.
    /// </summary>
    private void LoadLevelBG(RunnerLevelData levelDataIn, bool forceImmediate = false)
    {
        if (levelDataIn.backgroundMaterial1 != null && levelDataIn.backgroundMaterial1 != backgroundLayer1.sharedMaterial)
        {
            if (isFinalPush && !forceImmediate)
                backgroundBlackout.DOFade(1, 1).SetDelay(0.5f).OnComplete(() =>
                {
                    backgroundLayer1.sharedMaterial = levelDataIn.backgroundMaterial1;
                    backgroundLayer2.sharedMaterial = levelDataIn.backgroundMaterial2;
                    backgroundBlackout.DOFade(0, 1.5f);
                });
            else
            {
                backgroundLayer1.sharedMaterial = levelDataIn.backgroundMaterial1;
                backgroundLayer2.sharedMaterial = levelDataIn.backgroundMaterial2;
            }
        }
    }

    /// <summary>
    /// Places 20 rows of Standard tiles at y = -19 through 0 across every lane, covering the track
    /// from behind the player row up to the spawn edge. Each tile becomes the first sibling, so the
    /// lane -(lanes − 1) tile of row 0 ends up as child 0, which Update treats as the front row.
    /// </summary>
    void LayoutTiles()
    {
        for (int i = -19; i <= 0; i++)
        {
            for (int j = 0; j < _levelData.TileData.GetLength(1); j++)
            {
                Color newTileCol = ((rowsSpawned + j) % 2 == 0) ? _levelData.tileColor1 : _levelData.tileColor2;
                Tile newTile = CreateTileOfType(TileType.Standard, levelRow, newTileCol);
                
                Transform newTileTransform = newTile.transform;
                newTileTransform.SetParent(tilesRoot);
                
                newTileTransform.gameObject.SetActive(true);
                newTile.IsometricTransform.SetPos(new Vector2(-j, i));
                newTileTransform.SetAsFirstSibling();
            }

            rowsSpawned++;
        }

        templateTile.gameObject.SetActive(false);
    }

    /// <summary>
    /// Instantiates a new copy on each call and gives it its colour and data row index.
    /// </summary>
    public Tile CreateTileOfType(TileType tileType, int levelRow, Color tileCol)
    {
        Tile newTile = Instantiate(GetTilePrefab(tileType));
        newTile.Init(tileCol, levelRow);

        return newTile;
    }

    /// <summary>
    /// With the no-gaps preference on, the gap and breaking floor types become Standard. Any other
    /// type maps to its own prefab, and an unmatched value falls back to the plain tile.
    /// </summary>
    public Tile GetTilePrefab(TileType type)
    {
        if (noFloorGaps && (type == TileType.EmptyGap || type == TileType.StarBreakingUp || type == TileType.BreakDown))
        {
            type = TileType.Standard;
        }
        
        switch (type)
        {
            case TileType.Spring:
                return templateSpringTile;
            case TileType.Ring:
                return templateRingTile;
            case TileType.SpikeFloor:
                return templateSpikeFloorTile;
            case TileType.Opponent:
                return templateOpponentTile;
            case TileType.EmptyGap:
                return templateGapTile;
            case TileType.FallingStar:
                return temlateFallingStarTile;
            case TileType.ChaosSpear:
                return templateChaosSpearTile;
            case TileType.StarBreakingUp:
                return templateStarBreakingTile;
            case TileType.HandBreakOut:
                return templateHandBreakoutTile;
            case TileType.RingCapsule:
                return ringCapsuleTile;
            case TileType.BreakDown:
                return templateBreakDownTile;
            default:
                return templateTile;
        }
    }

    /// <summary>
    /// Instantiates the projectile under projectilesRoot, so Update moves it and ClearLevel removes
    /// it; a type without a prefab returns null.
    /// </summary>
    public Projectile CreateProjectileOfType(ProjectileType type)
    {
        Projectile projectile = GetProjectilePrefab(type);
        if (projectile != null)
        {
            return Instantiate(projectile, projectilesRoot);
        }
        return null;
        
    }

    Projectile GetProjectilePrefab(ProjectileType type)
    {
        switch (type)
        {
            case ProjectileType.BouncingBall:
                return templateBouncingBall;
            case ProjectileType.NinjaStar:
                return templateNinjaStar;
            case ProjectileType.ShootingStar:
                return templateShootingStar;
            default: 
                return null;
        }
    }

    /// <summary>
    /// Builds the fallback level that Init uses when no data is passed: 3 lanes, speed 5 and 15
    /// rings, with levelDataCollect as the tile grid. Its projectile grid has the same size and is
    /// left all zero, so StartLevel queues no projectiles.
    /// </summary>
    RunnerLevelData GetLevelData()
    {
        RunnerLevelData testLevel = new RunnerLevelData()
        {
            name = "collect test",
            numLanes = 3,
            speed = 5f,
            ringsToWin = 15 
        };
        
        int[,] testProjectileLayout = new int[levelDataCollect.GetLength(0), levelDataCollect.GetLength(1)];
        testLevel.SetLevelData(levelDataCollect, testProjectileLayout);
        return testLevel;
    }

    /// <summary>
    /// Called on every frame that a data row's lane-0 tile is in the player row. It reports
    /// progress as elapsed time over numRows / speed; e.g. 51 rows at speed 5 gives 10.2 s, so 5.1
    /// s in reports 0.5. Only the last data row, once the clock has started, goes on to end the
    /// level.
    /// </summary>
    private void CheckLevelComplete(int rowIndex)
    {
        int[,] levelTileData = _levelData.TileData;
        float minimumTime = _levelData.numRows / _levelData.speed;
        float progress = (rowIndex <= 0) ? 0 : Mathf.Clamp01((Time.time - levelStartTime)/minimumTime);
        
        EventManager.TriggerEvent("RunnerUpdateProgress", new Dictionary<string, object>(){{"progress", progress}});

        if (levelStartTime < 0 || rowIndex < levelTileData.GetLength(0) - 1)
        {
            return;
        }

        // Recorded only the first time the last row arrives.
        if (levelEndTime < 0)
        {
            levelEndTime = Time.time;
        }

        //don't do stuff if in workbench
        if (SceneManager.GetActiveScene().name == "RunnerWorkbench")
        {
            return;
        }

        if (endCoroutineRunning)
            return;
        
        // Input is cut before the outcome is decided, so the player cannot change lanes during
        // either ending.
        _player.playerCanInput = false;

        // A win needs at least the rounded target, e.g. 12 or more rings for a target of 12.
        if (_player.GetPlayerState().rings >= ringsToWin)
        {
            StartCoroutine(WinCoroutine());
        }
        else
        {
            StartCoroutine(LoseCoroutine());
        }
    }

    /// <summary>
    /// Shows the lose text after 0.5 s, then 2.5 s later clears the guard and reports a loss.
    /// </summary>
    IEnumerator LoseCoroutine()
    {
        endCoroutineRunning = true;
        yield return new WaitForSeconds(0.5f);
        loseText.SetActive(true);
        yield return new WaitForSeconds(2.5f);
        endCoroutineRunning = false;
        EventManager.TriggerEvent("MinigameFinished", new Dictionary<string, object>(){{"playerWon", false}});
    }

    /// <summary>
    /// Has three endings: a normal level, a final-push level with the front train active, where the
    /// player jumps onto the train and damages it, and a final-push level without it, which only
    /// recentres the player. Each of them ends by reporting a win.
    /// </summary>
    IEnumerator WinCoroutine()
    {
        endCoroutineRunning = true;
        // In a normal level the recentering tween is not awaited, so it runs for 3 s alongside the
        // prize moving down.
        if (!isFinalPush)
        {
            //move sonic to center
            DOTween.To(() => playerCartPos.x, x => playerCartPos.x = x,
                -Mathf.Floor(_levelData.TileData.GetLength(1) / 2f), 3f).SetEase(Ease.OutQuad);

            // The prize starts at the spawn edge (y 0) in lane -1.
            Vector2 prizeCartPos = new Vector2(-1, 0);
            //set prize pos
            Vector3 convertedPrizepos = CartesianToIso(prizeCartPos);
            convertedPrizepos.z = winnerPrize.localPosition.z;
            winnerPrize.localPosition = convertedPrizepos;
            
            
            //end position (one tile beneath the level end).
            int cartEndPosY = -playerDistanceFromLevelStart + 2;

            // The end y is -18 + 2 = -16, and the fade colour starts as transparent white.
            cameraFade.color = new Color(1, 1, 1, 0f);
            
            bool triggeredExitSFX = false;

            //move down to end position
            while (prizeCartPos.y > cartEndPosY)
            {
                // At speed 5 the prize moves 2.5 rows per second, so travelling from y 0 to -16
                // takes 6.4 s and the white fade starts 4 s in.
                float moveAmount = speed * 0.5f * Time.deltaTime;

                prizeCartPos +=  new Vector2(0, -1) * moveAmount;

                Vector3 convertedPos = CartesianToIso(prizeCartPos);
                convertedPos.z = winnerPrize.localPosition.z;
                winnerPrize.localPosition = convertedPos;

                float fadeToWhiteStart = -playerDistanceFromLevelStart + 8; //Where the white fade begins as the prize moves having picked it up.
                if (prizeCartPos.y < fadeToWhiteStart)
                {
                    //start white fadeout.
                    if (!triggeredExitSFX)
                    {
                        EventManager.TriggerEvent("StopRunnerMusic", new Dictionary<string, object>{{"fadeoutDuration", 1f}});
                        EventManager.TriggerEvent("RunnerSFX", new(){{"name", "Exit_SS"}});
                        triggeredExitSFX = true;
                    }
                    // Maps y -10 to alpha 0 and y -16 to alpha 1, clamped to that range.
                    float alpha = MathUtils.Map(prizeCartPos.y, fadeToWhiteStart, cartEndPosY, 0, 1);
                    Color col = cameraFade.color;
                    col.a = Mathf.Clamp01(alpha);
                    cameraFade.color = col;
                }

                yield return null;
            }

            // The loop can end before alpha reaches 1, so full white is set here.
            Color targCol = cameraFade.color;
            targCol.a = 1f;
            cameraFade.color = targCol;

            // Only this branch clears the guard; in the other two it stays set until StartLevel
            // clears it.
            endCoroutineRunning = false;
            prizeCartPos = new Vector2(0, 0);
        }
        else if(trainFront.gameObject.activeSelf)
        {
            
            // Moves the player to the centre lane at y -14, four rows ahead of the usual row, over
            // 3 s.
            yield return DOTween.To(() => playerCartPos, value => playerCartPos = value,
                    new Vector2(-Mathf.Floor(_levelData.TileData.GetLength(1) / 2f), -14),
                    3f)
                .SetEase(Ease.InOutQuad).WaitForCompletion();

            yield return new WaitForSeconds(1f);

            _player.PressJump();

            // Waits for the top of the jump: the loop ends on the first frame where verticalPos is
            // lower than on the frame before.
            float playerVerticalPos = _player.GetPlayerState().verticalPos;
            while(_player.GetPlayerState().verticalPos >= playerVerticalPos)
            {
                playerVerticalPos = _player.GetPlayerState().verticalPos;
                yield return null;
            }

            // With the player component disabled, the skin is lifted by 0.8 and playerCartPos
            // tweens to the train's position in 0.1 s; Update still places the player from
            // playerCartPos.
            _player.enabled = false;
            _player.PlayerSkin.DOLocalMoveY(0.8f, 0.1f).SetEase(Ease.Linear);
            //move player to the train's position
            yield return DOTween.To(() => playerCartPos, value => playerCartPos = value,
                    trainFront.IsometricPosition,
                    0.1f)
                .SetEase(Ease.Linear).WaitForCompletion();
            

            // The train's damage runs in parallel. Meanwhile the player is re-enabled with an
            // upward velocity of 5 and eased back to the centre lane of the player row over 3 s.
            StartCoroutine(trainFront.TakeDamageCoroutine());

            _player.enabled = true;
            _player.SetVerticalVelocity(5f);
            
            

            //move player back to start.
            yield return DOTween.To(() => playerCartPos, value => playerCartPos = value,
                    new Vector2(-Mathf.Floor(_levelData.TileData.GetLength(1) / 2f), -playerDistanceFromLevelStart),
                    3f)
                .SetEase(Ease.OutQuad).WaitForCompletion();
        }
        else
        {
            // In a final push without the front train, the player is recentred over 1 s without
            // waiting, and the win is reported at once.
            DOTween.To(() => playerCartPos.x, x => playerCartPos.x = x,
                -Mathf.Floor(_levelData.TileData.GetLength(1) / 2f), 1).SetEase(Ease.OutQuad);
        }


        EventManager.TriggerEvent("MinigameFinished", new Dictionary<string, object>(){{"playerWon", true}});
    }

    /// <summary>
    /// Disables the chasing train's behaviour and eases it to its lane centre at y -9 over 4 s. It
    /// then dips the train by 0.1, throws it 10.49 up in 0.3 s and hides it. The front train then
    /// appears, is initialised on the centre lane, and the coroutine waits for its fall to finish.
    /// </summary>
    public IEnumerator KickflipTrainCoroutine()
    {
        trainBack.enabled = false;

        yield return DOTween.To(() => trainBack.isometricTransform.IsoPosition, x => trainBack.isometricTransform.IsoPosition = x,
			new Vector2(trainBack.isometricTransform.CartesianRect.center.x, -9),
			4f)
            .SetEase(Ease.InOutQuad).WaitForCompletion();

        yield return trainBack.transform.DOLocalMoveY(trainBack.transform.localPosition.y - 0.1f, 0.05f).WaitForCompletion();
		yield return trainBack.transform.DOLocalMoveY(trainBack.transform.localPosition.y + 10.49f, 0.3f).SetEase(Ease.OutCubic).WaitForCompletion();
		trainBack.gameObject.SetActive(false);
        trainFront.gameObject.SetActive(true);

        trainFront.Init(-Mathf.Floor(_levelData.TileData.GetLength(1) / 2f));
		yield return StartCoroutine(trainFront.FallFromSky());
	}

    /// <summary>
    /// Any RunnerPlayerDied event stops the track and reports a loss 1.5 s later.
    /// </summary>
    private void OnPlayerDied(Dictionary<string, object> message)
    {
        StartCoroutine(PlayerDeathCoroutine());
    }
    
    private IEnumerator PlayerDeathCoroutine()
    {
        StopLevel();

        yield return new WaitForSeconds(1.5f);
        
        EventManager.TriggerEvent("MinigameFinished", new Dictionary<string, object>(){{"playerWon", false}});
    }

    /// <summary>
    /// Uses x' = y - x and y' = (x + y) / 2: one row forward moves right 1 and up 0.5, while one
    /// lane toward 0 moves left 1 and up 0.5.
    /// </summary>
    Vector2 CartesianToIso(Vector2 cartesian)
    {
        return new Vector2(cartesian.y - cartesian.x, (cartesian.x + cartesian.y) / 2f);
    }

    /// <summary>
    /// A tile's depth comes from its top point rather than from its transform position.
    /// </summary>
    void zSortTile(Tile tile)
    {
        Vector3 newPosition = tile.transform.position;
        newPosition.z = zSortWorldPoint(tile.GetTopPoint());
        tile.transform.position = newPosition;
    }
    
    void zSortTransform(Transform subject)
    {
        Vector3 newPosition = subject.transform.position;
        newPosition.z = zSortWorldPoint(newPosition);
        subject.position = newPosition;
    }

    /// <summary>
    /// Maps world y onto depth, from 0 at the destroy point's y to 1 at the track origin's y, so
    /// depth follows height on screen.
    /// </summary>
    float zSortWorldPoint(Vector3 pointIn)
    {
        float minDepth = 0;
        float maxDepth = 1;
        float trackY = this.transform.position.y;
        float destroyPointY = destoyPoint.position.y;

        return MathUtils.Map(pointIn.y, destroyPointY, trackY, minDepth, maxDepth);
    }

    private void OnDrawGizmos()
    {
    }
    
    

    private List<QueuedProjectile> projectilesToSpawn;
    /// <summary>
    /// A pending projectile, with the time in seconds after levelStartTime at which it must be
    /// released so that it reaches the player row at about the same time as its data row.
    /// </summary>
    class QueuedProjectile
    {
        public float SpawnTime { get; private set; }
        
        public int Row { get; private set; }
        public int Lane { get; private set; }
        public ProjectileType ProjectileType { get; private set; }

        public QueuedProjectile(int row, int lane, Projectile projectilePrefab, float levelSpeed, float playerDistanceFromSpawn)
        {
            Row = row;
            Lane = lane;
            ProjectileType = projectilePrefab.ProjectileType;
            
            // Rows are one unit apart, so row r reaches the player r / speed seconds after row 0
            // does.
            float rowSpawnTime = row / levelSpeed;
            
            // distance of travel for projectile divided by speed of projectile approx
            float projTravelTime = ((Mathf.Abs(playerDistanceFromSpawn) - 0.5f) / ((projectilePrefab.AdditionalSpeed + levelSpeed))) + projectilePrefab.ProjectileLaunchDelay;

            // Example: row 20, speed 5, AdditionalSpeed 5 and launch delay 0.5 give 20 / 5 = 4 and
            // (18 − 0.5) / 10 + 0.5 = 2.25, so the release comes 1.75 s after the start. Early
            // rows give negative times, which fall due on the first frame after the clock starts.
            SpawnTime = rowSpawnTime - projTravelTime;
        }
    }

    /// <summary>
    /// Set by Init and StartLevel, each building a new RunnerLevelData from the data passed in.
    /// </summary>
    private RunnerLevelData _levelData;
    private Transform _tilesRoot;
    private List<(Vector3 pos, string txt)> debugCoordinates;

    /// <summary>
    /// Tile grid for GetLevelData, indexed [row, lane] with three lanes per row; its values are
    /// cast to TileType as rows spawn.
    /// </summary>
    private int[,] levelDataCollect = new int[,]
    {
        { 2, 2, 2 },
        { 0, 0, 0 },
        { 0, 2, 0 },
        { 0, 2, 0 },
        { 2, 0, 1 },
        { 2, 0, 0 },
        { 0, 0, 1 },
        { 0, 0, 0 },
        { 2, 3, 2 },
        { 2, 0, 2 },
        { 2, 0, 2 },
        { 0, 2, 0 },
        { 0, 2, 0 },
        { 0, 2, 0 },
        { 0, 0, 0 },
        { 0, 3, 0 },
        { 0, 0, 0 },
        { 1, 0, 1 },
        { 3, 3, 3 },
        { 3, 3, 3 },
        { 3, 3, 3 },
        { 0, 0, 0 },
        { 0, 2, 0 },
        { 0, 2, 0 },
        { 0, 2, 0 },
        { 0, 2, 0 },
        { 5, 5, 5 },
        { 5, 5, 5 },
        { 0, 0, 0 },
        { 2, 3, 2 },
        { 0, 0, 0 },
        { 3, 0, 0 },
        { 0, 0, 0 },
        { 5, 5, 5 },
        { 0, 0, 0 },
        { 0, 0, 0 },
        { 0, 3, 3 },
        { 0, 0, 0 },
        { 0, 2, 0 },
        { 1, 0, 0 },
        { 3, 3, 0 },
        { 0, 0, 0 },
        { 0, 1, 0 },
        { 0, 3, 3 },
        { 0, 0, 0 },
        { 0, 3, 0 },
        { 0, 0, 0 },
        { 0, 0, 0 },
        { 0, 3, 0 },
        { 2, 2, 2 },
        { 0, 0, 0 }
    };

    /// <summary>
    /// When set, GetTilePrefab replaces the gap and breaking floor types with Standard; it is read
    /// from preferences on enable and whenever that preference changes.
    /// </summary>
    private bool noFloorGaps = false;
}
