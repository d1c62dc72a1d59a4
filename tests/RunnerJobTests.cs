using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MainKit;
using static RunnerScenes;
using static RunnerTestKit;

/// <summary>
/// The runner's jobs, each run from the host's scenes as a player or a level designer runs them:
/// the DreamGear runner, the final push, the RunnerWorkbench level editor.
/// </summary>
public class RunnerJobTests
{
    internal static void OpenMainScene()
    {
        // "Nouvelle partie" on the title screen, then a name as the name entry would give.
        Start();
        Click("Nouvelle partie");
        EngineHost.Run(2);
        StoryManager.Instance.SetVariable("PLAYER_NAME", "Alex");
    }

    internal static TrackManager RunningTrack()
    {
        TrackManager track = null;
        Assert.True(RunUntil(() => (track = Object.FindObjectOfType<TrackManager>()) != null
            && Field<Player>(track, "_player").playerCanInput, 10f));
        return track;
    }

    /// <summary>Runs until the row's tile is that many rows ahead of the player (row -18), then jumps.</summary>
    internal static void JumpBeforeRow(TrackManager track, int row)
    {
        Assert.True(RunUntil(() => RowTile(track, row) != null && RowTile(track, row).CartesianPos.y <= -15, 10f));
        Commands.Run("key Space");
    }

    // Level 1: the rings lie in the left lane, the centre lane has spikes, the left lane a gap at row 13.
    // Level 5: an input check, rings in the centre lane, a gap across the track at row 8.
    [Theory]
    [InlineData("Race_Start", true, "Bravo, Alex ! Tu as gagné !")]
    [InlineData("Race_Start", false, "Dommage... Tu feras mieux la prochaine fois.")]
    [InlineData("Training_Start", true, "Quel saut !")]
    [InlineData("Training_Start", false, "Raté ! Réessaie quand tu veux.")]
    public void DreamGearRunResumesTheStoryWithItsResult(string knot, bool play, string resumedLine)
    {
        OpenMainScene();
        StoryManager.Instance.GoToKnot(knot);

        TrackManager track;
        if (knot == "Training_Start")
        {
            Assert.True(RunUntilScreenShows("Appuie sur Espace pour démarrer !", 3f));
            EngineHost.Run(1f);
            Assert.False(Field<Player>(Object.FindObjectOfType<TrackManager>(), "_player").playerCanInput);
            Commands.Run("key Space");
            track = RunningTrack();
            if (play)
            {
                JumpBeforeRow(track, 8);
            }
        }
        else
        {
            track = RunningTrack();
            Assert.Contains("Coureur : voie 2, hauteur 0.0, anneaux 0/5, en vie", ScreenPrinter.Print());
            if (play)
            {
                Commands.Run("hold LeftArrow 0.3");
                Assert.Contains("voie 1", RunnerScenes.RunnerStatusLine());
                JumpBeforeRow(track, 13);
            }
        }

        Assert.True(RunUntilScreenShows(resumedLine, 20f));
        Assert.DoesNotContain("Coureur :", ScreenPrinter.Print());

        // After a loss, another level started plays its own level: level 5's input check.
        if (knot == "Race_Start" && !play)
        {
            StoryManager.Instance.GoToKnot("Training_Start");
            Assert.True(RunUntilScreenShows("Appuie sur Espace pour démarrer !", 3f));
        }
    }

    [Fact]
    public void FinalPushRestartsOnALossAndResumesTheStoryOnAWin()
    {
        OpenMainScene();
        EventManager.TriggerEvent("MoveToEnvironment", new Dictionary<string, object> { { "DestinationKey", "Final_Push" } });
        Assert.True(RunUntilScreenShows("PASSAGER NON AUTORISÉ", 5f));
        Commands.Run("key Space");
        Commands.Run("key Space");
        Assert.True(RunUntilScreenShows("Tu ne m’attraperas jamais", 5f));
        Commands.Run("key Space");
        Commands.Run("key Space");

        // The ninja star flying down the centre lane at row 20 meets a player who stays there.
        TrackManager track = RunningTrack();
        Player player = Field<Player>(track, "_player");
        Transform trainBack = track.trainBack.transform;
        float trainStartX = trainBack.localPosition.x;
        Assert.True(RunUntil(() => player.GetPlayerState().isDead, 10f));
        Assert.True(trainBack.localPosition.x > trainStartX);
        Assert.True(RunUntil(() => !player.GetPlayerState().isDead && player.playerCanInput, 10f));
        Assert.DoesNotContain("Non ! Mon train !", ScreenPrinter.Print());

        // Past the rings, step into the left lane and let the star fly by.
        Assert.True(RunUntil(() => RowTile(track, 7) != null && RowTile(track, 7).CartesianPos.y < -18, 10f));
        Commands.Run("hold LeftArrow 0.3");
        Assert.True(RunUntilScreenShows("Non ! Mon train !", 15f));
        Assert.False(player.GetPlayerState().isDead);

        // The story goes on: the kickflip throws the chasing train off, then the game is unloaded.
        Commands.Run("key Space");
        Assert.True(RunUntilScreenShows("Le train est arrêté !", 10f));
        Assert.False(trainBack.gameObject.activeSelf);
        Assert.True(Field<TrainBattleBehavior>(track, "trainFront").gameObject.activeSelf);
        Commands.Run("key Space");
        Commands.Run("key Space");
        Assert.Null(Object.FindObjectOfType<TrackManager>());
        Assert.DoesNotContain("Coureur :", ScreenPrinter.Print());

        // A final push started again after the unload loads the game again.
        GameManager.Instance.StartFinalPushMinigame(17, "Final_Push_Won");
        Assert.True(RunUntil(() => Object.FindObjectOfType<TrackManager>() != null, 3f));
    }

    [Fact]
    public void WorkbenchEditsPlaysAndSavesALevelAsNew()
    {
        RunnerLevelEditor editor = OpenWorkbench();
        Assert.Equal("RunnerWorkbench", SceneManager.GetActiveScene().name);
        Assert.Equal("DBID: 1", Find<TextMeshProUGUI>("DBID").text);

        // Level 1 played dies on the spikes of the centre lane; played again, it runs alive.
        Find<Toggle>("ModeEdition").isOn = false;
        Assert.True(RunUntil(() => RunnerScenes.RunnerStatusLine()?.EndsWith("mort") == true, 10f));
        Find<Toggle>("ModeEdition").isOn = true;
        Find<Toggle>("ModeEdition").isOn = false;
        EngineHost.Run(0.5f);
        Assert.EndsWith("en vie", RunnerScenes.RunnerStatusLine());
        Find<Toggle>("ModeEdition").isOn = true;

        Find<TMP_Dropdown>("ChoixNiveau").value = 1;
        EngineHost.Step();
        Assert.Equal("DBID: 5", Find<TextMeshProUGUI>("DBID").text);
        Assert.Equal("Entraînement", Find<TMP_InputField>("NomNiveau").text);

        // A ring on row 0 of the left lane, a bouncing ball on row 1 of the centre lane, an
        // opponent on row 2 of the left lane.
        Find<TMP_Dropdown>("TypeCase").value = (int)TileType.Ring;
        RunnerScenes.ClickEditorTile(0, 0);
        RunnerScenes.ClickEditorTile(1, 1, shift: true);
        Find<TMP_Dropdown>("TypeCase").value = (int)TileType.Opponent;
        RunnerScenes.ClickEditorTile(2, 0);
        Assert.Contains("Case « 2,0 OpponentTile »", ScreenPrinter.Print());
        Find<Button>("AjouterRangee").onClick.Invoke();
        Find<Button>("AjouterVoie").onClick.Invoke();
        EngineHost.Step();
        Assert.Equal("Rows: 21", Find<TextMeshProUGUI>("Rangees").text);
        Find<TMP_InputField>("NomNiveau").text = "Mon niveau";
        Find<TMP_InputField>("AnneauxPourGagner").text = "2";

        // Playing it runs the edited level in the runner game.
        Find<Toggle>("ModeEdition").isOn = false;
        EngineHost.Run(3f);
        Assert.Contains("/2, en vie", RunnerScenes.RunnerStatusLine());
        Find<Toggle>("ModeEdition").isOn = true;
        Assert.Null(RunnerScenes.RunnerStatusLine());

        Find<Button>("EnregistrerNouveau").onClick.Invoke();
        EngineHost.Step();

        RunnerLevelsDB db = Field<RunnerLevelsDB>(editor, "levelsDB");
        RunnerLevelData saved = db.GetlevelByID(18);
        Assert.Equal("Mon niveau", saved.name);
        Assert.Equal(2, saved.ringsToWin);
        Assert.Equal(21, saved.numRows);
        Assert.Equal(4, saved.numLanes);
        Assert.Equal((int)TileType.Ring, saved.TileData[0, 0]);
        Assert.Equal((int)ProjectileType.BouncingBall, saved.ProjectileData[1, 1]);
        Assert.Equal("Entraînement", db.GetlevelByID(5).name);
        Assert.Contains("[18] Mon niveau", Find<TMP_Dropdown>("ChoixNiveau").options.Select(option => option.text));

        // On a French locale too, the speed shows as it reads back: an edit of it changes the level.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            editor = OpenWorkbench();
            TMP_InputField speed = Find<TMP_InputField>("Vitesse");
            speed.text = "9" + speed.text.Substring(1);
            Assert.Equal(9f, Field<RunnerLevelData>(editor, "_levelData").speed);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
