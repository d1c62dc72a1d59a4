/*
 * Builds the game's main scene in code and registers the prefabs it loads by key. Build reads the
 * story text first, then asks EngineHost to load the "Main" scene with Populate as its content, so
 * a missing story file throws before any scene change. Populate creates the canvas children in
 * draw order, then the managers, then wires the HUD, registers the Addressables prefabs and the
 * placeholder art. The builders hand their objects to components through chained Set calls that
 * name serialized fields. They wire buttons with persistent listeners that name the target method
 * as a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the main scene as its scene file would hold it: the canvas with the environment view,
/// the stage, the overlays, the dialog, the HUD, the DreamGear shell, the screens root, the save
/// menu and the inventory; the managers; the serialized references set as the inspector sets them;
/// the UI events wired as the scene wires them; and the Addressables catalog (screens,
/// environments, bespoke choice screens, name entry, the runner game, placeholder art and sound).
/// </summary>
public static class MainScene
{
    /// <summary>
    /// Resolved against the application's base directory, so the story is read from Data/Story.json
    /// beside the executable, whatever the working directory.
    /// </summary>
    public static string DefaultStoryPath => Path.Combine(AppContext.BaseDirectory, "Data", "Story.json");

    /// <summary>Loads the main scene playing storyJson (the shipped story when null).</summary>
    public static void Build(string storyJson = null)
    {
        string story = storyJson ?? File.ReadAllText(DefaultStoryPath);
        ScreenPrinter.MarkSounds();
        EngineHost.LoadScene("Main", () => Populate(story));
    }

    private static void Populate(string storyJson)
    {
        // The event manager and the camera exist before the canvas, and the canvas renders through
        // that camera.
        new GameObject("EventManager").AddComponent<EventManager>();
        Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
        // Coordinates below are offsets from the centre of a 1920 by 1080 canvas, so its edges lie
        // at x = ±960 and y = ±540.
        RectTransform canvas = Ui.Rect("Canvas", null, 0, 0, 1920, 1080);
        canvas.gameObject.AddComponent<Canvas>().worldCamera = camera;

        // Children are added in draw order, and in Unity's UI later siblings draw on top. So the
        // environment is at the back, the screens root covers the HUD and the DreamGear shell, and
        // the save menu and inventory cover the screens.
        EnvironmentView environment = BuildEnvironmentView(canvas);
        BuildStage(canvas);
        BuildDialog(canvas);
        CanvasGroup hud = BuildHud(canvas);
        RunnerScenes.BuildDreamGearShell(canvas);
        Transform screens = Ui.Rect("Écrans", canvas, 0, 0, 1920, 1080);
        BuildSaveMenu(canvas);
        BuildInventoryScreen(canvas);

        // The managers come after the canvas, so StageManager wakes before StoryManager has a
        // story and waits for "StoryInitialized", as in the game's scene.
        GameManager game = new GameObject("GameManager").AddComponent<GameManager>();
        // GameManager receives the screens root and the HUD group through its serialized fields.
        // currentEnvironment is a public field and is set directly.
        game.Set("asyncScreensRoot", screens).Set("HUD", hud);
        game.currentEnvironment = environment;
        StoryManager story = new GameObject("StoryManager").AddComponent<StoryManager>();
        // The story JSON reaches StoryManager wrapped in a TextAsset, in the field the inspector
        // would fill.
        story.Set("inkJSONAsset", new TextAsset(storyJson));
        new GameObject("InventoryDB").AddComponent<InventoryDB>();
        BuildAudio();

        // Wiring comes after the managers exist, because the HUD and prefab listeners target the
        // GameManager and StoryManager just created.
        WireHud(hud, game);
        RegisterPrefabs(game, story);
        Placeholders.RegisterArt();
    }

    private static EnvironmentView BuildEnvironmentView(Transform canvas)
    {
        RectTransform root = Ui.Rect("Environnement", canvas, 0, 0, 1920, 1080);
        EnvironmentView view = root.gameObject.AddComponent<EnvironmentView>();
        // The ScreenShake component sits on the same object as the view it is handed to.
        view.screenShake = root.gameObject.AddComponent<ScreenShake>();

        CanvasGroup sceneUI = Ui.Group("Interface du lieu", root);
        Button panLeft = Ui.Button("Gauche", sceneUI.transform, "◀ Gauche", -840, 0, 200, 80);
        Button panRight = Ui.Button("Droite", sceneUI.transform, "Droite ▶", 840, 0, 200, 80);
        // The pan buttons call PanLeft and PanRight through persistent listeners, and both start
        // hidden.
        panLeft.onClick.HostAddPersistentListener(view, "PanLeft");
        panRight.onClick.HostAddPersistentListener(view, "PanRight");
        panLeft.gameObject.SetActive(false);
        panRight.gameObject.SetActive(false);
        RectTransform frame = Ui.Rect("Cadre", root, 0, 0, 1920, 1080);

        // The room title: child names give the tint ("dark", "light") and the role ("star",
        // "circle", "backing") that the establishing shot reads.
        RectTransform title = Ui.Rect("Titre du lieu", root, 0, 250, 1000, 220);
        Ui.Image("Bandeau backing dark", title, "bandeau_titre", 0, 0, 1000, 160);
        Ui.Image("Etoile star light", title, "etoile", -440, 70, 60, 60);
        Ui.Image("Etoile star dark", title, "etoile", 440, 70, 60, 60);
        Ui.Image("Cercle circle light", title, "cercle", 0, -90, 50, 50);
        TextMeshProUGUI titleText = Ui.Text("Nom du lieu", title, "", 0, 0, 900, 100);
        // The whole title block starts hidden.
        title.gameObject.SetActive(false);

        view.Set("sceneUI", sceneUI).Set("panLeft", panLeft).Set("panRight", panRight).Set("frameRect", frame)
            .Set("roomNameText", titleText).Set("roomNameRoot", title.gameObject);
        return view;
    }

    private static void BuildStage(Transform canvas)
    {
        RectTransform root = Ui.Rect("Scène", canvas, 0, 0, 1920, 1080);
        StageManager stage = root.gameObject.AddComponent<StageManager>();

        // Built first so that it is the first child of the stage root.
        StageShowTempEnvironment tempBg = ShowImageView<StageShowTempEnvironment>("ShowImage-TempBG", root, 1920, 1080);
        CanvasGroup darken = Ui.Group("Assombrir", root);
        CanvasGroup characters = Ui.Group("Personnages", root);
        RectTransform speakers = Ui.Rect("Orateurs", characters.transform, 0, -90, 1920, 900);
        RectTransform template = Ui.Rect("Personnage", speakers, 0, 0, 600, 900);
        // The placeholder a portrait shows before (or without) its atlas: a transparent, unnamed sprite.
        Image portrait = Ui.Image("Portrait", template, "", 0, 0, 600, 900);
        // Alpha 0 keeps the placeholder portrait invisible while the Image stays in place.
        portrait.color = new Color(1, 1, 1, 0);
        template.gameObject.AddComponent<StageCharacter>().Set("characterImage", portrait);

        RectTransform positions = Ui.Rect("Positions", root, 0, 0, 1920, 1080);
        // Five 10 by 10 markers, named by stage position, sit on the centre line; for example
        // "left" is at x = -400 and "farright" at x = 700. StageManager gets their parent as
        // speakerPositions.
        var stagePositions = new Dictionary<string, float>
        {
            { "farleft", -700 }, { "left", -400 }, { "center", 0 }, { "right", 400 }, { "farright", 700 }
        };
        foreach (var position in stagePositions)
        {
            Ui.Rect(position.Key, positions, position.Value, 0, 10, 10);
        }

        ShowImageView<StageShowImage>("ShowImage-Closeup", root, 900, 900);
        StageShowComic comic = ShowImageView<StageShowComic>("ShowImage-Comic", root, 1800, 900);
        var panels = new Image[3];
        for (int i = 0; i < panels.Length; i++)
        {
            // The three comic panels sit at x = -600, 0 and 600, each 560 wide, which leaves 40
            // between neighbours. They start fully transparent.
            panels[i] = Ui.Image("Case " + (i + 1), comic.transform, null, -600 + 600 * i, 0, 560, 860);
            panels[i].color = new Color(1, 1, 1, 0);
        }
        comic.Set("images", panels);

        // Bars and curtains rest just outside the frame; their animators slide them in.
        RectTransform letterbox = Ui.Rect("Letterbox", root, 0, 0, 1920, 1080);
        Image topBar = Ui.Colour("Bandeau haut", letterbox, Color.black, 1920, 140);
        // A 140-high bar centred at y = 610 spans 540 to 680, so it rests just above the canvas's
        // top edge; the bottom bar mirrors it below.
        topBar.rectTransform.anchoredPosition = new Vector2(0, 610);
        Image bottomBar = Ui.Colour("Bandeau bas", letterbox, Color.black, 1920, 140);
        bottomBar.rectTransform.anchoredPosition = new Vector2(0, -610);
        LetterboxAnimator letterboxAnimator = letterbox.gameObject.AddComponent<LetterboxAnimator>();
        letterboxAnimator.Set("topBar", topBar.rectTransform).Set("bottomBar", bottomBar.rectTransform);

        RectTransform curtains = Ui.Rect("Rideaux", root, 0, 0, 1920, 1080);
        // Each curtain is 300 wide at x = ±1110, so it spans 960 to 1260 on its side, just past
        // the side edge.
        Image leftCurtain = Ui.Image("Rideau gauche", curtains, "rideau", -1110, 0, 300, 1080);
        Image rightCurtain = Ui.Image("Rideau droit", curtains, "rideau", 1110, 0, 300, 1080);
        CurtainAnimator curtainAnimator = curtains.gameObject.AddComponent<CurtainAnimator>();
        curtainAnimator.Set("leftCurtain", leftCurtain.rectTransform).Set("rightCurtain", rightCurtain.rectTransform);

        // The overlays hang from the canvas, not the stage root, after the stage but before the
        // dialog. A black, white or sepia veil therefore covers the room and the stage while the
        // dialog box stays above it.
        RectTransform overlays = Ui.Rect("Voiles", canvas, 0, 0, 1920, 1080);
        Image black = Ui.Colour("Voile noir", overlays, Color.black);
        Image white = Ui.Colour("Voile blanc", overlays, Color.white);
        // The sepia filter is translucent at 0.35 alpha, while the black and white veils are
        // opaque.
        Image sepia = Ui.Colour("Filtre sépia", overlays, new Color(0.44f, 0.26f, 0.08f, 0.35f));
        black.gameObject.SetActive(false);
        white.gameObject.SetActive(false);
        sepia.gameObject.SetActive(false);

        stage.Set("characterTemplate", template.GetComponent<StageCharacter>()).Set("darkenBg", darken)
            .Set("overlayBlack", black).Set("overlayWhite", white).Set("overlaySepia", sepia)
            .Set("letterbox", letterboxAnimator).Set("curtains", curtainAnimator)
            .Set("speakersRoot", speakers).Set("charactersCanvasGroup", characters);
        stage.speakerPositions = positions;
        // Moving the temporary background to first sibling keeps it behind every other stage
        // child.
        tempBg.transform.SetAsFirstSibling();
    }

    /// <summary>A stage image view named "ShowImage-Key" (the key StageManager finds it by), hidden.</summary>
    private static T ShowImageView<T>(string name, Transform stage, float width, float height) where T : StageShowImage
    {
        RectTransform root = Ui.Rect(name, stage, 0, 0, width, height);
        T view = root.gameObject.AddComponent<T>();
        // Every view except the comic gets one full-size Image in its image field; the comic's
        // panels are set by the caller.
        if (!(view is StageShowComic))
        {
            view.Set("image", Ui.Image("Image", root, null, 0, 0, width, height));
        }
        root.gameObject.SetActive(false);
        return view;
    }

    private static void BuildDialog(Transform canvas)
    {
        // The box is centred 350 below the middle of the canvas.
        Image box = Ui.Image("Dialogue", canvas, "boite_dialogue", 0, -350, 1700, 340);
        RectTransform root = box.rectTransform;
        DialogView dialog = root.gameObject.AddComponent<DialogView>();
        CanvasGroup group = root.gameObject.AddComponent<CanvasGroup>();

        // Behind everything in the box, a full-screen invisible button takes the clicks that go on.
        Button skip = Ui.Button("Continuer", root, null, 0, 350, 1920, 1080, null);
        // The skip button sits at 0, 350 inside a box centred at y = -350, so it is centred on the
        // canvas and covers all 1920 by 1080. Alpha 0 makes it invisible while it still takes
        // clicks.
        skip.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        Image nameTag = Ui.Image("Étiquette", root, "etiquette_nom", -600, 190, 360, 70);
        TextMeshProUGUI nameText = Ui.Text("Nom", nameTag.transform, "", 0, 0, 340, 60);
        Image mcPortrait = Ui.Image("Portrait joueur", root, "portrait_joueur", -700, 250, 300, 300);
        TextMeshProUGUI mainText = Ui.Text("Texte", root, "", 0, 0, 1500, 240);
        DialogTextAnimator animator = mainText.gameObject.AddComponent<DialogTextAnimator>();
        animator.Set("text", mainText);
        Image nextArrow = Ui.Image("Flèche suite", root, "fleche_suite", 780, -120, 50, 50);

        // The choices column is centred 420 above the box, which puts it at y = 70 on the canvas.
        RectTransform choices = Ui.Rect("Choix", root, 0, 420, 800, 400);
        VerticalLayoutGroup choicesLayout = choices.gameObject.AddComponent<VerticalLayoutGroup>();
        CanvasGroup choicesGroup = choices.gameObject.AddComponent<CanvasGroup>();

        // One choice template is built and shared by the dialog's own choice list and by the view
        // for many choices.
        GameObject choicePrefab = ChoiceButtonPrefab();
        RectTransform tooMany = Ui.Rect("Beaucoup de choix", root, 0, 450, 1600, 600);
        RectTransform rows = Ui.Rect("Rangées", tooMany, 0, 0, 1500, 600);
        rows.gameObject.AddComponent<VerticalLayoutGroup>();
        // Each row of the many-choices view is an 80-high horizontal layout with 20 between its
        // buttons.
        GameObject rowPrefab = EngineHost.BuildPrefab("Rangée", row =>
        {
            row.AddComponent<RectTransform>().sizeDelta = new Vector2(0, 80);
            row.AddComponent<HorizontalLayoutGroup>().spacing = 20;
        });
        tooMany.gameObject.AddComponent<TooManyChoices>()
            .Set("choiceTemplate", choicePrefab.GetComponent<DialogChoiceButton>())
            .Set("horizontalLayoutTemplate", (RectTransform)rowPrefab.transform)
            .Set("layoutParent", rows);

        dialog.Set("fullscreenSkipButton", skip).Set("canvasGroup", group).Set("mcPortrait", mcPortrait.gameObject)
            .Set("nameTagRoot", nameTag.gameObject).Set("nameTagText", nameText)
            .Set("choicesRoot", choicesLayout).Set("choicesCanvasGroup", choicesGroup)
            .Set("inventoryChoiceSprite", new Sprite("choix_inventaire"))
            .Set("tooManyChoicesView", tooMany.GetComponent<TooManyChoices>())
            .Set("mainText", mainText).Set("textAnimator", animator).Set("nextArrow", nextArrow.gameObject)
            .Set("choicePrefab", choicePrefab.GetComponent<DialogChoiceButton>());
    }

    /// <summary>The choice button template: a backing whose sprite follows the choice's type.</summary>
    private static GameObject ChoiceButtonPrefab()
    {
        return EngineHost.BuildPrefab("Choix", root =>
        {
            root.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 70);
            Image backing = root.AddComponent<Image>();
            backing.sprite = new Sprite("choix");
            Button button = root.AddComponent<Button>();
            TextMeshProUGUI text = Ui.Text("Texte", root.transform, "", 0, 0, 380, 60);
            // The backing starts with the plain "choix" sprite, and availableTypes pairs the types
            // Inventory and Question with sprites of their own.
            root.AddComponent<DialogChoiceButton>().Set("_button", button).Set("_text", text).Set("_backing", backing)
                .Set("availableTypes", new List<DialogChoiceButton.ChoiceType>
                {
                    new DialogChoiceButton.ChoiceType { Type = "Inventory", Sprite = new Sprite("choix_inventaire") },
                    new DialogChoiceButton.ChoiceType { Type = "Question", Sprite = new Sprite("choix_question") }
                });
        });
    }

    private static CanvasGroup BuildHud(Transform canvas)
    {
        // Hidden until the story fades it in.
        CanvasGroup hud = Ui.Group("HUD", canvas);
        // Alpha, interactable and blocksRaycasts are all cleared, so the hidden HUD neither shows
        // nor catches clicks.
        hud.alpha = 0;
        hud.interactable = false;
        hud.blocksRaycasts = false;
        Ui.Button("Sauvegarder", hud.transform, "Sauvegarder", 800, 480, 280, 60);
        Ui.Button("Charger", hud.transform, "Charger", 800, 410, 280, 60);
        Button inventory = Ui.Button("Inventaire", hud.transform, "Inventaire", 800, 340, 280, 60);
        InventoryButton inventoryButton = inventory.gameObject.AddComponent<InventoryButton>();
        inventoryButton.Set("_canvasGroup", inventory.GetComponent<CanvasGroup>());
        Ui.Button("Menu principal", hud.transform, "Menu principal", 800, 270, 280, 60);
        return hud;
    }

    private static void WireHud(CanvasGroup hud, GameManager game)
    {
        Transform buttons = hud.transform;
        // Save and load raise events by name. The inventory listener reads
        // InventoryScreen.Instance only when clicked, after the inventory screen has been built.
        buttons.Find("Sauvegarder").GetComponent<Button>().onClick.AddListener(() => EventManager.TriggerEvent("OpenSaveMenu"));
        buttons.Find("Charger").GetComponent<Button>().onClick.AddListener(() => EventManager.TriggerEvent("OpenLoadMenu"));
        buttons.Find("Inventaire").GetComponent<Button>().onClick.AddListener(() => InventoryScreen.Instance.Open(false, null));
        // QuitToTitle is added as a persistent listener ahead of the three that hide the HUD.
        ButtonClicked(buttons.Find("Menu principal"), game, "QuitToTitle");
        // Back on the title screen the HUD hides, as it starts.
        UnityEvent onClick = buttons.Find("Menu principal").GetComponent<Button>().onClick;
        // Each property setter is named as set_alpha, set_interactable or set_blocksRaycasts and
        // is given the value it restores: 0, false and false.
        onClick.HostAddPersistentListener(hud, "set_alpha", 0f);
        onClick.HostAddPersistentListener(hud, "set_interactable", false);
        onClick.HostAddPersistentListener(hud, "set_blocksRaycasts", false);
    }

    private static void BuildSaveMenu(Transform canvas)
    {
        // The save menu is a full-screen image, with its SaveDataManager on the same object.
        RectTransform root = Ui.Image("Sauvegardes", canvas, "fond_menu", 0, 0, 1920, 1080).rectTransform;
        SaveDataManager manager = root.gameObject.AddComponent<SaveDataManager>();
        TextMeshProUGUI title = Ui.Text("Titre", root, "", 0, 460);
        TextMeshProUGUI description = Ui.Text("Description", root, "", 0, 390);
        RectTransform slots = Ui.Rect("Emplacements", root, 0, 0, 1400, 700);
        slots.gameObject.AddComponent<VerticalLayoutGroup>();

        // One slot is built and handed to the manager as saveFileTemplate; SaveFileView receives
        // its texts and images by field name.
        Button slot = Ui.Button("Emplacement", slots, null, 0, 0, 1400, 200, "capsule");
        Transform t = slot.transform;
        TextMeshProUGUI number = Ui.Text("Numéro", t, "", -640, 0, 80, 80);
        TextMeshProUGUI playerName = Ui.Text("Nom", t, "", -250, 50, 400, 60);
        TextMeshProUGUI date = Ui.Text("Date", t, "", -250, -40, 400, 60);
        TextMeshProUGUI place = Ui.Text("Lieu", t, "", 250, 0, 400, 60);
        Image thumb = Ui.Image("Miniature", t, null, -500, 0, 200, 150);
        TextMeshProUGUI empty = Ui.Text("Vide", t, "Emplacement vide", 0, 0, 600, 60);
        Image arrow = Ui.Image("Flèche", t, "fleche", 640, 0, 50, 50);
        slot.gameObject.AddComponent<SaveFileView>()
            .Set("_slotNumber", number).Set("_playerName", playerName).Set("_dateTime", date)
            .Set("_locationName", place).Set("_playerEnvironmentThumb", thumb)
            .Set("_capsuleBacking", slot.GetComponent<Image>()).Set("_locationThumbSprites", Placeholders.SaveThumbnails())
            .Set("_fileWithDataElements", new List<Graphic> { playerName, date, place, thumb })
            .Set("_noFileDataElements", new List<Graphic> { empty })
            .Set("buttonElements", new List<Graphic> { arrow })
            .Set("_button", slot);

        Button close = Ui.Button("Fermer", root, "Fermer", 0, -470);
        // Fermer calls OnclickToggleMenuButton on the manager.
        close.onClick.HostAddPersistentListener(manager, "OnclickToggleMenuButton");
        manager.Set("saveFileTemplate", slot.GetComponent<SaveFileView>()).Set("titleText", title).Set("descriptionText", description);
    }

    private static void BuildInventoryScreen(Transform canvas)
    {
        RectTransform root = Ui.Image("Inventaire", canvas, "fond_inventaire", 0, 0, 1920, 1080).rectTransform;
        InventoryScreen screen = root.gameObject.AddComponent<InventoryScreen>();
        Ui.Text("Titre", root, "Inventaire", 0, 460);
        // Thumbnails line up horizontally with 20 between them, in a 900 by 600 area to the left
        // of centre.
        RectTransform grid = Ui.Rect("Vignettes", root, -400, 0, 900, 600);
        grid.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 20;
        Button thumbnail = Ui.Button("Vignette", grid, null, 0, 0, 160, 160, "cadre_vignette");
        Image item = Ui.Image("Objet", thumbnail.transform, null, 0, 0, 140, 140);
        thumbnail.gameObject.AddComponent<InventoryItemThumbnailView>()
            .Set("_thumbnailImage", item).Set("_thumbnailBorder", thumbnail.GetComponent<Image>())
            .Set("_animator", thumbnail.gameObject.AddComponent<Animator>()).Set("_button", thumbnail);
        TextMeshProUGUI itemName = Ui.Text("Nom de l’objet", root, "", 500, 200);
        TextMeshProUGUI itemDescription = Ui.Text("Description", root, "", 500, 0, 700, 300);
        GameObject tutorial = Ui.Text("Aide", root, "Astuce : clique sur un objet pour l’examiner, puis ferme l’inventaire.", 0, -380, 1400).gameObject;
        Button close = Ui.Button("Fermer", root, "Fermer", 0, -470);
        screen.Set("thumbnailTemplate", thumbnail.GetComponent<InventoryItemThumbnailView>()).Set("itemNameText", itemName)
            .Set("itemDescriptionText", itemDescription).Set("tutorialRoot", tutorial).Set("closeButton", close);
    }

    private static void BuildAudio()
    {
        // AudioManager gets four AudioSources, each on its own child object made by the local
        // Source function: two music sources, an effects source and a story effects source.
        GameObject root = new GameObject("AudioManager");
        AudioSource Source(string name)
        {
            GameObject source = new GameObject(name);
            source.transform.SetParent(root.transform);
            return source.AddComponent<AudioSource>();
        }
        root.AddComponent<AudioManager>().Set("musicSource", Source("Musique A")).Set("fadingMusicSource", Source("Musique B"))
            .Set("sfxSource", Source("Sons")).Set("storySfxSource", Source("Sons de l’histoire"));
    }

    // ------------------------------------------------------------------ Addressables prefabs

    private static void RegisterPrefabs(GameManager game, StoryManager story)
    {
        // Each prefab is built once here and registered under the key it is loaded by. Listeners
        // inside them target the GameManager and StoryManager that Populate just created.
        Addressables.HostRegister("Screens/TitleScreen", TitleScreen(game));
        Addressables.HostRegister("Screens/Settings", SettingsScreen(game));

        // Name_Entry has only its backdrop and an empty Characters group.
        Addressables.HostRegister("Environments/Name_Entry", Environment("Name_Entry", "fond_quai", 1920, characters => { }));
        // The library is 3840 wide, twice the canvas width, so Environment shifts it 30 to the
        // left. Its group holds two characters, the arcade cabinet, the notebook and the passage.
        Addressables.HostRegister("Environments/Library", Environment("Library", "fond_bibliotheque", 3840, characters =>
        {
            Character("Amy", characters, -700, "Library_Amy", story);
            Character("Knuckles", characters, -300, "Library_Knuckles", story);
            Character("Borne d’arcade", characters, 150, "Arcade", story);

            // The notebook lies on the table until it is in the inventory.
            RectTransform table = Ui.Rect("Table", characters, 600, -300, 300, 150);
            // The notebook is a 120 by 80 button at the centre of the table that goes to the
            // Library_Carnet knot.
            Button notebook = Character("Carnet", table, 0, "Library_Carnet", story, 120, 80);
            // The listener sits on the table, not on the notebook, so it stays active while the
            // notebook is hidden. OnTrue deactivates the notebook when the inventory holds
            // "carnet", and OnFalse reactivates it.
            InventoryListener onTable = table.gameObject.AddComponent<InventoryListener>();
            onTable.Set("doesInventoryContain", "carnet");
            onTable.OnTrue = new UnityEvent();
            onTable.OnFalse = new UnityEvent();
            onTable.OnTrue.HostAddPersistentListener(notebook.gameObject, "SetActive", false);
            onTable.OnFalse.HostAddPersistentListener(notebook.gameObject, "SetActive", true);

            // The secret passage, off to the right, opens with PASSAGE_OUVERT.
            RectTransform shelf = Ui.Rect("Étagère", characters, 1500, 0, 300, 600);
            Button passage = Character("Passage secret", shelf, 0, "Passage", story);
            // The listener again sits on the parent shelf, so it keeps running while it shows the
            // passage when PASSAGE_OUVERT is true and hides it otherwise.
            InkVariableListenerBoolean opened = shelf.gameObject.AddComponent<InkVariableListenerBoolean>();
            opened.Set("InkVariable", "PASSAGE_OUVERT");
            opened.OnTrue = new UnityEvent();
            opened.OnFalse = new UnityEvent();
            opened.OnTrue.HostAddPersistentListener(passage.gameObject, "SetActive", true);
            opened.OnFalse.HostAddPersistentListener(passage.gameObject, "SetActive", false);
        }));
        Addressables.HostRegister("Environments/Lounge", Environment("Lounge", "fond_salon", 1920, characters =>
        {
            Character("Rouge", characters, -400, "Lounge_Rouge", story);
            Character("Tails", characters, 400, "Lounge_Tails", story);
        }));

        // The three pickers share one builder. The key doubles as the prefab name and names the
        // frame sprite, for example "cadre_ArcadeScreenChoices".
        Addressables.HostRegister("ArcadeScreenChoices", Picker<ArcadeScreen>("ArcadeScreenChoices", "Borne DreamGear",
            new[] { "Course", "Entraînement", "Partir" }));
        Addressables.HostRegister("WhoDunnitScreenChoices", Picker<WhoDunnitScreen>("WhoDunnitScreenChoices", "Qui est le voleur ?",
            new[] { "Rouge", "Tails", "Le chef de bord" }));
        Addressables.HostRegister("LibraryMapScreenChoices", Picker<LibraryMapScreen>("LibraryMapScreenChoices", "Plan de la bibliothèque",
            new[] { "Étagère nord", "Bureau" }));
        Addressables.HostRegister("NameEntryInput", NameEntryInput());
        // The runner game and the Final_Push environment are built by RunnerScenes.
        Addressables.HostRegister("RunnerGame", RunnerScenes.BuildRunnerGamePrefab());
        Addressables.HostRegister("Environments/Final_Push", RunnerScenes.BuildFinalPushEnvironmentPrefab());
    }

    private static GameObject TitleScreen(GameManager game)
    {
        // The credits panel is a prefab of its own, and its Fermer button deactivates the credits
        // root.
        GameObject credits = EngineHost.BuildPrefab("Crédits", root =>
        {
            root.AddComponent<RectTransform>().sizeDelta = new Vector2(1000, 600);
            root.AddComponent<Image>().sprite = new Sprite("cadre_credits");
            Ui.Text("Texte", root.transform, "Le Train des Rêves — une enquête à bord. Écriture, code et musique : l’équipage.", 0, 80, 900, 300);
            Ui.Button("Fermer", root.transform, "Fermer", 0, -220).onClick.HostAddPersistentListener(root, "SetActive", false);
        });

        return EngineHost.BuildPrefab("TitleScreen", root =>
        {
            Background(root, "ecran_titre");
            // EventRaiser lets the Charger button raise "OpenLoadMenu", the same event the HUD's
            // Charger triggers.
            EventRaiser raiser = root.AddComponent<EventRaiser>();
            Ui.Text("Titre", root.transform, "Le Train des Rêves", 0, 320, 1200, 120);
            ButtonClicked(Ui.Button("Nouvelle partie", root.transform, "Nouvelle partie", 0, 120).transform, game, "StartNewGame");
            Ui.Button("Charger", root.transform, "Charger", 0, 20).onClick.HostAddPersistentListener(raiser, "Raise", "OpenLoadMenu");
            Ui.Button("Paramètres", root.transform, "Paramètres", 0, -80).onClick.HostAddPersistentListener(game, "MoveToScreen", "Settings");
            Button creditsButton = Ui.Button("Crédits", root.transform, "Crédits", 0, -180);
            // The Crédits button instantiates the credits prefab under the title screen's root
            // through InstantiatePrefabAt.
            InstantiatePrefabAt spawner = creditsButton.gameObject.AddComponent<InstantiatePrefabAt>();
            spawner.Set("Prefab", credits).Set("Parent", root.transform);
            creditsButton.onClick.HostAddPersistentListener(spawner, "InstantiatePrefab");
            ButtonClicked(Ui.Button("Quitter", root.transform, "Quitter", 0, -280).transform, game, "QuitApplication");
            // A developer shortcut that hides itself when the game runs.
            Ui.Text("Debug", root.transform, "DEBUG : passer l’introduction", 0, -440).gameObject.AddComponent<DebugGameObject>();
        });
    }

    private static GameObject SettingsScreen(GameManager game)
    {
        return EngineHost.BuildPrefab("Settings", root =>
        {
            Background(root, "fond_parametres");
            Ui.Text("Titre", root.transform, "Paramètres", 0, 420, 800, 100);
            TextMeshProUGUI tab = Ui.Text("Onglet mode assisté", root.transform, "", 0, 280, 600, 100);
            // The tab text is driven by an AssistModeActiveToggle on the same object.
            tab.gameObject.AddComponent<AssistModeActiveToggle>().Set("tabText", tab);
            // Two percentage rows sit at y = 120 and -20, stored under the keys MinigameSpeed and
            // MinigameRingsRequired.
            PercentageRow(root.transform, "Vitesse du mini-jeu", "MinigameSpeed", 120);
            PercentageRow(root.transform, "Anneaux requis", "MinigameRingsRequired", -20);
            Ui.Button("Retour", root.transform, "Retour", 0, -400).onClick.HostAddPersistentListener(game, "MoveToScreen", "TitleScreen");
        });
    }

    /// <summary>A setting stored as a fraction between 50 % and 100 %, stepped by 10 %.</summary>
    private static void PercentageRow(Transform parent, string label, string key, float y)
    {
        RectTransform row = Ui.Rect(label, parent, 0, y, 1200, 100);
        Ui.Text("Libellé", row, label, -350, 0, 500, 80);
        Button less = Ui.Button("Moins", row, "−", 100, 0, 80, 80);
        TextMeshProUGUI value = Ui.Text("Valeur", row, "", 240, 0, 160, 80);
        Button more = Ui.Button("Plus", row, "+", 380, 0, 80, 80);
        SettingsPercentageIncrementer incrementer = row.gameObject.AddComponent<SettingsPercentageIncrementer>();
        // From the default of 1, five presses of minus give 0.9, 0.8, 0.7, 0.6 and then the
        // minimum 0.5; plus climbs back to 1.
        incrementer.Set("playerPrefKey", key).Set("defaultValue", 1f).Set("minValue", 0.5f).Set("maxValue", 1f)
            .Set("incrementValue", 0.1f).Set("btnLess", less).Set("btnMore", more).Set("displayText", value);
        less.onClick.HostAddPersistentListener(incrementer, "Decrement");
        more.onClick.HostAddPersistentListener(incrementer, "Increment");
    }

    /// <summary>An environment: its backdrop, and a "Characters" group the player clicks to talk.</summary>
    private static GameObject Environment(string key, string backdrop, float width, Action<Transform> characters)
    {
        return EngineHost.BuildPrefab(key, root =>
        {
            RectTransform rect = root.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(width, 1080);
            // Backdrops wider than the canvas are nudged 30 to the left: the 3840-wide library
            // sits at x = -30 and the 1920-wide lounge at 0.
            rect.anchoredPosition = new Vector2(width > 1920 ? -30 : 0, 0);
            root.AddComponent<Image>().sprite = new Sprite(backdrop);
            // The Characters group matches the backdrop's size, and the callback fills it.
            characters(Ui.Group("Characters", root.transform, width, 1080).transform);
        });
    }

    /// <summary>A character (or object) in a room: clicking it goes to its knot.</summary>
    private static Button Character(string name, Transform parent, float x, string knot, StoryManager story, float width = 220, float height = 500)
    {
        // The sprite name is "perso_" plus the lower-cased name, with spaces turned into
        // underscores and ’ dropped, so "Borne d’arcade" becomes "perso_borne_darcade".
        Button button = Ui.Button(name, parent, null, x, 0, width, height, "perso_" + name.ToLower().Replace(" ", "_").Replace("’", ""));
        // Clicking calls GoToKnot on the StoryManager with the knot name.
        button.onClick.HostAddPersistentListener(story, "GoToKnot", knot);
        return button;
    }

    /// <summary>A bespoke choice screen: its items, in the order of the ink choices, take them; hovering one glows and moves the arrow.</summary>
    private static GameObject Picker<T>(string key, string title, string[] items) where T : ArcadeScreen
    {
        return EngineHost.BuildPrefab(key, root =>
        {
            RectTransform rect = root.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(1200, 600);
            // The picker frame is 1200 by 600, centred at y = 450, and its sprite name is "cadre_"
            // plus the key.
            rect.anchoredPosition = new Vector2(0, 450);
            root.AddComponent<CanvasGroup>();
            root.AddComponent<Image>().sprite = new Sprite("cadre_" + key);
            T screen = root.AddComponent<T>();
            Ui.Text("Titre", root.transform, title, 0, 240, 1000, 80);
            RectTransform options = Ui.Rect("Options", root.transform, 0, -20, 1000, 400);
            Image arrow = Ui.Image("Flèche", root.transform, "fleche", -420, 0, 60, 60);
            screen.Set("arrowAnchor", arrow.transform);
            for (int i = 0; i < items.Length; i++)
            {
                // For i = 0, 1 and 2 the items sit at y = 130, 20 and -90; each is 90 high, which
                // leaves 20 between them.
                Button item = Ui.Button(items[i], options, items[i], 0, 130 - 110 * i, 600, 90, "option");
                HoverEffect glow = item.gameObject.AddComponent<HoverEffect>();
                PointerRelay pointer = item.gameObject.AddComponent<PointerRelay>();
                // Entering an item both lights its HoverEffect and passes the item's transform to
                // the screen. Leaving only turns the glow off.
                pointer.onEnter.HostAddPersistentListener(glow, "OnMouseEnter");
                pointer.onEnter.HostAddPersistentListener(screen, "OnLineItemHover", item.transform);
                pointer.onExit.HostAddPersistentListener(glow, "OnMouseExit");
                // A click passes the same item transform to OnLineItemClicked.
                item.onClick.HostAddPersistentListener(screen, "OnLineItemClicked", item.transform);
            }
        });
    }

    private static GameObject NameEntryInput()
    {
        return EngineHost.BuildPrefab("NameEntryInput", root =>
        {
            RectTransform rect = root.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(900, 360);
            rect.anchoredPosition = new Vector2(0, 400);
            root.AddComponent<CanvasGroup>();
            root.AddComponent<Image>().sprite = new Sprite("cadre_nom");
            Ui.Text("Question", root.transform, "Quel est ton nom ?", 0, 120, 800, 80);
            // The input field sits on a 600 by 80 image named Champ; NameEntryScreen receives it
            // together with the Valider button.
            TMP_InputField field = Ui.Image("Champ", root.transform, "champ_texte", 0, 20, 600, 80).gameObject.AddComponent<TMP_InputField>();
            Button submit = Ui.Button("Valider", root.transform, "Valider", 0, -110);
            root.AddComponent<NameEntryScreen>().Set("_inputField", field).Set("_submitBtn", submit);
        });
    }

    private static void Background(GameObject root, string sprite)
    {
        // Gives the title and settings screens a full-screen 1920 by 1080 root with the given
        // sprite.
        root.AddComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
        root.AddComponent<Image>().sprite = new Sprite(sprite);
    }

    private static void ButtonClicked(Transform button, UnityEngine.Object target, string method)
    {
        // Looks up the Button on the transform and adds a persistent listener that names the
        // method on target, with no argument.
        button.GetComponent<Button>().onClick.HostAddPersistentListener(target, method);
    }
}
