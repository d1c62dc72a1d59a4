using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The runner minigame's assets and scenes, as Unity's editor keeps them: the "RunnerGame" prefab
/// (TrackManager with its tile and projectile templates, the player, both trains, the input check,
/// the end-game elements, the background layers and a world-space canvas), the DreamGear shell of
/// the main scene, the "Final_Push" environment holding FinalPushManager, the levels database, and
/// the RunnerWorkbench scene where levels are edited.
///
/// The story's levels (src/Data/RunnerLevels.json), at 8 rows a second; the player steers with the
/// arrow keys (Left goes to voie 1) and jumps with Space. Host commands that play them (each
/// command also runs 0.5 s of frames after it):
/// - 1 "Premier tour" (Course): rings in voie 1, spikes in voie 2, a gap in voie 1. Win: right after
///   choosing it, `wait 0.5`, `hold LeftArrow 0.3`, `wait 1.7`, `key Space`, `wait 10`. Doing
///   nothing loses on the spikes.
/// - 5 "Entraînement": `wait 0.5` shows the prompt; `key Space` starts; rings in voie 2, then a gap
///   across the track. Win: `wait 2`, `key Space`, `wait 10`; not jumping loses.
/// - 17 "Poussée finale": rings in voie 2, then a ninja star down voie 2. Win: once the last line
///   before it is dismissed, `wait 2`, `hold LeftArrow 0.3`, `wait 4`. Staying loses, and the level
///   restarts after a fade (about 5 s).
/// </summary>
public static class RunnerScenes
{
    public static GameObject BuildRunnerGamePrefab()
    {
        return EngineHost.BuildPrefab("RunnerGame", BuildRunnerGame);
    }

    /// <summary>
    /// The prefab's content; the workbench places the same content straight in its scene, as a
    /// prefab instance sits in a scene file.
    /// </summary>
    private static void BuildRunnerGame(GameObject root)
    {
        Transform background = Child("Background", root.transform);
        GameObject placeholderBackground = Sprite("PlaceholderBackground", background, "runner_fond").gameObject;
        MeshRenderer backgroundLayer1 = Child("BackgroundLayer1", background).gameObject.AddComponent<MeshRenderer>();
        backgroundLayer1.sharedMaterial = new Material("runner_fond_1");
        MeshRenderer backgroundLayer2 = Child("BackgroundLayer2", background).gameObject.AddComponent<MeshRenderer>();
        backgroundLayer2.sharedMaterial = new Material("runner_fond_2");
        SpriteRenderer backgroundBlackout = Sprite("BackgroundBlackout", background, null);
        backgroundBlackout.color = new Color(0, 0, 0, 0);

        Transform trackTransform = Child("Track", root.transform);
        TrackManager track = trackTransform.gameObject.AddComponent<TrackManager>();

        // Templates are cloned, never shown themselves: they sit under an inactive object.
        Transform templates = Child("Templates", trackTransform);
        templates.gameObject.SetActive(false);
        Tile templateTile = TileTemplate<Tile>("Tile", templates, 1f);
        SpringTile springTile = TileTemplate<SpringTile>("SpringTile", templates, 0.8f);
        RingTile ringTile = TileTemplate<RingTile>("RingTile", templates, 0.8f);
        ringTile.Set("ring", Sprite("Ring", ringTile.transform, "anneau").gameObject);
        SpikeFloorTile spikeFloorTile = TileTemplate<SpikeFloorTile>("SpikeFloorTile", templates, 0.8f);
        OpponentTile opponentTile = TileTemplate<OpponentTile>("OpponentTile", templates, 0.8f);
        GapTile gapTile = TileTemplate<GapTile>("GapTile", templates, 1f);
        MeteorTile chaosSpearTile = TileTemplate<MeteorTile>("ChaosSpearTile", templates, 0.8f);
        chaosSpearTile.Set("meteor", Sprite("Spear", chaosSpearTile.transform, "lance_chaos").transform);
        MeteorTile fallingStarTile = TileTemplate<MeteorTile>("FallingStarTile", templates, 0.8f);
        fallingStarTile.Set("meteor", Sprite("Star", fallingStarTile.transform, "etoile_filante").transform);
        BreakingTile starBreakingTile = TileTemplate<BreakingTile>("StarBreakingTile", templates, 1f);
        TrainHandTile handBreakoutTile = TileTemplate<TrainHandTile>("HandBreakoutTile", templates, 0.8f);
        ItemCapsuleTile ringCapsuleTile = TileTemplate<ItemCapsuleTile>("RingCapsuleTile", templates, 0.8f);
        ringCapsuleTile.Set("ring", Sprite("Capsule", ringCapsuleTile.transform, "capsule").gameObject).Set("rings", 5);
        BreakingTile breakDownTile = TileTemplate<BreakingTile>("BreakDownTile", templates, 1f);
        breakDownTile.Set("breakDistance", 6f);

        BouncingBallProjectile bouncingBall = ProjectileTemplate<BouncingBallProjectile>("BouncingBall", templates, ProjectileType.BouncingBall, 2f, 0f);
        bouncingBall.Set("ball", Sprite("Ball", bouncingBall.transform, "balle").transform);
        WarningProjectile ninjaStar = ProjectileTemplate<WarningProjectile>("NinjaStar", templates, ProjectileType.NinjaStar, 6f, 1f);
        WarningProjectile shootingStar = ProjectileTemplate<WarningProjectile>("ShootingStar", templates, ProjectileType.ShootingStar, 10f, 1.5f);

        Transform tilePool = Child("TilePool", trackTransform);
        Transform projectiles = Child("Projectiles", trackTransform);

        Transform playerTransform = Child("Player", trackTransform);
        Player player = playerTransform.gameObject.AddComponent<Player>();
        player.Set("playerSkin", Sprite("PlayerSkin", playerTransform, "coureur").transform)
            .Set("animator", playerTransform.gameObject.AddComponent<Animator>());

        // The chasing train waits in the centre lane, far behind the player.
        Transform trainBackTransform = Child("TrainBack", trackTransform);
        IsometricTransform trainBackIso = trainBackTransform.gameObject.AddComponent<IsometricTransform>();
        trainBackIso.Set("cartesianPosition", new Vector2(-1, -26));
        Sprite("Sprite", trainBackTransform, "train_arriere");
        TrainChaseBehavior trainBack = trainBackTransform.gameObject.AddComponent<TrainChaseBehavior>();
        trainBack.Set("isometricTransform", trainBackIso);
        trainBackTransform.gameObject.SetActive(false);

        Transform trainFrontTransform = Child("TrainFront", trackTransform);
        IsometricTransform trainFrontIso = trainFrontTransform.gameObject.AddComponent<IsometricTransform>();
        TrainBattleBehavior trainFront = trainFrontTransform.gameObject.AddComponent<TrainBattleBehavior>();
        trainFront.Set("isometricTransform", trainFrontIso)
            .Set("trainRenderer", Sprite("Sprite", trainFrontTransform, "train_avant"));
        trainFrontTransform.gameObject.SetActive(false);

        Transform winnerPrize = Sprite("WinnerPrize", trackTransform, "emeraude").transform;
        winnerPrize.localPosition = new Vector3(0, 0, -1);
        // Below the player's row (-18) on every lane, so rows leave the screen before they go.
        Transform destroyPoint = Child("DestroyPoint", trackTransform);
        destroyPoint.localPosition = new Vector3(-22, -14, 0);

        RectTransform canvas = Ui.Rect("Canvas", root.transform, 0, 0, 1920, 1080);
        canvas.gameObject.AddComponent<Canvas>();
        Image cameraFade = Ui.Colour("CameraFade", canvas, new Color(1, 1, 1, 0));
        GameObject loseText = Ui.Text("LoseText", canvas, "Perdu !", 0, 0, 800, 160).gameObject;
        loseText.SetActive(false);
        RectTransform inputCheckRect = Ui.Rect("InputCheck", canvas, 0, -300, 1000, 120);
        Ui.Text("Texte", inputCheckRect, "Appuie sur Espace pour démarrer !", 0, 0, 1000, 120);
        RunnerInputCheck inputCheck = inputCheckRect.gameObject.AddComponent<RunnerInputCheck>();
        inputCheckRect.gameObject.SetActive(false);

        track.Set("_inputCheck", inputCheck)
            .Set("templateTile", templateTile)
            .Set("templateSpringTile", springTile)
            .Set("templateRingTile", ringTile)
            .Set("templateSpikeFloorTile", spikeFloorTile)
            .Set("templateOpponentTile", opponentTile)
            .Set("templateGapTile", gapTile)
            .Set("templateChaosSpearTile", chaosSpearTile)
            .Set("temlateFallingStarTile", fallingStarTile)
            .Set("templateStarBreakingTile", starBreakingTile)
            .Set("templateHandBreakoutTile", handBreakoutTile)
            .Set("ringCapsuleTile", ringCapsuleTile)
            .Set("templateBreakDownTile", breakDownTile)
            .Set("templateBouncingBall", bouncingBall)
            .Set("templateNinjaStar", ninjaStar)
            .Set("templateShootingStar", shootingStar)
            .Set("winnerPrize", winnerPrize)
            .Set("cameraFade", cameraFade)
            .Set("loseText", loseText)
            .Set("trainBack", trainBack)
            .Set("trainFront", trainFront)
            .Set("tileColor1", new Color(0.55f, 0.8f, 1f, 1f))
            .Set("tileColor2", new Color(0.35f, 0.55f, 0.85f, 1f))
            .Set("destoyPoint", destroyPoint)
            .Set("placeholderBackground", placeholderBackground)
            .Set("backgroundLayer1", backgroundLayer1)
            .Set("backgroundLayer2", backgroundLayer2)
            .Set("backgroundBlackout", backgroundBlackout)
            .Set("_tilePoolTransform", tilePool)
            .Set("_player", player)
            .Set("projectilesRoot", projectiles);
    }

    /// <summary>
    /// The main scene's DreamGear shell: RunnerGameManager with its database, camera, texts and an
    /// animator whose clips end in the manager's animation events.
    /// </summary>
    public static void BuildDreamGearShell(Transform parent)
    {
        CanvasGroup shell = Ui.Group("DreamGear", parent);
        GameObject shellObject = shell.gameObject;
        Ui.Colour("Ecran", shell.transform, new Color(0.05f, 0.05f, 0.15f, 1f));
        Ui.Text("Titre", shell.transform, "DreamGear", 0, 460, 800, 80);
        TextMeshProUGUI playerName = Ui.Text("NomJoueur", shell.transform, "", 0, 400, 800, 60);
        TextMeshProUGUI levelIdText = Ui.Text("IDNiveau", shell.transform, "", 0, -480, 800, 60);
        Camera renderCamera = Child("RenderCamera", shell.transform).gameObject.AddComponent<Camera>();

        Animator animator = shellObject.AddComponent<Animator>();
        animator.HostDeclareClip(null, 1f, "BootAnimationFinished");
        animator.HostDeclareClip("PlayerWon", 1f, "WinAnimationFinished");
        animator.HostDeclareClip("Hide", 1f, "OnDreamGearHidden");
        animator.HostDeclareClip("Try Again", 1f, "RestartLevel");
        shellObject.AddComponent<DreamGearShellClips>().Set("shell", shell);

        RunnerGameManager manager = shellObject.AddComponent<RunnerGameManager>();
        manager.Set("levelsDB", LoadLevelsDB())
            .Set("renderCamera", renderCamera)
            .Set("levelIDText", levelIdText)
            .Set("animator", animator)
            .Set("playerName", playerName);
        manager.minigameMusic = new AudioClip("dreamgear", 60);
        manager.minigameMusicAddress = "dreamgear";
        manager.dreamGearStartSfx = new AudioClip("DreamGear_Start");
    }

    /// <summary>
    /// The "Environments/Final_Push" environment: a backdrop rect with its "Characters" group and
    /// FinalPushManager, which therefore hears the runner's results only while this room is loaded.
    /// </summary>
    public static GameObject BuildFinalPushEnvironmentPrefab()
    {
        return EngineHost.BuildPrefab("Final_Push", root =>
        {
            RectTransform rect = (RectTransform)root.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(1920, 1080);
            root.AddComponent<Image>().sprite = new Sprite("fond_final_push");
            Ui.Group("Characters", root.transform);
            RectTransform managerRect = Ui.Rect("FinalPushManager", root.transform, 0, 0, 1920, 1080);
            TextMeshProUGUI levelName = Ui.Text("NiveauDebug", managerRect, "", 0, -480, 800, 60);
            managerRect.gameObject.AddComponent<FinalPushManager>()
                .Set("_runnerLevelsDB", LoadLevelsDB())
                .Set("debugLevelNameText", levelName);
        });
    }

    /// <summary>
    /// The RunnerLevelsDB asset: its serialized fields as Data/RunnerLevels.json holds them.
    /// </summary>
    public static RunnerLevelsDB LoadLevelsDB()
    {
        string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "RunnerLevels.json"));
        RunnerLevelsDB db = JsonUtility.FromJson<RunnerLevelsDB>(json);
        db.name = "RunnerLevelsDB";
        return db;
    }

    /// <summary>
    /// The RunnerWorkbench scene: the level editor with its controls, the grid roots, the tile type
    /// preview and a runner game to play the level in.
    /// </summary>
    public static void BuildWorkbenchScene()
    {
        new GameObject("EventManager").AddComponent<EventManager>();
        new GameObject("Main Camera").AddComponent<Camera>();
        RectTransform canvas = Ui.Rect("Canvas", null, 0, 0, 1920, 1080);
        canvas.gameObject.AddComponent<Canvas>();
        Toggle editMode = Toggle("ModeEdition", canvas, "Mode édition (décocher pour jouer le niveau)", 0, 500);
        editMode.isOn = true;

        RectTransform editorUI = Ui.Rect("EditeurUI", canvas, 0, 0, 1920, 1080);
        TMP_Dropdown levelSelect = Dropdown("ChoixNiveau", editorUI, "Niveau", -400, 400);
        TMP_InputField levelName = InputField("NomNiveau", editorUI, "Nom", -400, 300);
        TMP_InputField speed = InputField("Vitesse", editorUI, "Vitesse", -400, 200);
        TMP_InputField ringsToWin = InputField("AnneauxPourGagner", editorUI, "Anneaux pour gagner", -400, 100);
        TMP_Dropdown tileType = Dropdown("TypeCase", editorUI, "Type de case", -400, 0);
        tileType.Set("m_Value", (int)TileType.Safe1); // saved on the type the editor starts with
        TextMeshProUGUI dbIdText = Ui.Text("DBID", editorUI, "", 700, 400);
        TextMeshProUGUI rowsText = Ui.Text("Rangees", editorUI, "", 700, 340);
        TextMeshProUGUI timeEstText = Ui.Text("TempsEstime", editorUI, "", 700, 280);
        Button addRow = Ui.Button("AjouterRangee", editorUI, "Ajouter une rangée", 700, 100);
        Button removeRow = Ui.Button("RetirerRangee", editorUI, "Retirer une rangée", 700, 0);
        Button addLane = Ui.Button("AjouterVoie", editorUI, "Ajouter une voie", 700, -100);
        Button removeLane = Ui.Button("RetirerVoie", editorUI, "Retirer une voie", 700, -200);
        Button save = Ui.Button("Enregistrer", editorUI, "Enregistrer", 500, -400);
        Button saveAsNew = Ui.Button("EnregistrerNouveau", editorUI, "Enregistrer comme nouveau", 900, -400);

        RectTransform gameUI = Ui.Rect("JeuUI", canvas, 0, 0, 1920, 1080);
        Ui.Text("Apercu", gameUI, "Aperçu du niveau", 0, 420);

        // The level grid (its tiles take clicks), the tile type preview and the runner game to play in.
        RunnerLevelEditor editor = new GameObject("RunnerLevelEditor").AddComponent<RunnerLevelEditor>();

        Transform levelRoot = new GameObject("Level").transform;
        Transform levelTileRoot = Child("Tiles", levelRoot);
        Transform levelProjectileRoot = Child("Projectiles", levelRoot);
        Transform tileTypePreview = new GameObject("TileTypePreview").transform;
        tileTypePreview.localPosition = new Vector3(-8, 4, 0);
        GameObject runnerGame = new GameObject("RunnerGame");
        BuildRunnerGame(runnerGame);

        // Wired in the scene file: the level editor's own methods, with the control as argument
        // where the method takes it.
        levelSelect.onValueChanged.HostAddPersistentListener(editor, "LevelSelectDropdownChanged", levelSelect);
        tileType.onValueChanged.HostAddPersistentListener(editor, "TileDropdownChanged", tileType);
        addRow.onClick.HostAddPersistentListener(editor, "AddRow");
        removeRow.onClick.HostAddPersistentListener(editor, "RemoveRow");
        addLane.onClick.HostAddPersistentListener(editor, "AddLane");
        removeLane.onClick.HostAddPersistentListener(editor, "RemoveLane");

        editor.Set("levelsDB", LoadLevelsDB())
            .Set("editMode", editMode)
            .Set("editorUI", editorUI.gameObject)
            .Set("levelName", levelName)
            .Set("speed", speed)
            .Set("ringsToWin", ringsToWin)
            .Set("tileTypeDropDown", tileType)
            .Set("levelSelectDropDown", levelSelect)
            .Set("dbIdText", dbIdText)
            .Set("rowsText", rowsText)
            .Set("timeEstText", timeEstText)
            .Set("saveBtn", save)
            .Set("saveAsNewBtn", saveAsNew)
            .Set("gameUI", gameUI.gameObject)
            .Set("levelRoot", levelRoot)
            .Set("levelTileRoot", levelTileRoot)
            .Set("levelProjectileRoot", levelProjectileRoot)
            .Set("tileTypePreview", tileTypePreview)
            .Set("runnerGameRoot", runnerGame)
            .Set("runnerGameTrack", runnerGame.GetComponentInChildren<TrackManager>())
            .Set("tileColor1", new Color(0.55f, 0.8f, 1f, 1f))
            .Set("tileColor2", new Color(0.35f, 0.55f, 0.85f, 1f));
    }

    /// <summary>
    /// The runner line of the screen: the player's lane (1 = the lane x = 0), height, rings of rings
    /// to win and whether it lives; null when no track shows.
    /// </summary>
    public static string RunnerStatusLine()
    {
        TrackManager track = UnityEngine.Object.FindObjectOfType<TrackManager>();
        if (track == null)
        {
            return null;
        }

        // The DreamGear shows its track through its shell; once its Hide clip has played, it shows nothing.
        RunnerGameManager shell = RunnerGameManager.Instance;
        if (shell != null && shell.gameObject.activeInHierarchy && shell.GetComponent<CanvasGroup>().alpha <= 0
            && Field<TrackManager>(shell, "runnerGameController") == track)
        {
            return null;
        }

        Player.PlayerState state = Field<Player>(track, "_player").GetPlayerState();
        Vector2 playerCartPos = Field<Vector2>(track, "playerCartPos");
        int ringsToWin = Field<int>(track, "ringsToWin");
        return string.Format(CultureInfo.InvariantCulture, "Coureur : voie {0}, hauteur {1:0.0}, anneaux {2}/{3}, {4}",
            Mathf.RoundToInt(-playerCartPos.x) + 1, state.verticalPos, state.rings, ringsToWin,
            state.isDead ? "mort" : "en vie");
    }

    /// <summary>
    /// Clicks the level editor's tile at that row and lane; with shift, holds Shift down as it
    /// clicks, which places the selected projectile on the tile.
    /// </summary>
    public static void ClickEditorTile(int row, int lane, bool shift = false)
    {
        EditorTile target = null;
        // A replaced tile lingers until the end of its frame; its replacement comes later among the children.
        foreach (EditorTile tile in UnityEngine.Object.FindObjectsOfType<EditorTile>())
        {
            if (tile.Row == row && tile.Lane == lane)
            {
                target = tile;
            }
        }
        if (target == null)
        {
            Debug.LogWarning($"Pas de case {row}, {lane} dans l'éditeur.");
            return;
        }

        if (shift)
        {
            Input.HostSetKey(KeyCode.LeftShift, true);
            EngineHost.Step();
        }
        target.GetComponent<Button>().onClick.Invoke();
        if (shift)
        {
            Input.HostSetKey(KeyCode.LeftShift, false);
            EngineHost.Step();
        }
    }

    // ------------------------------------------------------------------ building blocks

    private static Transform Child(string name, Transform parent)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent, false);
        return child;
    }

    private static SpriteRenderer Sprite(string name, Transform parent, string sprite)
    {
        SpriteRenderer renderer = Child(name, parent).gameObject.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite == null ? null : new Sprite(sprite);
        return renderer;
    }

    private static T TileTemplate<T>(string name, Transform parent, float colliderSize) where T : Tile
    {
        Transform tileTransform = Child(name, parent);
        SpriteRenderer tileRenderer = tileTransform.gameObject.AddComponent<SpriteRenderer>();
        tileRenderer.sprite = new Sprite("case");
        tileTransform.gameObject.AddComponent<IsometricTransform>();
        T tile = tileTransform.gameObject.AddComponent<T>();
        tile.Set("tileRenderer", tileRenderer);
        tile.colliderSize = colliderSize;
        return tile;
    }

    private static T ProjectileTemplate<T>(string name, Transform parent, ProjectileType type, float additionalSpeed, float launchDelay) where T : Projectile
    {
        Transform projectileTransform = Child(name, parent);
        projectileTransform.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite(name);
        projectileTransform.gameObject.AddComponent<IsometricTransform>();
        return projectileTransform.gameObject.AddComponent<T>()
            .Set("projectileType", type)
            .Set("additionalSpeed", additionalSpeed)
            .Set("launchDelay", launchDelay);
    }

    private static Toggle Toggle(string name, Transform parent, string label, float x, float y)
    {
        Image backing = Ui.Image(name, parent, "case_a_cocher", x, y, 800, 60);
        Ui.Text("Texte", backing.transform, label, 0, 0, 800, 60);
        return backing.gameObject.AddComponent<Toggle>();
    }

    private static TMP_InputField InputField(string name, Transform parent, string label, float x, float y)
    {
        Ui.Text("Etiquette" + name, parent, label + " :", x - 400, y, 300, 60);
        return Ui.Image(name, parent, "champ", x, y, 400, 60).gameObject.AddComponent<TMP_InputField>();
    }

    private static TMP_Dropdown Dropdown(string name, Transform parent, string label, float x, float y)
    {
        Ui.Text("Etiquette" + name, parent, label + " :", x - 400, y, 300, 60);
        return Ui.Image(name, parent, "liste", x, y, 400, 60).gameObject.AddComponent<TMP_Dropdown>();
    }

    /// <summary>A field of the object's own class, private ones included, as the screen (and the tests) read it.</summary>
    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }
}
