using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using TMPro;

//this class holds a reference to the various props, like the game and the canvas, in the minigame scene AND main scene.
// initializes them all
//maintains and communicates with the CURRENT minigame.. just calling methods on it..
public class FinalPushManager: MonoBehaviour
{
    [SerializeField] private RunnerLevelsDB _runnerLevelsDB;
    [SerializeField] private TextMeshProUGUI debugLevelNameText;
    private AsyncOperationHandle<GameObject> RunnerGameAsynchOperationHandle;
    private GameObject runnerGameRoot;
    private TrackManager runnerGameController;
    private RunnerLevelData _readyLevelData;

    private bool initialized;

    private void OnEnable()
    {
        EventManager.StartListening("InitFinalPushMinigame", InkInitFinalPush);
        EventManager.StartListening("StartFinalPushLevel", StartLevel);
        EventManager.StartListening("MinigameFinished", OnFinishGame);
        EventManager.StartListening("SetTrainChaseStartEnd", SetTrainLevelValues);
        EventManager.StartListening("KickflipTrain", KickflipTrain);
        
        EventManager.StartListening("UnloadFinalPushMinigame", UnloadGame);
    }
    
    private void OnDisable()
    {
        EventManager.StopListening("InitFinalPushMinigame", InkInitFinalPush);
        EventManager.StopListening("StartFinalPushLevel", StartLevel);
        EventManager.StopListening("MinigameFinished", OnFinishGame);
        EventManager.StopListening("SetTrainChaseStartEnd", SetTrainLevelValues);
        EventManager.StopListening("KickflipTrain", KickflipTrain);

        EventManager.StopListening("UnloadFinalPushMinigame", UnloadGame);
    }

    private void OnDestroy()
    {
        UnloadGame(null);
    }

    private void InkInitFinalPush(Dictionary<string, object> message)
    {
        int levelID = (int)message["levelID"];
        RunnerLevelData data = _runnerLevelsDB.GetlevelByID(levelID);
        Init(data);
    }
    
    private void StartLevel(Dictionary<string, object> message)
    {
        int levelID = (int)message["levelID"];
        RunnerLevelData data = _runnerLevelsDB.GetlevelByID(levelID);
        debugLevelNameText.text = "Niveau\u00A0: " + data.name;
        // The first start only loads the game; TrackManager.Init receives the level, so StartLevel
        // is not called on it here.
        if (initialized == false)
        {
            Init(data);
            return;
        }
        
        runnerGameController.StartLevel(data, true, true);
        
        // The speed setting applies only to later starts; a win resets the time scale to 1.
        Time.timeScale = PlayerPrefs.GetFloat("MinigameSpeed", 1);
    }

    private void SetTrainLevelValues(Dictionary<string, object> message)
    {
        // Assumes the runner game has finished loading; before that runnerGameController is null.
        runnerGameController.trainBack.gameObject.SetActive(true);
        runnerGameController.trainBack.SetStartEnd((float)message["start"], (float)message["end"]);
    }
    
    private void KickflipTrain(Dictionary<string, object> message)
    {
        StartCoroutine(KickflipTrainCoroutine());
    }

    private IEnumerator KickflipTrainCoroutine()
    {
        GameManager.Instance.EndConversation("");
        // Wait two seconds after the conversation ends before the kickflip, then resume the story
        // once it finishes.
        yield return new WaitForSeconds(2);
        yield return StartCoroutine( runnerGameController.KickflipTrainCoroutine() );
        StoryManager.Instance.Continue();
    }

    private void Init(RunnerLevelData levelData)
    {
        GameManager.Instance.ToggleHUD(false, 0);
        // Kept only until the load completes, then handed to TrackManager.Init and cleared.
        _readyLevelData = levelData;
        
        RunnerGameAsynchOperationHandle = Addressables.LoadAssetAsync<GameObject>("RunnerGame");
        RunnerGameAsynchOperationHandle.Completed +=  RunnerGameLoaded;
    }
    
    
    private void RunnerGameLoaded(AsyncOperationHandle<GameObject> obj) 
    {

        switch (obj.Status) { 
            case AsyncOperationStatus.Succeeded:
                if (obj.Result != null )
                {
                    //we unload on destroy of the GameObject.. so instance is fine :)
                    runnerGameRoot =  Instantiate(obj.Result);
                    // Fixed world offset for the runner game in the shared scene.
                    runnerGameRoot.transform.position = new Vector3(-15.01f, 0.14f,0);
                    runnerGameController = runnerGameRoot.GetComponentInChildren<TrackManager>();
                    runnerGameController.Init(_readyLevelData, true);
                    _readyLevelData = null;
                    
                    //link the canvas to the scene's camera :)
                    Canvas canvas = runnerGameRoot.GetComponentInChildren<Canvas>();
            
                    if (canvas != null)
                    {
                        // World-space canvases in the loaded prefab need the scene camera to
                        // render and take input.
                        canvas.worldCamera = GetComponentInParent<Canvas>().worldCamera;
                    }
                    
                    // The story continues only after the fade, and initialized is set only on
                    // success, so a failed load lets the next StartLevel try again.
                    StageManager.Instance.FadeFromBlack(1, delegate { StoryManager.Instance.Continue(); });
                    initialized = true;
                }
                break;
            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load runner game");
                break;
            default:
                Debug.LogWarning("Tried to load addressable runner game, but nothing happened?");
                break;
        }
    }
    // Triggered events when the player wins or loses.
    private void OnFinishGame(Dictionary<string, object> message)
    {
        bool playerWon = (bool)message["playerWon"];

        if (playerWon)
        {
            Time.timeScale = 1;
            
            // Once we reach the end of the game.
            GameManager.Instance.ResumeConversationFromMinigame(playerWon);
        }
        else
        {
            // A loss replays the level in place without reloading the prefab.
            runnerGameController.RestartFinalPushLevel();
        }
    }

    private void UnloadGame(Dictionary<string, object> message)
    {
        // Runs from OnDestroy with null message and possibly no root yet; the handle check avoids
        // releasing a handle that was never loaded. The next start loads the game again.
        Destroy(runnerGameRoot);
        initialized = false;
        
        //don't want to release a non valid handle.. :)
        if (RunnerGameAsynchOperationHandle.IsValid())
        {
            Addressables.Release(RunnerGameAsynchOperationHandle); // release controls unloading the AA resource, but won't destroy GameObjects
        }
    }

    public void OnWin()
    {
        // Clears and stops the track before reporting the win so nothing keeps running once the
        // conversation resumes.
        runnerGameController.ResetGameToEmpty();
        runnerGameController.StopLevel();
        OnFinishGame(new Dictionary<string, object>() { { "playerWon", true } });
    }
}
