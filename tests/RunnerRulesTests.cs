using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static MainKit;
using static RunnerScenes;
using static RunnerTestKit;

/// <summary>The runner's rules beneath the jobs: projectile spawn times, rings, floors and hazards, the end of a level, the assist settings.</summary>
public class RunnerRulesTests
{
    private const float Speed = 8f;

    // Spawn time = row / speed - ((18 - 0.5) / (additional speed + speed) + launch delay), from the level start.
    [Theory]
    [InlineData(ProjectileType.BouncingBall, 24, 1.25f)]
    [InlineData(ProjectileType.NinjaStar, 24, 0.75f)]
    public void ProjectileSpawnsSoItMeetsThePlayerWithItsRow(ProjectileType type, int row, float spawnTime)
    {
        FreshData();
        // In the lane x = 0, beside the player, so it flies past without ending the run.
        TrackManager track = OpenTrack(Level(Speed, 0, Grid(row + 6), (new int[row + 6, 3]).With(row, 0, (int)type)));
        Transform projectiles = Field<Transform>(track, "projectilesRoot");

        Assert.True(RunUntil(() => projectiles.childCount > 0, 10f));
        float spawnedAfter = Time.time - Field<float>(track, "levelStartTime");
        Assert.InRange(spawnedAfter, spawnTime, spawnTime + 1.5f / 60f);

        Projectile projectile = projectiles.GetChild(0).GetComponent<Projectile>();
        Assert.Equal(type, projectile.ProjectileType);
        Assert.True(RunUntil(() => projectile.CartesianPos.y < -17.5f, 10f));
        Tile rowTile = RowTile(track, row);
        Assert.NotNull(rowTile);
        Assert.InRange(rowTile.CartesianPos.y, -19f, -17f);
    }

    [Fact]
    public void ProjectilesLeaveTheQueueWhenTheyAreDue()
    {
        FreshData();
        // The shooting star on row 32 is due at 1.53 s, before the ball on row 30, due at 2 s.
        int[,] projectiles = (new int[36, 3]).With(30, 0, (int)ProjectileType.BouncingBall).With(32, 2, (int)ProjectileType.ShootingStar);
        TrackManager track = OpenTrack(Level(Speed, 0, Grid(36), projectiles));
        Transform root = Field<Transform>(track, "projectilesRoot");

        Assert.True(RunUntil(() => root.childCount > 0, 10f));
        Assert.Equal(ProjectileType.ShootingStar, root.GetChild(0).GetComponent<Projectile>().ProjectileType);
        Assert.InRange(Time.time - Field<float>(track, "levelStartTime"), 1.5f, 1.55f);
        Assert.True(RunUntil(() => root.childCount > 1, 1f));
        Assert.InRange(Time.time - Field<float>(track, "levelStartTime"), 2f, 2f + 1.5f / 60f);
    }

    [Theory]
    [InlineData(TileType.Ring, 1, 1)]
    [InlineData(TileType.Ring, 0, 0)]
    public void RingsAreTakenOnceInThePlayersLaneOnly(TileType type, int lane, int rings)
    {
        FreshData();
        TrackManager track = OpenTrack(Level(Speed, 10, Grid(8, (2, lane, (int)type))));
        Player player = Field<Player>(track, "_player");

        Assert.True(RunUntil(() => RowTile(track, 5) != null && RowTile(track, 5).CartesianPos.y < -18, 10f));
        Assert.Equal(rings, player.GetPlayerState().rings);
    }

    // A whole row of the tile, met on the ground or jumped three rows before it.
    [Theory]
    [InlineData(TileType.Standard, false, false)]
    [InlineData(TileType.EmptyGap, false, true)]
    [InlineData(TileType.EmptyGap, true, false)]
    [InlineData(TileType.SpikeFloor, false, true)]
    [InlineData(TileType.SpikeFloor, true, false)]
    [InlineData(TileType.BreakDown, false, true)]
    [InlineData(TileType.HandBreakOut, true, true)]
    public void FloorsAndHazardsDecideWhetherThePlayerLives(TileType type, bool jump, bool dies)
    {
        FreshData();
        TrackManager track = OpenTrack(Level(Speed, 0, Grid(12, (3, 0, (int)type), (3, 1, (int)type), (3, 2, (int)type))));
        Func<bool?> result = ListenForResult();
        Player player = Field<Player>(track, "_player");

        if (jump)
        {
            RunnerJobTests.JumpBeforeRow(track, 3);
        }
        RunUntil(() => RowTile(track, 6) != null && RowTile(track, 6).CartesianPos.y < -18, 10f);

        Assert.Equal(dies, player.GetPlayerState().isDead);
        if (dies)
        {
            // The death freezes the track, and reports a loss 1.5 s later.
            Assert.Equal(0f, track.speed);
            Assert.True(RunUntil(() => result() != null, 2f));
            Assert.False(result());
        }
    }

    // The level ends when its last row reaches the player: a win with at least the rings to win.
    [Theory]
    [InlineData(2, true)]
    [InlineData(3, false)]
    public void TheLastRowDecidesOnTheRingsTaken(int ringsToWin, bool won)
    {
        FreshData();
        TrackManager track = OpenTrack(Level(Speed, ringsToWin, Grid(8, (1, 1, (int)TileType.Ring), (2, 1, (int)TileType.Ring))));
        Func<bool?> result = ListenForResult();

        Assert.True(RunUntil(() => result() != null, 12f));
        Assert.Equal(won, result());
        Assert.Equal(2, Field<Player>(track, "_player").GetPlayerState().rings);
    }

    // With "no floor gaps" on, gaps and breaking floors are laid as plain floor, whether it is set
    // before the level or while it runs (the settings screen raises PlayerPrefUpdated).
    [Theory]
    [InlineData(TileType.EmptyGap, false)]
    [InlineData(TileType.BreakDown, true)]
    public void NoFloorGapsAssistLaysGapsAsFloor(TileType type, bool setWhileRunning)
    {
        FreshData();
        if (!setWhileRunning)
        {
            PlayerPrefs.SetInt("MinigameNoFloorGaps", 1);
        }
        TrackManager track = OpenTrack(Level(Speed, 0, Grid(12, (6, 0, (int)type), (6, 1, (int)type), (6, 2, (int)type))));
        if (setWhileRunning)
        {
            PlayerPrefs.SetInt("MinigameNoFloorGaps", 1);
            EventManager.TriggerEvent("PlayerPrefUpdated", new Dictionary<string, object>() { { "PlayerPrefKey", "MinigameNoFloorGaps" } });
        }

        RunUntil(() => RowTile(track, 9) != null && RowTile(track, 9).CartesianPos.y < -18, 10f);
        Assert.False(Field<Player>(track, "_player").GetPlayerState().isDead);
    }

    // The rings required setting scales the level's rings to win (rounded), at start or while it runs.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RingsRequiredAssistScalesTheRingsToWin(bool setWhileRunning)
    {
        FreshData();
        int announced = -1;
        if (!setWhileRunning)
        {
            PlayerPrefs.SetFloat("MinigameRingsRequired", 0.5f);
        }
        TrackManager track = OpenTrack(Level(Speed, 4, Grid(8, (1, 1, (int)TileType.Ring), (2, 1, (int)TileType.Ring))));
        EventManager.StartListening("RunnerSetRingsToWin", message => announced = (int)message["RingsToWin"]);
        Func<bool?> result = ListenForResult();
        if (setWhileRunning)
        {
            PlayerPrefs.SetFloat("MinigameRingsRequired", 0.5f);
            EventManager.TriggerEvent("PlayerPrefUpdated", new Dictionary<string, object>() { { "PlayerPrefKey", "MinigameRingsRequired" } });
            Assert.Equal(2, announced);
        }

        Assert.Contains("anneaux 0/2", RunnerScenes.RunnerStatusLine());
        Assert.True(RunUntil(() => result() != null, 12f));
        Assert.True(result());
    }

    // A level the database lacks boots all the same, on the track's built-in level.
    [Fact]
    public void ADreamGearRunOfAnUnknownLevelPlaysTheBuiltInLevel()
    {
        Start(Story(Line(">>>>StartMinigame(99, End)")));
        TrackManager track = RunnerJobTests.RunningTrack();
        Assert.True(RunUntil(() => Field<float>(track, "levelStartTime") > 0, 5f));
    }

    // After a loss the shell keeps the loaded game: the next start resets it and plays the "Try Again"
    // clip, which restarts the same level without reloading it.
    [Fact]
    public void ADreamGearRunAfterALossRestartsTheLoadedGame()
    {
        RunnerJobTests.OpenMainScene();
        StoryManager.Instance.GoToKnot("Race_Start");
        TrackManager track = RunnerJobTests.RunningTrack();
        Assert.True(RunUntilScreenShows("Dommage...", 20f));

        StoryManager.Instance.GoToKnot("Race_Start");
        Assert.Null(RunnerScenes.RunnerStatusLine());
        Assert.True(RunUntil(() => RunnerScenes.RunnerStatusLine() != null, 2f));
        Assert.Same(track, UnityEngine.Object.FindObjectOfType<TrackManager>());
        Assert.Contains("anneaux 0/5, en vie", RunnerScenes.RunnerStatusLine());
        Commands.Run("hold LeftArrow 0.3");
        RunnerJobTests.JumpBeforeRow(track, 13);
        Assert.True(RunUntilScreenShows("Bravo, Alex ! Tu as gagné !", 20f));
    }
}
