/*
 * These tests drive the game through the statically imported MainKit helpers. Start or NewGame
 * boots it, optionally with a story built from Line calls, and Run or Click perform scripted waits
 * and clicks and return the printed screen, which See and NotSee search. Each class covers one
 * area: name entry, choice labels, the three-slot save file, script command arguments, line tags
 * and the settings menu. Tests that need stored data, such as PlayerPrefs values or a save file,
 * write it before starting or restarting the game, so the menus are built from it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static MainKit;

/// <summary>The name entry's checks: which branch a name takes, and the name the story keeps.</summary>
public class NameRulesTests
{
    /// <summary>
    /// The greeting shows the name with its leading spaces trimmed, a name already in use gets the
    /// taken line, and the last case takes the no-rude-words branch.
    /// </summary>
    [Theory]
    [InlineData("  Big Al", "« Enchanté, Big Al !")]
    [InlineData("Cassandra", "« Enchanté, Cassandra !")]
    [InlineData("Chef de bord", "« Chef de bord ? Ce nom est déjà pris")]
    [InlineData("sal0pe", "pas de grossièretés")]
    public void ANameTakesTheBranchItsChecksGiveIt(string name, string line)
    {
        See(line, NewGame(name));
    }
}

/// <summary>How a choice's ink text becomes its button when its type tag does not apply.</summary>
public class ChoiceLabelTests
{
    // A type no button has keeps the plain backing; a tag not at the end stays in the label.
    [Theory]
    [InlineData("Hein >>>>DanseChoice", "Bouton « Hein » [choix]")]
    [InlineData("Va >>>>QuestionChoice ici", "Bouton « Va >>>>QuestionChoice ici » [choix]")]
    public void AChoiceLabelGivesItsTextAndType(string label, string shown)
    {
        // Line turns the label into a JSON string literal here. The story has a single choice that
        // diverts to End. A trailing type tag that no button style has is stripped, leaving only
        // "Hein" on the plain [choix] backing, while a tag in mid-text is kept whole.
        See(shown, Start(Story("{ \"choices\": [ { \"text\": " + Line(label) + ", \"divert\": \"End\" } ] }")));
    }
}

/// <summary>The save file: always three slots, whatever the file holds; the menu shows each.</summary>
public class SaveSlotsFileTests
{
    /// <summary>
    /// The environment set here decides the menu's place name and thumbnail, so "Lounge" shows as
    /// "Espace confort" with save_thumb_Lounge. The StoryState "{}" makes the slot count as filled.
    /// </summary>
    private static SaveData Slot(string place)
    {
        return new SaveData
        {
            SaveTime = "1 janvier 2025 10:00",
            StoryState = "{}",
            GameState = new GameManager.GameState { playerName = "Alex", environment = place }
        };
    }

    [Fact]
    public void TheFileAlwaysReadsAsThreeSlots()
    {
        Start();
        SaveDataManager saves = SaveDataManager.Instance;
        // Nothing has been saved yet in this test, and the read still returns three slots, each
        // with a null StoryState.
        List<SaveData> none = saves.ReadSaveDataFromFile();
        Assert.Equal(3, none.Count);
        Assert.All(none, slot => Assert.Null(slot.StoryState));

        saves.WriteSaveDataToFile(new List<SaveData> { Slot("Library") });
        List<SaveData> one = saves.ReadSaveDataFromFile();
        // One written slot reads back padded with two empty ones; their null GameState makes
        // ?.environment yield null.
        Assert.Equal(new[] { "Library", null, null }, one.Select(slot => slot.GameState?.environment));

        // Five written slots read back cut down to the first three.
        saves.WriteSaveDataToFile(Enumerable.Range(0, 5).Select(i => Slot("Lieu" + i)).ToList());
        Assert.Equal(new[] { "Lieu0", "Lieu1", "Lieu2" }, saves.ReadSaveDataFromFile().Select(slot => slot.GameState.environment));

        // A file that is not valid JSON reads as three empty slots instead of throwing.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "SaveData.data"), "{ pas du json");
        Assert.All(saves.ReadSaveDataFromFile(), slot => Assert.Null(slot.StoryState));
    }

    [Fact]
    public void TheMenusShowEachSlotAndLoadOnlyFilledOnes()
    {
        Start();
        // A default SaveData counts as empty, so slot 1 shows "Emplacement vide" and is inactive
        // in the load menu. Filled slots show their number, player, save time and place name.
        SaveDataManager.Instance.WriteSaveDataToFile(new List<SaveData> { new SaveData(), Slot("Lounge"), Slot("Final_Push") });
        string load = Click("Charger");
        See("Bouton « 1 | Emplacement vide » [capsule] (inactif)", load);
        See("Bouton « 2 | Alex | 1 janvier 2025 10:00 | Espace confort » [capsule, save_thumb_Lounge, fleche]", load);
        See("Bouton « 3 | Alex | 1 janvier 2025 10:00 | Assaut final » [capsule, save_thumb_Final_Push, fleche]", load);

        Click("Fermer");
        // The save menu is opened through its event rather than a button, and the short wait lets
        // it appear.
        EventManager.TriggerEvent("OpenSaveMenu");
        string save = Run("wait 0.1");
        See("« Sélectionnez un fichier à remplacer »", save);
        // In the save menu the empty slot is active and has an arrow, because it can be written
        // to.
        See("] Bouton « 1 | Emplacement vide » [capsule, fleche]", save);
    }
}

/// <summary>How script commands read their arguments, and when the story goes on after each.</summary>
public class InkParserArgumentTests
{
    /// <summary>
    /// Each command sits between two dialogue lines, and seconds is how long "Après." must stay
    /// hidden. Only a numeric Hold and a StageShowImage that finds its image make the story wait.
    /// That wait is 1.5 s even when a third argument of 0.5 is given. Unreadable arguments and
    /// missing images let the story go on at once.
    /// </summary>
    [Theory]
    [InlineData(">>>>Danser(vite)", 0)]
    [InlineData(">>>>Hold(longtemps)", 0)]
    [InlineData(">>>>Hold(2)", 2)]
    [InlineData(">>>>TestLog(bonjour, le monde)", 0)]
    [InlineData(">>>>StageShowImage(plafond, lustre)", 0)]
    [InlineData(">>>>StageShowImage(carnet)", 1.5)]
    [InlineData(">>>>StageShowImage(closeup, carnet, 0.5)", 1.5)]
    [InlineData(">>>>StageShowImage(introuvable)", 0)]
    [InlineData(">>>>StageShowImage(comic, introuvable)", 0)]
    [InlineData(">>>>SetTrainChaseStartEnd(0.5)", 0)]
    public void ACommandGoesOnToTheNextLineOnceItIsDone(string command, double seconds)
    {
        Start(Story(Line("Amy :: Avant."), Line(command), Line("Amy :: Après.")));
        string first = Run("wait 1", "click Continuer");
        if (seconds > 0)
        {
            NotSee("« Après. »", first);
        }
        // InvariantCulture writes 1.5 as "1.5" for the wait command whatever the machine's
        // culture, and the extra 0.5 s absorbs frame timing.
        See("« Après. »", Run("wait " + seconds.ToString(CultureInfo.InvariantCulture), "wait 0.5"));
    }

    [Fact]
    public void ScreenShakeTakesAnIntensityAndADecayThatMustNotBeNegative()
    {
        Start(Story(Line("Amy :: Un."), Line(">>>>ScreenShake(5)"), Line("Amy :: Deux."), Line(">>>>ScreenShake(6, abc)"),
            Line("Amy :: Trois."), Line(">>>>ScreenShake(4, 2)"), Line("Amy :: Quatre."), Line(">>>>ScreenShake(9, -2)"), Line("Amy :: Cinq.")));
        ScreenShake shake = GameManager.Instance.currentEnvironment.screenShake;
        Run("wait 1", "click Continuer");
        // A single argument sets the intensity and leaves the decay at 0.
        Assert.Equal((5f, 0f), (shake.shake_intensity, shake.shake_decay));
        // An unreadable decay skips the shake.
        Run("click Continuer");
        Assert.Equal((5f, 0f), (shake.shake_intensity, shake.shake_decay));
        Run("click Continuer");
        Assert.Equal(2f, shake.shake_decay);
        // By the time it is checked, the intensity of 4 has already fallen to about 3, so decay
        // works over time. The range allows for frame timing.
        Assert.InRange(shake.shake_intensity, 2.9f, 3.1f);
        Run("click Continuer");
        // A negative decay is refused like an unreadable one. The value is not 9 but the previous
        // shake still running down, now about 2.
        Assert.InRange(shake.shake_intensity, 1.9f, 2.1f);
    }

    [Fact]
    public void AComicClosedAfterMorePanelsThanSlotsLeavesNoneBehind()
    {
        Start(Story(Line("Amy :: Un."), Line(">>>>StageShowImage(comic, bd_1)"), Line(">>>>StageShowImage(comic, bd_2)"),
            Line(">>>>StageShowImage(comic, carnet)"), Line(">>>>StageShowImage(comic, bd_1)"), Line(">>>>StageHideImage(comic)"),
            Line("Amy :: Deux."), Line(">>>>StageShowImage(comic, bd_1)"), Line("Amy :: Trois.")));
        See("« Deux. »", Run("wait 1", "click Continuer", "wait 3"));
        string comic = Run("click Continuer", "wait 2");
        // Four panels were shown before the hide, yet only the panel shown after it appears, so
        // hiding cleared every earlier panel.
        See("Image bd_1", comic);
        NotSee("bd_2", comic);
        NotSee("carnet", comic);
    }

    [Fact]
    public void SepiaTakesTrueInAnyCaseAndAnythingElseTurnsItOff()
    {
        Start(Story(Line("Amy :: Un."), Line(">>>>SepiaFilter(TRUE)"), Line("Amy :: Deux."), Line(">>>>SepiaFilter(oui)"), Line("Amy :: Trois.")));
        See("Couleur Filtre sépia", Run("wait 1", "click Continuer"));
        // "oui" is not "true" in any case, so it turns the filter off.
        NotSee("Filtre sépia", Run("click Continuer"));
    }

    [Fact]
    public void MusicTakesANameADelayAndAnOverlap()
    {
        Start(Story(Line("Amy :: Un."), Line(">>>>PlayMusic(salon, 1)"), Line("Amy :: Deux."), Line(">>>>StopMusic(0.5)"),
            Line("Amy :: Trois."), Line(">>>>PlayMusic(quai)"), Line("Amy :: Quatre.")));
        string waiting = Run("wait 1", "click Continuer");
        // The audio state names the track at once, but the track is not heard until the one-second
        // delay ends.
        Assert.Equal("salon", AudioManager.Instance.GetState());
        NotSee("salon", waiting);
        See("salon (loop)", Run("wait 1"));
        Run("click Continuer");
        // StopMusic empties the state, and PlayMusic with only a name loops at once.
        Assert.Equal("", AudioManager.Instance.GetState());
        See("quai (loop)", Run("click Continuer"));
    }
}

/// <summary>How StoryManager reads a line's tags into stage directions.</summary>
public class TagParsingTests
{
    [Fact]
    public void ExpressionAndFaceTagsNameACharacterOrElseTheSpeaker()
    {
        // A bare tag value applies to the speaker, and a name_ prefix targets that character. The
        // unknown character zorro is ignored and never added to the stage, and the line still
        // shows.
        Start(Story(Line("Amy :: Un. #expression:happy #face:right"),
            Line("Tails :: Deux. #expression:amy_sad #face:amy_left #expression:tails_worried"),
            Line("Tails :: Trois. #expression:zorro_happy #face:zorro_left #danse:amy")));
        Run("wait 1");
        // Facing right is stored as -1 and facing left as 1.
        Assert.Equal(("happy", -1f), (Stage()["amy"].Expression, Stage()["amy"].FaceDirection));
        Run("click Continuer", "wait 1");
        Assert.Equal(("sad", 1f), (Stage()["amy"].Expression, Stage()["amy"].FaceDirection));
        // The later expression tag for Tails gives its portrait the sprite portrait_tails_worried.
        See("Portrait portrait_tails_worried", ScreenPrinter.Print());
        See("« Trois. »", Run("click Continuer", "wait 1"));
        Assert.Equal(new[] { "amy", "tails" }, Stage().Keys.OrderBy(name => name));
    }

    [Fact]
    public void StageMoveAndBringFrontTagsPlaceCharacters()
    {
        Start(Story(Line("Amy :: Un. #stage:amy_left #stage:tails_right"),
            Line("Amy :: Deux. #move:tails from:farleft to:center"),
            Line("Amy :: Trois. #stage:nullepart"),
            Line("Amy :: Quatre. #bringfront:tails"),
            Line("Amy :: Cinq. #bringfront")));
        Run("wait 1");
        Assert.Equal((-400f, 400f), (Stage()["amy"].xPosition, Stage()["tails"].xPosition));
        Run("click Continuer");
        // The target position is set right after the click, while the portrait needs the 3 s wait
        // before it is drawn at x=0.
        Assert.Equal(0f, Stage()["tails"].xPosition);
        See("Portrait portrait_tails_default x=0 ", Run("wait 3"));
        Run("click Continuer");
        // The stage tag names no character, so it moves the speaker, Amy, to x 1470.
        Assert.Equal(1470f, Stage()["amy"].xPosition);
        Run("click Continuer");
        // Front reports the character drawn on top. A bare bringfront then brings the speaker
        // there.
        Assert.Equal("tails", Front());
        Run("click Continuer");
        Assert.Equal("amy", Front());
    }

    [Fact]
    public void ExitTagsTakeOneCharacterAllOrAllAtOnce()
    {
        Start(Story(Line("Amy :: Un. #enter:tails #enter:rouge #stage:rouge_right"),
            Line("Amy :: Deux. #exit:tails_left"),
            Line("Amy :: Trois. #exit:all"),
            Line("Amy :: Quatre. #exit:allinstant")));
        Run("wait 1");
        Assert.DoesNotContain(Stage().Values, state => state.Exited);
        Run("click Continuer");
        // Exiting to the left moves Tails to -150 and marks it exited, while Rouge stays.
        Assert.Equal((true, -150f), (Stage()["tails"].Exited, Stage()["tails"].xPosition));
        Assert.False(Stage()["rouge"].Exited);
        Run("click Continuer");
        Assert.All(Stage().Values, state => Assert.True(state.Exited));
        // exit:all marks every character exited, and Rouge, which was placed right, goes to 550.
        // After the exit animations no portrait is drawn.
        Assert.Equal(550f, Stage()["rouge"].xPosition);
        NotSee("Portrait", Run("wait 2"));
        Run("click Continuer");
        // allinstant removes every character state from the stage at once.
        Assert.Empty(Stage());
    }

    [Fact]
    public void AnimateInTagsSlideACharacterInFromASide()
    {
        Start(Story(Line("Amy :: Un."), Line("Amy :: Deux. #animateinfrom:left"), Line("Amy :: Trois. #enter:tails #animateinfrom:tails_right")));
        Run("wait 1");
        Commands.Run("click " + Number("Continuer"));
        // The position is read right after the click, while the slide is still under way, so it
        // lies between the left side and 0.
        Assert.InRange(((RectTransform)Character("amy").transform).anchoredPosition.x, -150f, -1f);
        See("Portrait portrait_amy_default x=0 ", Run("wait 3"));
        Commands.Run("click " + Number("Continuer"));
        // With a name prefix the named character slides in from the right, so it is still on the
        // positive side.
        Assert.InRange(((RectTransform)Character("tails").transform).anchoredPosition.x, 1f, 150f);
    }

    private static StageCharacter Character(string name)
    {
        // Single fails the test when no stage character, or more than one, has the name.
        return Object.FindObjectsOfType<StageCharacter>().Single(character => character.GetState().Name == name);
    }

    private static string Front()
    {
        Transform speakers = Find("Orateurs").transform;
        // The last child of "Orateurs" is drawn over its siblings, so it counts as the front
        // character.
        return speakers.GetChild(speakers.childCount - 1).GetComponent<StageCharacter>().GetState().Name;
    }
}

/// <summary>The settings' bounds, display and the assist tab.</summary>
public class SettingsBoundsTests
{
    [Fact]
    public void APercentageStaysWithinItsBoundsAndShowsWhetherItIsTheDefault()
    {
        // The pref is set after FreshData and before Restart, so the menu opens at 120%. The value
        // text is blue when it differs from the default and black when it matches.
        FreshData();
        PlayerPrefs.SetFloat("MinigameSpeed", 1.2f);
        Restart();
        string settings = Click("Paramètres");
        See("« 120% »", settings);
        NotSee("ACTIVÉ", settings);
        TextMeshProUGUI value = Find("Vitesse du mini-jeu").transform.Find("Valeur").GetComponent<TextMeshProUGUI>();
        Assert.Equal(Color.blue, value.color);

        See("« 100% »", Click("−"));
        Assert.Equal(Color.black, value.color);
        // The default of 100% is stored as 1, and each click steps 10%.
        Assert.Equal(1f, PlayerPrefs.GetFloat("MinigameSpeed"));
        See("« 90% »", Click("−"));
        Assert.Equal(Color.blue, value.color);
        // A speed below the default turns the assist tab on, while one above it (120%) does not.
        See("« Mode assisté / ACTIVÉ »", ScreenPrinter.Print());
        See("« 100% »", Click("+"));
    }

    [Fact]
    public void TheAssistTabSaysActiveWhileAnyAssistSettingIsOn()
    {
        FreshData();
        PlayerPrefs.SetInt("MinigameInvincibility", 1);
        Restart();
        See("« Mode assisté / ACTIVÉ »", Click("Paramètres"));

        PlayerPrefs.SetInt("MinigameInvincibility", 0);
        Updated("MinigameInvincibility");
        See("« Mode assisté »", ScreenPrinter.Print());
        NotSee("ACTIVÉ", ScreenPrinter.Print());

        PlayerPrefs.SetInt("MinigameNoFloorGaps", 1);
        // The tab re-checks only when an event names one of its own keys. An unrelated key leaves
        // it off even though MinigameNoFloorGaps is already 1.
        Updated("TextAnimation");
        NotSee("ACTIVÉ", ScreenPrinter.Print());
        Updated("MinigameNoFloorGaps");
        See("ACTIVÉ", ScreenPrinter.Print());
    }

    private static void Updated(string key)
    {
        // The event carries the changed key under "PlayerPrefKey".
        EventManager.TriggerEvent("PlayerPrefUpdated", new Dictionary<string, object> { { "PlayerPrefKey", key } });
    }
}
