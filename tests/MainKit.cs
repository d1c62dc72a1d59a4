using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Plays the host's main scene as a player does: builds it in a fresh data folder, reads the
/// printed screen, and clicks controls by the label the screen shows. The runner tests use it too.
/// </summary>
public static class MainKit
{
    /// <summary>A fresh data folder (no saves, default settings) and the main scene on its title screen.</summary>
    public static string Start(string storyJson = null)
    {
        FreshData();
        return Restart(storyJson);
    }

    private static string dataFolder;

    /// <summary>
    /// Points saves and settings at a new empty folder (PlayerPrefs reloads on a new path), so no
    /// test sees another's; the previous test's folder goes.
    /// </summary>
    public static void FreshData()
    {
        if (dataFolder != null && Directory.Exists(dataFolder))
        {
            Directory.Delete(dataFolder, true);
        }
        dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataFolder);
        Application.persistentDataPath = dataFolder;
    }

    /// <summary>A story of one knot, "Start", holding these items (JSON), with the variables the stage observes.</summary>
    public static string Story(params string[] items)
    {
        return "{ \"variables\": { \"PLAYER_NAME\": \"Alex\", \"IN_INTERROGATION\": false, \"POETRY_CURTAINS_ACTIVE\": false }, "
               + "\"knots\": { \"Start\": [ " + string.Join(", ", items) + " ], \"End\": [ \"Amy :: Fin.\" ] } }";
    }

    /// <summary>A story line, as JSON.</summary>
    public static string Line(string text)
    {
        return "\"" + text.Replace("\"", "\\\"") + "\"";
    }

    /// <summary>Builds the scene again in the same data folder, as a later run of the game does.</summary>
    public static string Restart(string storyJson = null)
    {
        MainScene.Build(storyJson);
        EngineHost.Run(1);
        return ScreenPrinter.Print();
    }

    /// <summary>
    /// Runs the host's commands in turn; "click LABEL" and "hover LABEL" take the control the screen
    /// shows with that label at that moment.
    /// </summary>
    public static string Run(params string[] commands)
    {
        string screen = ScreenPrinter.Print();
        foreach (string given in commands)
        {
            string command = given;
            string[] words = command.Split(' ', 2);
            if ((words[0] == "click" || words[0] == "hover") && !int.TryParse(words[1], out _))
            {
                command = words[0] + " " + Number(words[1]);
            }
            screen = Commands.Run(command);
            Assert.False(screen.StartsWith("?"), command + " -> " + screen);
        }
        return screen;
    }

    /// <summary>Asserts the screen shows text, printing the whole screen when it does not.</summary>
    public static void See(string text, string screen)
    {
        Assert.True(screen.Contains(text), "Not on screen: " + text + "\n" + screen);
    }

    public static void NotSee(string text, string screen)
    {
        Assert.False(screen.Contains(text), "On screen: " + text + "\n" + screen);
    }

    /// <summary>The number the screen gives the first control whose label starts with label.</summary>
    public static int Number(string label)
    {
        string screen = ScreenPrinter.Print();
        Match match = Regex.Match(screen, @"^\[(\d+)\] \w+ « " + Regex.Escape(label), RegexOptions.Multiline);
        Assert.True(match.Success, "No control « " + label + " » on screen:\n" + screen);
        return int.Parse(match.Groups[1].Value);
    }

    public static string Click(string label)
    {
        return Run("click " + label);
    }

    public static bool HasControl(string label)
    {
        return Regex.IsMatch(ScreenPrinter.Print(), @"^\[\d+\] \w+ « " + Regex.Escape(label), RegexOptions.Multiline);
    }

    /// <summary>Clicks on through the dialog (waiting while it takes no click) until the screen shows text.</summary>
    public static string ClickUntil(string text, int clicks = 12)
    {
        string screen = ScreenPrinter.Print();
        for (int i = 0; i < clicks && !screen.Contains(text); i++)
        {
            screen = HasControl("Continuer") ? Run("click Continuer", "wait 2") : Run("wait 2");
        }
        See(text, screen);
        return screen;
    }

    /// <summary>From the title screen through the name entry, up to the conductor's welcome.</summary>
    public static string NewGame(string name = "Alex")
    {
        Start();
        Click("Nouvelle partie");
        Run("wait 2");
        Click("Continuer");
        Run("type 1 " + name);
        Click("Valider");
        return Run("wait 3");
    }

    /// <summary>A new game played into the library, after its establishing shot and first line.</summary>
    public static string ToLibrary(string name = "Alex")
    {
        NewGame(name);
        Run("click Continuer", "wait 2", "click Continuer");
        return Run("wait 14");
    }

    /// <summary>Clicks on to the end of the library's opening conversation, when its characters show.</summary>
    public static string LibraryRoom()
    {
        ToLibrary();
        return ClickUntil("Bouton « Amy »");
    }

    /// <summary>Through the secret passage (opened as the library map opens it) into the lounge, after its opening.</summary>
    public static string ToLounge()
    {
        LibraryRoom();
        StoryManager.Instance.SetVariable("PASSAGE_OUVERT", true);
        Run("click Droite", "wait 1", "click Passage secret", "wait 2", "click Continuer", "wait 3");
        return ClickUntil("Bouton « Rouge »");
    }

    public static GameObject Find(string name)
    {
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            foreach (Transform transform in root.GetComponentsInChildren<Transform>(true))
            {
                if (transform.name == name)
                {
                    return transform.gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>The stage characters on stage, by name.</summary>
    public static Dictionary<string, StageCharacter.State> Stage()
    {
        return UnityEngine.Object.FindObjectsOfType<StageCharacter>().Select(character => character.GetState())
            .ToDictionary(state => state.Name);
    }
}
