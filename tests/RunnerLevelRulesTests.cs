/*
 * These tests open the level editor workbench and the levels database through RunnerScenes. They
 * read the editor's private _levelData through Field to check lane resizing and how Savelevel
 * assigns ids to the levels it stores.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RunnerScenes;
using static RunnerTestKit;

/// <summary>The rules under the level editor and the levels database: resizing the level, and the ids Savelevel gives.</summary>
public class RunnerLevelRulesTests
{
    [Fact]
    public void TheEditorKeepsThreeLanesAndALaneAddedThenRemovedLeavesTheLevelAsItWas()
    {
        RunnerLevelEditor editor = OpenWorkbench();
        // The data is read afresh on each call, so every assertion sees the editor's current
        // level.
        RunnerLevelData Edited() => Field<RunnerLevelData>(editor, "_levelData");
        int[,] original = Edited().TileData;

        // The level starts at three lanes, and removing one leaves three.
        Find<Button>("RetirerVoie").onClick.Invoke();
        Assert.Equal(3, Edited().numLanes);

        Find<Button>("AjouterVoie").onClick.Invoke();
        Assert.Equal(4, Edited().numLanes);
        Assert.All(Enumerable.Range(0, Edited().numRows), row => Assert.Equal(0, Edited().TileData[row, 3]));
        // Step lets the editor rebuild its tiles: a grid of 20 rows by 4 lanes gives 80 EditorTile
        // objects.
        EngineHost.Step();
        Assert.Equal(20 * 4, Object.FindObjectsOfType<EditorTile>().Length);

        Find<Button>("RetirerVoie").onClick.Invoke();
        // Removing the added lane gives back a tile array equal to the original.
        Assert.Equal(original, Edited().TileData);
    }

    // An id in the database is replaced, any other id but -1 (below) is added as it is.
    [Theory]
    [InlineData(5, 5, 3)]
    [InlineData(42, 42, 4)]
    public void SavelevelReplacesOrAddsByTheLevelsId(int id, int storedId, int count)
    {
        RunnerLevelsDB db = RunnerScenes.LoadLevelsDB();
        Assert.Equal(new[] { 1, 5, 17 }, db.levels.Select(level => level.databaseID));
        // The level is copied from level 1 and keeps its tiles. Saving with id 5 replaces that
        // level, keeping the count at 3, while id 42 is appended as a fourth.
        RunnerLevelData level = new RunnerLevelData(db.GetlevelByID(1)) { name = "Copie", databaseID = id };

        db.Savelevel(level);

        Assert.Equal(count, db.levels.Count);
        Assert.Equal(storedId, level.databaseID);
        Assert.Equal("Copie", db.GetlevelByID(storedId).name);
        Assert.Equal(db.GetlevelByID(1).TileData, db.GetlevelByID(storedId).TileData);
    }

    [Fact]
    public void ALevelSavedAsNewIsStoredAsACopyThatALaterSaveReplaces()
    {
        RunnerLevelsDB db = RunnerScenes.LoadLevelsDB();
        RunnerLevelData level = new RunnerLevelData(db.GetlevelByID(5)) { databaseID = -1 };
        // An id of -1 stores the level under 18, one past the highest id, 17.
        db.Savelevel(level);

        level.SetTileValueAtIndex(0, 0, (int)TileType.Spring);
        // Changing the level after it was saved leaves the stored tile as it was, so the database
        // holds a copy.
        Assert.Equal((int)TileType.Standard, db.GetlevelByID(18).TileData[0, 0]);

        db.Savelevel(level);
        Assert.Equal(4, db.levels.Count);
        Assert.Equal((int)TileType.Spring, db.GetlevelByID(18).TileData[0, 0]);
        // The second save replaces entry 18 instead of adding 19, so the first save wrote 18 back
        // into level.databaseID.
        Assert.Null(db.GetlevelByID(19));
    }
}
