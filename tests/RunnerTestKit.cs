using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// What the runner tests share beyond MainKit: scenes holding the runner game or the level editor,
/// levels, the track's rows and results, and frames run until something happens.
/// </summary>
public static class RunnerTestKit
{
    public static T Find<T>(string name) where T : Component
    {
        return MainKit.Find(name).GetComponent<T>();
    }

    /// <summary>The RunnerWorkbench scene in a fresh data folder, after its first frame; returns its level editor.</summary>
    public static RunnerLevelEditor OpenWorkbench()
    {
        MainKit.FreshData();
        EngineHost.LoadScene("RunnerWorkbench", RunnerScenes.BuildWorkbenchScene);
        EngineHost.Step();
        return Object.FindObjectOfType<RunnerLevelEditor>();
    }

    /// <summary>
    /// A scene holding only the runner game, whose track has been given the level and started, as
    /// RunnerGameManager does once the prefab is loaded and the boot clip has played.
    /// </summary>
    public static TrackManager OpenTrack(RunnerLevelData level)
    {
        EngineHost.LoadScene("RunnerTrack", () =>
        {
            new GameObject("EventManager").AddComponent<EventManager>();
            Object.Instantiate(RunnerScenes.BuildRunnerGamePrefab());
        });
        TrackManager track = Object.FindObjectOfType<TrackManager>();
        track.Init(level);
        track.StartLevel(level);
        return track;
    }

    /// <summary>A level of that speed and rings to win on the given [row, lane] grids.</summary>
    public static RunnerLevelData Level(float speed, int ringsToWin, int[,] tiles, int[,] projectiles = null)
    {
        RunnerLevelData level = new RunnerLevelData() { name = "test", databaseID = 99, speed = speed, ringsToWin = ringsToWin };
        level.SetLevelData(tiles, projectiles ?? new int[tiles.GetLength(0), tiles.GetLength(1)]);
        return level;
    }

    /// <summary>A three-lane grid of standard tiles with the given cells set: (row, lane, value).</summary>
    public static int[,] Grid(int rows, params (int row, int lane, int value)[] cells)
    {
        int[,] grid = new int[rows, 3];
        foreach ((int row, int lane, int value) in cells)
        {
            grid[row, lane] = value;
        }
        return grid;
    }

    /// <summary>Sets one cell of a [row, lane] grid.</summary>
    public static int[,] With(this int[,] grid, int row, int lane, int value)
    {
        grid[row, lane] = value;
        return grid;
    }

    /// <summary>The first result the track reports through "MinigameFinished", or null.</summary>
    public static System.Func<bool?> ListenForResult()
    {
        bool? result = null;
        EventManager.StartListening("MinigameFinished", message => result = result ?? (bool)message["playerWon"]);
        return () => result;
    }

    /// <summary>The track's tile of that level row in the lane x = 0, or null.</summary>
    public static Tile RowTile(TrackManager track, int row)
    {
        foreach (Transform child in RunnerScenes.Field<Transform>(track, "_tilesRoot"))
        {
            Tile tile = child.GetComponent<Tile>();
            if (tile.levelRowIndex == row && tile.CartesianPos.x == 0)
            {
                return tile;
            }
        }
        return null;
    }

    /// <summary>Steps frames until the condition holds; false if it still does not after the limit.</summary>
    public static bool RunUntil(Func<bool> condition, float maxSeconds)
    {
        for (int frame = 0; frame < maxSeconds * 60; frame++)
        {
            if (condition())
            {
                return true;
            }
            EngineHost.Step();
        }
        return condition();
    }

    /// <summary>Steps frames until the printed screen shows the text; false if it still does not after the limit.</summary>
    public static bool RunUntilScreenShows(string text, float maxSeconds)
    {
        return RunUntil(() => Time.frameCount % 10 != 0 ? false : ScreenPrinter.Print().Contains(text), maxSeconds);
    }
}
