using System.Linq;
using UnityEngine;
using Xunit;
using static MainKit;

/// <summary>
/// One test a job of the main scene, each playing the host's main scene as a player does and
/// reading what the screen shows or the game stores.
/// </summary>
public class MainJobTests
{
    [Fact]
    public void TheStoryOpensOnTheTitleScreenAndNewGameStartsAGame()
    {
        string title = Start();
        See("« Le Train des Rêves »", title);
        See("Bouton « Nouvelle partie »", title);

        Click("Nouvelle partie");
        string game = Run("wait 2");
        NotSee("Le Train des Rêves", game);
        See("Image fond_quai", game);
        See("« Chef de bord »", game);
        See("« Bienvenue à bord du Train des Rêves ! Comment t’appelles-tu ? »", game);
    }

    [Fact]
    public void DialogueShowsNamesAndSubstitutionsAnimatesTextAndGoesOnWithClickOrSpace()
    {
        Start();
        Click("Nouvelle partie");
        Run("wait 2");
        Click("Continuer");
        Run("type 1 Alex");
        Click("Valider");

        // The line is still being written out; a click shows all of it at once.
        string writing = ScreenPrinter.Print();
        NotSee("attenduE à la bibliothèque. »", writing);
        See("attenduE à la bibliothèque. »", Click("Continuer"));
        See("« Enchanté, Alex ! Voici ton billet.", ScreenPrinter.Print());

        // Space goes on; "Barry" is the player, shown by name with the player's portrait.
        string next = Run("wait 1", "key Space", "wait 2");
        See("« Alex »", next);
        See("Image portrait_joueur", next);
        See("« Merci, chef ! J’y vais. »", next);

        // € before a vowel-initial name, in the library's first line.
        Run("key Space");
        See("« Te voilà, Alex ! On a volé le carnet d’Alex ? Non, celui du chef ! »", Run("wait 14"));

        // Where the story runs out, the dialog says so.
        Start("{ \"variables\": { \"IN_INTERROGATION\": false, \"POETRY_CURTAINS_ACTIVE\": false }, \"knots\": { \"Start\": [ \"Amy :: Dernière ligne.\" ] } }");
        See("« Dernière ligne. »", Run("wait 2"));
        See("ERREUR\u00A0: L’histoire ne peut pas se poursuivre et aucun choix de dialogue n’est disponible", Run("key Space", "wait 3"));

        // A set between two lines takes effect as the second one shows: the curtains fall on B.
        Start(Story(Line("Rouge :: Ligne A."), "{ \"set\": { \"POETRY_CURTAINS_ACTIVE\": true } }", Line("Rouge :: Ligne B.")));
        NotSee("Image rideau", Run("wait 2"));
        See("Image rideau", Run("key Space", "wait 2"));
    }

    [Fact]
    public void ChoicesShowTheirTypeAndWidthAnInventoryChoiceOpensTheInventoryAndManyChoicesWrap()
    {
        LibraryRoom();
        Click("Amy");
        Run("wait 2");
        string choices = Click("Continuer");
        See("Bouton « Montrer un objet » [choix_inventaire]", choices);
        See("Bouton « Parler du voleur » [choix_question]", choices);
        See("Bouton « Rien, merci » [choix]", choices);
        var widths = Find("Choix").GetComponentsInChildren<DialogChoiceButton>().Select(b => ((RectTransform)b.transform).sizeDelta.x).ToList();
        Assert.Equal(new[] { 400f, 600f, 400f }, widths);

        // The inventory opens first; the choice is taken once it closes.
        string inventory = Click("Montrer un objet");
        See("« Inventaire »", inventory);
        See("objet_billet", inventory);
        Click("Fermer");
        See("« Le carnet ! Il contient un plan", Run("wait 2"));

        // Nine topics wrap into rows that each fit the 1500-wide panel.
        ToLounge();
        Click("Tails");
        Run("wait 2");
        string topics = Click("Continuer");
        Assert.Equal(3, Regex("— rangée —", topics));
        See("Bouton « Le chef de bord »", topics);
        Transform rows = Find("Rangées").transform;
        Assert.Equal(3, rows.childCount);
        Assert.All(rows.Cast<RectTransform>(), row => Assert.True(row.sizeDelta.x < 1500));
        See("« Intéressant... mais je n’en sais pas plus. »", Run("click DreamGear", "wait 2"));
    }

    [Fact]
    public void TagsDirectTheStage()
    {
        ToLibrary();
        // stage:knuckles_right, face:knuckles_left
        ClickUntil("« Knuckles »");
        See("Portrait portrait_knuckles_default x=400 tourné à gauche, parle", Run("wait 2"));
        See("Portrait portrait_amy_happy x=0 tourné à gauche, écoute", ScreenPrinter.Print());
        // move:amy from:left to:center, bringfront:amy
        Run("click Continuer", "wait 2");
        Assert.Equal(0, Stage()["amy"].xPosition);
        Assert.Equal("amy", Find("Orateurs").transform.GetChild(Find("Orateurs").transform.childCount - 1).GetComponent<StageCharacter>().GetState().Name);
        // animateinfrom:left, expression:tails_worried; then animatein, face:right, bringfront
        See("Portrait portrait_tails_worried", Run("click Continuer", "wait 2"));
        See("Portrait portrait_tails_worried x=0 tourné à droite, parle", Run("click Continuer", "wait 2"));
        // expression:amy_surprised, exit:tails_right
        Run("click Continuer", "wait 2");
        Assert.Equal("surprised", Stage()["amy"].Expression);
        Assert.True(Stage()["tails"].Exited);
        NotSee("portrait_tails", ScreenPrinter.Print());
        // exit:all_left, then exit:allinstant
        Run("click Continuer", "wait 2");
        Assert.True(Stage().Values.All(state => state.Exited));
        NotSee("Portrait", ScreenPrinter.Print());
        Run("click Continuer", "wait 1");
        Assert.Empty(Stage());
    }

    [Fact]
    public void ScriptCommandsRunAndAnUnknownOneWarnsAndGoesOn()
    {
        LibraryRoom();
        Click("Knuckles");
        Run("wait 2");
        See("♪ Sons: coup (one shot)", Click("Continuer"));
        Assert.True(GameManager.Instance.currentEnvironment.screenShake.shake_intensity > 0);
        See("« Ha ! Le wagon en tremble encore. »", Run("wait 2"));

        See("♪ Sons de l’histoire: souvenir", Click("Continuer"));
        string sepia = Run("wait 2");
        Assert.Equal(0, GameManager.Instance.currentEnvironment.screenShake.shake_intensity);
        See("Couleur Filtre sépia", sepia);
        Assert.Equal("", AudioManager.Instance.GetState());

        string comic = Run("click Continuer", "wait 3");
        See("Image bd_1", comic);
        See("Image bd_2", comic);
        See("« ... jusqu’au jour où elles ont disparu. »", comic);

        // Comic off, sepia off, music back, white fades, TestLog, an unknown command, an unreadable
        // Hold and an unknown stage place each go on; ParseTags turns Knuckles.
        string after = Run("click Continuer", "wait 4");
        NotSee("Image bd_1", after);
        NotSee("sépia", after);
        Assert.Equal("bibliotheque", AudioManager.Instance.GetState());
        See("« Bon, j’ai du travail. »", after);
        Assert.Equal("angry", Stage()["knuckles"].Expression);
        Assert.Equal(-1, Stage()["knuckles"].FaceDirection);

        // Dialog and HUD fade out, hold, and fade back in.
        Run("click Continuer");
        Assert.Equal(0, Find("HUD").GetComponent<CanvasGroup>().alpha);
        Assert.True(Find("Dialogue").GetComponent<CanvasGroup>().alpha < 0.1f);
        string back = Run("wait 2");
        Assert.Equal(1, Find("HUD").GetComponent<CanvasGroup>().alpha);
        See("« Reviens me voir si tu trouves le voleur. »", back);
        See("Bouton « Amy »", Run("click Continuer"));
    }

    [Fact]
    public void EnvironmentsLoadWithTheirEstablishingShotPanAndLetThePlayerTalkToTheirCharacters()
    {
        NewGame();
        Run("click Continuer", "wait 2", "click Continuer");
        string shot = Run("wait 6");
        See("Image fond_bibliotheque", shot);
        See("« Bibliothèque »", shot);
        NotSee("« Bibliothèque »", Run("wait 8"));

        string room = ClickUntil("Bouton « Amy »");
        See("Bouton « Droite ▶ »", room);
        NotSee("Passage secret", room);

        // Panning right shows the other end of the room, and the arrow back.
        StoryManager.Instance.SetVariable("PASSAGE_OUVERT", true);
        string right = Run("click Droite", "wait 1");
        See("Bouton « ◀ Gauche »", right);
        See("Bouton « Passage secret »", right);
        NotSee("Bouton « Amy »", right);
        See("Bouton « Amy »", Run("click ◀ Gauche", "wait 1"));

        // Talking to someone hides the room's characters until the conversation ends.
        string talk = Run("click Knuckles", "wait 2");
        See("« Tu veux voir ma force ? »", talk);
        NotSee("Bouton « Amy »", talk);

        // A move to the room already shown is not reloaded; a click goes on.
        Start("{ \"variables\": { \"PLAYER_NAME\": \"Alex\", \"IN_INTERROGATION\": false, \"POETRY_CURTAINS_ACTIVE\": false, \"PASSAGE_OUVERT\": false }, "
              + "\"knots\": { \"Start\": [ \">>>>ChangeEnvironment(Library)\" ], \"Library\": [ \"Amy :: Un.\", \">>>>ChangeEnvironment(Library)\", \"Amy :: Deux.\" ] } }");
        Run("wait 2", "click Continuer");
        See("« Deux. »", Click("Continuer"));
    }

    [Fact]
    public void TheNameEntryRefusesBlankAndTakesTheValidTakenAndRudeBranches()
    {
        Start();
        Click("Nouvelle partie");
        Run("wait 2");
        string entry = Click("Continuer");
        See("« Quel est ton nom ? »", entry);
        See("Bouton « Valider » (inactif)", entry);

        See("Bouton « Valider » (inactif)", Run("type 1    ", "submit 1"));
        See("Comment t’appelles-tu ?", ScreenPrinter.Print());

        See("« Chef de bord ? Ce nom est déjà pris par un passager. Un autre ? »", Run("type 1 Chef de bord", "click 2", "wait 3"));
        Run("click Continuer");
        See("« Allons, pas de grossièretés à bord ! Choisis un autre nom. »", Run("type 1 merde", "submit 1", "wait 3"));
        Run("click Continuer");
        See("« Enchanté, Alex ! Voici ton billet.", Run("type 1 Alex", "submit 1", "wait 3"));
        NotSee("Quel est ton nom ?", ScreenPrinter.Print());
        Assert.Equal("Alex", StoryManager.Instance.GetPlayerName());
    }

    [Fact]
    public void ASaveInALaterRunLoadsAtTheSameLine()
    {
        LibraryRoom();
        Click("Amy");
        Run("wait 2", "click Continuer");
        Click("Parler du voleur");
        Run("wait 2");

        string menu = Click("Sauvegarder");
        See("« SAUVEGARDER »", menu);
        Click("1 | Emplacement vide");
        string saved = ScreenPrinter.Print();
        Assert.Matches(@"Bouton « 1 \| Alex \| \d+ \w+ \d{4} \d+:\d\d \| Bibliothèque » \[capsule, save_thumb_Library", saved);
        var file = SaveDataManager.Instance.ReadSaveDataFromFile();
        Assert.Equal(3, file.Count);
        Assert.Null(file[1].StoryState);
        Click("Fermer");

        // A later run: the title screen's load menu, where empty slots take no click.
        string title = Restart();
        See("Bouton « Nouvelle partie »", title);
        string load = Click("Charger");
        See("« CHARGER »", load);
        See("Bouton « 2 | Emplacement vide » [capsule] (inactif)", load);
        string loaded = Run("click 1 | Alex", "wait 2");
        See("Image fond_bibliotheque", loaded);
        See("« On dit qu’il se cache dans l’espace confort. »", loaded);
        See("Portrait portrait_amy_worried", loaded);
        Assert.Equal("bibliotheque", AudioManager.Instance.GetState());
        See("« Ouvre l’œil. »", Run("click Continuer", "wait 3"));
    }

    [Fact]
    public void SettingsStepWithinBoundsLastBetweenRunsAndTheRunnerObeysThem()
    {
        Start();
        string settings = Click("Paramètres");
        See("« Mode assisté »", settings);
        See("« Vitesse du mini-jeu »", settings);
        See("« 100% »", settings);
        See("Bouton « + » (inactif)", settings);

        for (int i = 0; i < 10 && System.Text.RegularExpressions.Regex.IsMatch(ScreenPrinter.Print(), "« Vitesse du mini-jeu »\\s*\\[\\d+\\] Bouton « −"); i++)
        {
            Click("−");
        }
        string lowest = ScreenPrinter.Print();
        See("« 50% »", lowest);
        See("« Mode assisté / ACTIVÉ »", lowest);
        See("Bouton « − » (inactif)", lowest);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MinigameSpeed"), 3);
        // The speed's "−" is off now, so the first one on screen is the rings'.
        Click("−");
        See("« 80% »", Click("−"));

        // A later run keeps the setting; the runner runs at that speed.
        Restart();
        See("« 50% »", Click("Paramètres"));
        Click("Retour");
        StoryManager.Instance.SetVariable("PLAYER_NAME", "Alex");
        StoryManager.Instance.GoToKnot("Race_Start");
        string run = Run("wait 2");
        Assert.Equal(0.5f, Time.timeScale);
        See("anneaux 0/4", run);
    }

    [Fact]
    public void TheInventoryShowsItsItemsAndInkListenersFollowTheStory()
    {
        string room = LibraryRoom();
        See("Bouton « Inventaire »", room);
        StoryManager.Instance.SetVariable("Inventory", InkList());
        NotSee("Inventaire", ScreenPrinter.Print());
        StoryManager.Instance.SetVariable("Inventory", InkList("billet"));

        string inventory = Click("Inventaire");
        See("Bouton « Vignette » [cadre_vignette, objet_billet]", inventory);
        See("« Un billet de train pour le Train des Rêves. »", Click("Vignette"));
        Click("Fermer");

        // The notebook lies on the table until it is taken (InventoryListener).
        See("Bouton « Carnet »", ScreenPrinter.Print());
        Run("click Carnet", "wait 3", "click Continuer", "wait 1");
        string tutorial = ScreenPrinter.Print();
        See("« Astuce : clique sur un objet", tutorial);
        See("objet_carnet", tutorial);
        Run("click Fermer", "click Continuer");
        NotSee("Bouton « Carnet »", ScreenPrinter.Print());
        See("Bouton « Amy »", ScreenPrinter.Print());

        // The passage opens with PASSAGE_OUVERT (InkVariableListenerBoolean).
        NotSee("Passage secret", Run("click Droite", "wait 1"));
        StoryManager.Instance.SetVariable("PASSAGE_OUVERT", true);
        See("Bouton « Passage secret »", ScreenPrinter.Print());
    }

    [Fact]
    public void BespokeScreensPickTheirInkChoiceAndGlowOnHover()
    {
        LibraryRoom();
        Run("click Borne d’arcade", "wait 2");
        string arcade = Click("Continuer");
        See("« Borne DreamGear »", arcade);
        string hovered = Run("hover Entraînement");
        See("Bouton « Entraînement » [option (lueur)]", hovered);
        Assert.Equal(Find("Entraînement").transform.position, Find("Flèche").transform.position);
        See("Bouton « Course » [option (lueur)]", Run("hover Course"));
        See("Bouton « Entraînement » [option]", ScreenPrinter.Print());
        See("« Une autre fois, alors. »", Run("click Partir", "wait 2"));
        NotSee("Borne DreamGear", ScreenPrinter.Print());

        // The library map, from Amy once she has seen the notebook.
        Run("click Continuer", "click Amy", "wait 2", "click Continuer");
        Run("click Montrer un objet", "click Fermer", "wait 2");
        See("« Plan de la bibliothèque »", Run("click Continuer", "wait 2"));
        See("« Un passage secret derrière l’étagère ! »", Run("click Continuer", "click Étagère nord", "wait 2"));
        NotSee("Plan de la bibliothèque", ScreenPrinter.Print());

        // The who-dunnit picker, from Rouge.
        ToLounge();
        Run("click Rouge", "wait 2", "click Continuer", "click Fermer", "wait 2");
        string suspects = Click("Continuer");
        See("« Qui est le voleur ? »", suspects);
        See("« Bien vu ! Il s’enfuit vers la locomotive. »", Run("click Le chef de bord", "wait 2"));
        NotSee("Qui est le voleur ?", ScreenPrinter.Print());

        // A new game started while the arcade picker is announced but not loaded starts all the same.
        Start("{ \"variables\": { \"PLAYER_NAME\": \"Alex\", \"IN_INTERROGATION\": false, \"POETRY_CURTAINS_ACTIVE\": false }, \"knots\": { "
              + "\"Start\": [ \">>>>ShowArcadeScreenChoices\", \">>>>MoveToScreen(TitleScreen)\" ], \"Name_Entry\": [ \"Amy :: Bienvenue.\" ] } }");
        See("« Bienvenue. »", Run("click Nouvelle partie", "wait 2"));

        // Choices right after the map is announced load it once; taking one leaves no map behind.
        Start("{ \"variables\": { \"PLAYER_NAME\": \"Alex\", \"IN_INTERROGATION\": false, \"POETRY_CURTAINS_ACTIVE\": false }, \"knots\": { "
              + "\"Start\": [ \">>>>ShowLibraryMapScreenChoices\", { \"choices\": [ { \"text\": \"Étagère nord\", \"divert\": \"Map\" }, { \"text\": \"Bureau\", \"divert\": \"Map\" } ] } ], "
              + "\"Map\": [ \">>>>HideLibraryMapScreenChoices\", \"Amy :: Fin.\" ] } }");
        See("« Plan de la bibliothèque »", Run("wait 1"));
        See("« Fin. »", Run("click Bureau", "wait 1"));
        NotSee("Plan de la bibliothèque", ScreenPrinter.Print());
    }

    [Fact]
    public void SmallComponentsDoTheirPartInTheScene()
    {
        // DebugGameObject hides the title screen's developer shortcut.
        string title = Start();
        Assert.False(Find("Debug").activeSelf);
        NotSee("DEBUG", title);

        // InstantiatePrefabAt makes the credits; their button closes them.
        string credits = Click("Crédits");
        See("« Le Train des Rêves — une enquête à bord.", credits);
        NotSee("Le Train des Rêves — une enquête", Click("Fermer"));
        // HoverEffect: the bespoke screens' pickers glow under the pointer.
    }

    /// <summary>An ink list holding these items, as the story's "Inventory" does.</summary>
    private static object InkList(params string[] items)
    {
        string list = string.Join(", ", items.Select(item => "\"" + item + "\""));
        return new Ink.Runtime.Story("{ \"variables\": { \"Inventory\": { \"list\": [ " + list + " ] } }, \"knots\": { \"S\": [] } }")
            .variablesState["Inventory"];
    }

    private static int Regex(string pattern, string text)
    {
        return System.Text.RegularExpressions.Regex.Matches(text, pattern).Count;
    }
}
