using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The runner levels, each found by its databaseID.
/// </summary>
public class RunnerLevelsDB : ScriptableObject
{
    public List<RunnerLevelData> levels = new List<RunnerLevelData>();

    /// <summary>
    /// Returns the stored level with that id, or null when there is none.
    /// </summary>
    public RunnerLevelData GetlevelByID(int id)
    {
        return levels.Find(level => level.databaseID == id);
    }

    /// <summary>
    /// Stores a copy of the level in place of the level with its id. An id of -1 stores it as a
    /// new level: the level is given the next free id, so saving it again replaces that copy.
    /// </summary>
    public void Savelevel(RunnerLevelData levelData)
    {
        if (levelData.databaseID == -1)
        {
            int newID = 0;
            foreach (RunnerLevelData level in levels)
            {
                if (level.databaseID >= newID)
                    newID = level.databaseID + 1;
            }
            levelData.databaseID = newID;
        }

        int index = levels.FindIndex(level => level.databaseID == levelData.databaseID);
        if (index >= 0)
            levels[index] = new RunnerLevelData(levelData);
        else
            levels.Add(new RunnerLevelData(levelData));
    }
}
