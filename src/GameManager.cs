/*
 * Coordinates top-level game flow by tracking three flags (in conversation, story paused, overlay
 * screen active), which CanAdvanceStory combines and which EventManager messages, screen loads,
 * minigames and conversation transitions keep rewriting, so the last writer wins. Addressable
 * screen prefabs are loaded by key, instantiated under one root and swapped one at a time.
 * Minigames and final-push levels hand control back through _cachedKnot: the knot stored when a
 * conversation ends or a minigame starts is the one ResumeConversationFromMinigame jumps to.
 * GetState captures player name, environment name, conversation flag and shake values, and
 * LoadState restores all but the name. Several methods dereference currentEnvironment without a
 * null check, so SetEnvironment must have run before them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Ink.Runtime;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
    #region Singleton

    /// <summary>
    /// Assigned in Awake, so Instance is null until a GameManager has awoken, and a later Awake
    /// replaces an earlier one.
    /// </summary>
    private static GameManager _instance;

    public static GameManager Instance => _instance;

    #endregion

    [field: SerializeField] public bool inConversation { get; private set; }
    [field: SerializeField] public bool isStoryProgressionPaused { get; private set; }
    [field: SerializeField] public bool isAScreenActive { get; private set; }

    #region Addressable Screens
    
    [SerializeField] private Transform asyncScreensRoot;
    /// <summary>
    /// Handle of the screen currently shown; UnloadActiveScreen releases it before destroying the
    /// screen.
    /// </summary>
    private AsyncOperationHandle<GameObject> activeScreenHandle;

    #endregion 
    
    public EnvironmentView currentEnvironment;

    #region Persistent UI

    [HeaderAttribute("Persistent UI")]
    [SerializeField] private CanvasGroup HUD;

    #endregion

    #region State variables
    
    [Serializable]
    public class GameState
    {
        public string playerName;
        public string environment;
        public ScreenShakeData screenShakeData;
        public bool inConversation;
    }
    
    [Serializable]
    public struct ScreenShakeData
    {
        public float shakeDecay;
        public float shakeIntensity;
    }

    public class GameStateSnapshot
    {
        public string environment;
        public bool inConversation;
        public string currentStoryLine;
    }

    /// <summary>
    /// Continuation knot written by EndConversation, StartMinigame and StartFinalPushMinigame and
    /// read by ResumeConversationFromMinigame.
    /// </summary>
    private string _cachedKnot;

    #endregion
    
    private void Awake()
    {
        _instance = this;
        // With automatic simulation off, physics only advances when some code calls
        // Physics.Simulate.
        Physics.autoSimulation = false;
    }

    private void Start()
    {
        StoryManager.Instance.StartStory();
    }

    private void OnEnable()
    {
        EventManager.StartListening("ScreenOverlayUpdate", OnScreenOverlayUpdate);
        EventManager.StartListening("PauseStoryProgression", OnPauseStoryUpdate);
        EventManager.StartListening("QuitApplication", OnQuitApplicationEvent);
    }

    private void OnDisable()
    {
        EventManager.StopListening("ScreenOverlayUpdate", OnScreenOverlayUpdate);
        EventManager.StopListening("PauseStoryProgression", OnPauseStoryUpdate);
        EventManager.StopListening("QuitApplication", OnQuitApplicationEvent);
    }

    /// <summary>
    /// The screen load finishes later, so ClearStage and the dialog reset run before the title
    /// screen appears; OnScreenLoaded then ends the conversation and unloads the environment.
    /// </summary>
    public void QuitToTitle()
    {
        EventManager.TriggerEvent("QuitToTitle");
        MoveToScreen("TitleScreen");
        var diagView = DialogView.Instance;
        if (diagView)
        {
            diagView.ResetState();
        }

        StageManager.Instance.ClearStage();
    }
    
    private void OnQuitApplicationEvent(Dictionary<string, object> message)
    {
        QuitApplication();
    }

    public void QuitApplication()
    {
        Application.Quit();
    }
    
    /// <summary>
    /// The casts throw if a key holds a non-bool; when both keys are present only isScreenActive is
    /// read.
    /// </summary>
    private void OnScreenOverlayUpdate(Dictionary<string, object> message)
    {
        if (message.ContainsKey("isScreenActive"))
        {
            isAScreenActive = (bool)message["isScreenActive"];
            isStoryProgressionPaused = (bool)message["isScreenActive"];
        }
        else if (message.ContainsKey("isPauseScreenActive"))
        {
            // A pause overlay sets only the screen flag, so it blocks advancing without touching
            // the paused flag.
            isAScreenActive = (bool)message["isPauseScreenActive"];
        }
    }
    
    private void OnPauseStoryUpdate(Dictionary<string, object> message)
    {
        if (message.ContainsKey("pauseStoryProgression"))
        {
            isStoryProgressionPaused = (bool)message["pauseStoryProgression"];
        }
    }

    /// <summary>
    /// Example: paused false and a screen active gives false; both flags must be clear to advance.
    /// </summary>
    public bool CanAdvanceStory()
    {
        return !isStoryProgressionPaused && !isAScreenActive;
    }

    public void StartNewGame()
    {
        inConversation = false;
        isStoryProgressionPaused = false;
        // Passing decay 0 means the decay is also overwritten, since only negative decay is
        // skipped.
        ScreenShake(0.0f, 0.0f);
        StageManager.Instance.ClearStageForNewGame();
        StoryManager.Instance.story.ResetState();

        var diagView = DialogView.Instance;
        if (diagView)
        {
            diagView.ResetState();
        }

        EventManager.TriggerEvent("MoveToEnvironment",
            new Dictionary<string, object> { { "DestinationKey", "Name_Entry" }, { "GoToTopKnot", true } });
    }

    public void MoveToScreen(string screenKey)
    {
        // Each call starts its own load; if two overlap, whichever completes last is the screen
        // left shown.
        Addressables.LoadAssetAsync<GameObject>("Screens/" + screenKey).Completed += OnScreenLoaded;
    }

    private void OnScreenLoaded(AsyncOperationHandle<GameObject> obj)
    {
        switch (obj.Status)
        {
            case AsyncOperationStatus.Succeeded:
                if (obj.Result != null)
                {
                    // Must run before the new handle is stored, or the freshly loaded handle would
                    // be the one released.
                    UnloadActiveScreen();
                    Instantiate(obj.Result, asyncScreensRoot);
                    activeScreenHandle = obj;
                    // Set after UnloadActiveScreen, which clears this flag when it removes the old
                    // screen.
                    isStoryProgressionPaused = true;
                    
                    EndConversation();
                    currentEnvironment.UnloadCurrentEnvironment();
                }

                break;

            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load screen");
                break;

            default:
                Debug.LogWarning("Tried to load addressable screen, but nothing happened?");
                break;
        }
    }

    public void UnloadActiveScreen()
    {
        // Only the first child is removed, and nothing happens when the root is empty.
        if (asyncScreensRoot.childCount > 0)
        {
            // The screen is a plain Instantiate copy, so the handle it was loaded through is released.
            if (activeScreenHandle.IsValid())
            {
                Addressables.Release(activeScreenHandle);
            }
            Destroy(asyncScreensRoot.GetChild(0).gameObject);
            isStoryProgressionPaused = false;
        }
    }

    #region Native game state changes

    /// <summary>
    /// The default empty string overwrites _cachedKnot, so ending without a knot discards any
    /// stored continuation.
    /// </summary>
    public void EndConversation(string parameters = "")
    {
        Debug.Log("End conversation");
        DialogView.Instance.Close();
        StageManager.Instance.ToggleStage(false, 0.0f);
        _cachedKnot = parameters;
        inConversation = false;
    }

    public void StartMinigame(int levelID, string continuationKnot)
    {
        isStoryProgressionPaused = true;
        _cachedKnot = continuationKnot;
        RunnerGameManager.Instance.BootGame(levelID);
        inConversation = false;
    }

    public void StartFinalPushMinigameWithDelay(int levelId, string continuationKnot, float waitDuration)
    {
        StartCoroutine(DelayedFinalPushMinigame(levelId, continuationKnot, waitDuration));
    }

    /// <summary>
    /// Click input stays off through the wait, so the dialog cannot be advanced before the level
    /// starts.
    /// </summary>
    private IEnumerator DelayedFinalPushMinigame(int levelId, string continuationKnot, float waitDuration)
    {
        DialogView.Instance.ToggleClickInput(false);
        yield return new WaitForSeconds(waitDuration);
        StartFinalPushMinigame(levelId, continuationKnot);
    }
    
    public void StartFinalPushMinigame(int levelId, string continuationKnot)
    {
        isStoryProgressionPaused = true;
        // EndConversation is what stores continuationKnot for the later resume.
        EndConversation(continuationKnot);
        EventManager.TriggerEvent("StartFinalPushLevel",
            new Dictionary<string, object> { { "levelID", levelId } });
        inConversation = false;
    }

    public void ResumeConversationFromMinigame(bool playerWon)
    {
        isStoryProgressionPaused = false;
        inConversation = true;

        // The win result reaches the story as the string "True" or "False".
        StoryManager.Instance.GoToKnot(_cachedKnot, playerWon.ToString());
    }

    public void StartingConversation()
    {
        currentEnvironment.ToggleCharacters(false);
        currentEnvironment.ToggleUI(false);

        StageManager.Instance.ToggleStage(true, 0.25f);
        inConversation = true;
    }

    public void EndingConversation()
    {
        currentEnvironment.ToggleCharacters(true);
        currentEnvironment.ToggleUI(true);
        inConversation = false;
    }

    #endregion
    public void SetEnvironment(EnvironmentView envIn)
    {
        currentEnvironment = envIn;
    }

    public EnvironmentView GetEnvironment()
    {
        return currentEnvironment;
    }

    /// <summary>
    /// Returns the last slash-separated part, trimmed; example "Areas/Forest " gives "Forest". A
    /// key without slashes is returned whole, and a null environment gives "".
    /// </summary>
    public string GetEnvironmentName()
    {
        var envKey = "";
        if (currentEnvironment != null)
        {
            var keyParts = currentEnvironment.GetEnvironmentKey()
                .Split("/");
            envKey = keyParts[^1].Trim();
        }

        return envKey;
    }

    /// <summary>
    /// A negative decay, the default, leaves decay unchanged; ScreenShake(2) changes only the
    /// intensity.
    /// </summary>
    public void ScreenShake(float intensity, float decay = -1)
    {
        if (decay >= 0.0f)currentEnvironment.screenShake.shake_decay = decay;
        currentEnvironment.screenShake.shake_intensity = intensity;
    }

    public void ToggleHUD(bool flag, float fadeDuration = 0.0f)
    {
        if (fadeDuration > 0.0f)
        {
            // During a fade the interactable and raycast flags change only on completion, so a
            // fading-in HUD stays unclickable and a fading-out one stays clickable until the tween
            // ends.
            HUD.DOFade(flag ? 1.0f : 0.0f, fadeDuration).OnComplete(() =>
            {
                HUD.interactable = flag;
                HUD.blocksRaycasts = flag;
            });
        }
        else
        {
            HUD.alpha = flag ? 1.0f : 0.0f;
            HUD.interactable = flag;
            HUD.blocksRaycasts = flag;
        }
    }

    public void ToggleHUDInteractable(bool flag)
    {
        HUD.interactable = flag;
    }

    #region LoadState helpers
    
    public GameState GetState()
    {
        return new GameState
        {
            playerName = StoryManager.Instance.GetPlayerName(),
            inConversation = inConversation,
            environment = GetEnvironmentName(),
            screenShakeData = new ScreenShakeData()
            {
                shakeDecay = currentEnvironment.screenShake.shake_decay,
                shakeIntensity = currentEnvironment.screenShake.shake_intensity
            },
        };
    }
    
    public void LoadState(GameState state)
    {
        // GoToTopKnot false asks the environment move not to restart at the top knot, and the
        // saved conversation flag travels with it.
        EventManager.TriggerEvent("MoveToEnvironment",
            new Dictionary<string, object> { { "DestinationKey", state.environment }, { "GoToTopKnot", false }, {"InConversation", state.inConversation} });

        if (!state.inConversation)
        {
            EndConversation();
        }

        isStoryProgressionPaused = false;
        ScreenShake(state.screenShakeData.shakeIntensity, state.screenShakeData.shakeDecay);
    }

    public GameStateSnapshot GetCurrentStateSnapshot()
    {
        return new GameStateSnapshot
        {
            inConversation = inConversation,
            environment = GetEnvironmentName(),
            currentStoryLine = StoryManager.Instance.story.currentText
        };
    }

    public bool IsStateSnapshotUpToDate(GameStateSnapshot stateIn)
    {
        // String equality compares by value, so a snapshot is current while environment,
        // conversation flag and current story text all match.
        return stateIn.inConversation == inConversation &&
               stateIn.environment == GetEnvironmentName() &&
               stateIn.currentStoryLine == StoryManager.Instance.story.currentText;
    }

    #endregion
    
}
