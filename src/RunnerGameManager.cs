using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using TMPro;

public class RunnerGameManager : MonoBehaviour
{
    [Header("Database")]
    [SerializeField] private RunnerLevelsDB levelsDB;

    [Header("Runtime Hookups")]
    [SerializeField] private Camera renderCamera;          // to bind the loaded Canvas
    [SerializeField] private TextMeshProUGUI levelIDText;  // debug
    [SerializeField] private Animator animator;
    [SerializeField] private TextMeshProUGUI playerName;

    // singleton
    private static RunnerGameManager _instance; 
    public static RunnerGameManager Instance { get { return _instance; } }

    // internal
    private AsyncOperationHandle<GameObject> RunnerGameAsynchOperationHandle;
    private GameObject runnerGameRoot;       // instantiated prefab
    private TrackManager runnerGameController;
    private RunnerLevelData _readyLevelData;
    private int _loadedLevelID;

    [Header("DreamGear Music/SFX")]
    [SerializeField] public AudioClip minigameMusic;
    [SerializeField] public string minigameMusicAddress;
    [SerializeField] public AudioClip dreamGearStartSfx;

    // ---------------------- Lifecycle -------------------------------

    private void Awake()
    {
        // A second manager destroys itself, and the first one stays the Instance.
        if (_instance != null)
            Destroy(gameObject);
        else
            _instance = this;
    }

    void OnEnable() 
    {
        EventManager.StartListening("MinigameFinished", OnFinishGame);
    }

    void OnDisable() 
    {
        EventManager.StopListening("MinigameFinished", OnFinishGame);
    }

    void Start() 
    {
        // Deactivating here also runs OnDisable, so "MinigameFinished" is only handled while the
        // shell is shown by BootGame.
        gameObject.SetActive(false);
    }

    // ---------------------- External API ----------------------------

    /// <summary>
    /// Loads the Runner addressable and boots a specific level.
    /// </summary>
    /// <param name="levelID">-1 = debug/invalid</param>
    public void BootGame(int levelID = -1)
    {
        UpdatePlayerName();
        // When the prefab is already loaded with this level, it is reused: the level is reset and
        // the "Try Again" trigger fires. A different level turns the loaded game off and loads
        // fresh.
        if (runnerGameRoot != null && levelID == _loadedLevelID)
        {
            runnerGameController.ResetGameToEmpty();
            animator.SetTrigger("Try Again");
            return;
        }
        TurnOffGame();
        _loadedLevelID = levelID;

        // Show our UI shell while loading
        gameObject.SetActive(true);

        AudioManager.Instance.StopMusic(1f);
        AudioManager.Instance.PlaySFX(dreamGearStartSfx);

        // Load level data
        _readyLevelData = levelsDB.GetlevelByID(levelID);
        if (_readyLevelData != null)
        {
            // The non-breaking space keeps the French colon on the same line as its label.
            levelIDText.text = "ID niveau debug\u00A0: " + _readyLevelData.name;
        }
        else
        {
            levelIDText.text = "ID niveau debug\u00A0: nul";
        }

        // Kick off addressables load
        RunnerGameAsynchOperationHandle =
            Addressables.LoadAssetAsync<GameObject>("RunnerGame");
        RunnerGameAsynchOperationHandle.Completed += RunnerGameLoaded;
    }

    /// <summary>
    /// Stops everything and hides the UI.
    /// </summary>
    public void TurnOffGame()
    {
        // If nothing was instantiated, there is no instance to destroy or handle to release.
        if (runnerGameRoot == null) return;

        Destroy(runnerGameRoot);
        // The handle is released only after the instance made from its Result is destroyed.
        Addressables.Release(RunnerGameAsynchOperationHandle);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called when boot animation is done, so we can start music and level
    /// </summary>
    public void BootAnimationFinished()
    {
        AudioManager.Instance.PlayPreloadedMusic(
                      minigameMusic,
                      minigameMusicAddress,
                      0f);

        // The saved speed applies only while playing. OnFinishGame sets timeScale back to 1 so the
        // end animations run at normal speed.
        Time.timeScale = PlayerPrefs.GetFloat("MinigameSpeed", 1f);

        // This reads _readyLevelData, which only a fresh load sets and which is cleared once the
        // level starts. With no level data (an unknown ID) the track plays its built-in level.
        if (_readyLevelData != null && _readyLevelData.databaseID == 5)
        {
            StartCoroutine(StartLevelWhenInputReady());
        }
        else
        {
            runnerGameController.StartLevel(_readyLevelData, false, true);
            // Cleared so a finished level's data is not reused.
            _readyLevelData = null;
        }
    }

    /// <summary>
    /// For level 5, which has an input check step.
    /// </summary>
    IEnumerator StartLevelWhenInputReady() 
    {
        runnerGameController.InputReadyCheck.gameObject.SetActive(true);
        yield return StartCoroutine(runnerGameController.InputReadyCheck.WaitForInputCheck());
        runnerGameController.StartLevel(_readyLevelData, false, false);
        _readyLevelData = null;
    }

    /// <summary>
    /// Called when the win animation is done to turn off DreamGear.
    /// </summary>
    public void WinAnimationFinished() 
    {
        GameManager.Instance.ResumeConversationFromMinigame(true);
        TurnOffGame();
    }

    public void RestartLevel() 
    {
        Time.timeScale = PlayerPrefs.GetFloat("MinigameSpeed", 1f);
        runnerGameController.RestartLevel();
    }

    // ---------------------- Internals -------------------------------

    private void RunnerGameLoaded(AsyncOperationHandle<GameObject> obj) 
    {
        switch (obj.Status) 
        {
            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load runner game");
                // TurnOffGame needs a root, so the failed load is released and the shell hidden here.
                Addressables.Release(obj);
                gameObject.SetActive(false);
                break;

            case AsyncOperationStatus.Succeeded:
                // A null result leaves runnerGameRoot null, so the next BootGame starts a fresh
                // load.
                if (obj.Result != null)
                {
                    // instantiate prefab
                    runnerGameRoot = Instantiate(obj.Result);

                    // fetch the TrackManager in children
                    runnerGameController = runnerGameRoot.GetComponentInChildren<TrackManager>();
                    // Init reads _readyLevelData, so BootGame must assign it before this callback
                    // runs.
                    runnerGameController.Init(_readyLevelData, false);

                    // inject our camera into the prefab's Canvas
                    Canvas runnerCanvas = runnerGameRoot.GetComponentInChildren<Canvas>();
                    // The Canvas is optional; without one, no camera is bound.
                    if (runnerCanvas != null)
                        runnerCanvas.worldCamera = renderCamera;
                }
                break;

            default:
                Debug.LogWarning("Tried to load addressable runner game, but nothing happened?");
                break;
        }
    }   

    private void OnFinishGame(Dictionary<string, object> message) 
    {
        Time.timeScale = 1;
        // The message must hold a bool under "playerWon", or the lookup or the cast throws.
        if ((bool)message["playerWon"]) 
        {
            animator.SetTrigger("PlayerWon");
            EventManager.TriggerEvent(
                                "RunnerSFX",
                                new Dictionary<string, object>        
                                    { { "name", "Emerald" } });
        }
        else
        {
            animator.SetTrigger("Hide");
            // After a loss the story resumes at once. After a win it waits for
            // WinAnimationFinished.
            GameManager.Instance.ResumeConversationFromMinigame(false);
        }
    }

    private void UpdatePlayerName() 
    {   
        string storyPlayerName = StoryManager.Instance.GetPlayerName();
        string particle = "de\u00A0";
        // A name starting with a vowel takes "d’" with no space. Any other name takes "de" and a
        // non-breaking space, so the two never wrap apart.
        if (StoryManager.Instance.HasPlayerNameStartingVowel())
        {
            particle = "d’";
        }
        playerName.text = particle + storyPlayerName;
    }

    public void OnDreamGearHidden() 
    {
        runnerGameController.ResetGameToEmpty();
    }

    // ---------------------- Debug -------------------------------

    public void OnWin() 
    {
        // The level is stopped first so it cannot report its own result on top of the forced one.
        runnerGameController.StopLevel();
        Dictionary<string, object> message = new()
        {
            { "playerWon", true }
        };
        OnFinishGame(message);
    }

    public void OnLose() 
    {
        runnerGameController.StopLevel();
        Dictionary<string, object> message = new()
        {
            { "playerWon", false }
        };
        OnFinishGame(message);
    }
}
