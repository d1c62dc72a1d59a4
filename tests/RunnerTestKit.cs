using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// What the runner tests share: a fresh data folder per test, finding scene objects by name, and
/// reading private state the way the host's screen reads it.
/// </summary>
public static class RunnerTestKit
{
    private static string dataFolder;

    /// <summary>
    /// Points PlayerPrefs and saves at a new empty folder (PlayerPrefs reloads on a new path), so no
    /// test sees another's settings; the previous test's folder goes.
    /// </summary>
    public static void FreshData()
    {
        if (dataFolder != null && Directory.Exists(dataFolder))
        {
            Directory.Delete(dataFolder, true);
        }
        dataFolder = Path.Combine(Path.GetTempPath(), "runner-tests-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = dataFolder;
    }

    public static GameObject Find(string name)
    {
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            GameObject found = Find(root.transform, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static T Find<T>(string name) where T : Component
    {
        return Find(name).GetComponent<T>();
    }

    private static GameObject Find(Transform transform, string name)
    {
        if (transform.name == name)
        {
            return transform.gameObject;
        }
        foreach (Transform child in transform)
        {
            GameObject found = Find(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static T Field<T>(object target, string name)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return (T)field.GetValue(target);
            }
        }
        throw new MissingFieldException(target.GetType().Name, name);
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
        foreach (Transform child in Field<Transform>(track, "_tilesRoot"))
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

    /// <summary>Holds a key down for that many seconds of frames.</summary>
    public static void Hold(KeyCode key, float seconds)
    {
        Input.HostSetKey(key, true);
        EngineHost.Run(seconds);
        Input.HostSetKey(key, false);
        EngineHost.Step();
    }

    /// <summary>Presses a key for one frame.</summary>
    public static void Press(KeyCode key)
    {
        Input.HostSetKey(key, true);
        EngineHost.Step();
        Input.HostSetKey(key, false);
        EngineHost.Step();
    }
}
