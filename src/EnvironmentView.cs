/*
 * Loads the current location backdrop as an Addressables prefab when a "MoveToEnvironment" event
 * arrives, swaps it in under this object, and keeps its key and handle so the next switch can
 * release it. Wide backdrops can be panned sideways with two arrow buttons, whose visibility
 * UpdatePanningBounds recomputes after each load and each pan. A "DoEstablishingShot" event plays
 * a timed DOTween intro that pans across the room and pops a tinted title in and out, pausing
 * story progression through events until it ends. Loading, panning and the intro all work on
 * fullEnvironment, which must be set by the inspector or by a load before panning or the intro
 * run.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using DG.Tweening;
using System.Linq;

public class EnvironmentView : MonoBehaviour
{
    [Header("Groups")]
    [SerializeField] private CanvasGroup characters;
    [SerializeField] private CanvasGroup sceneUI;
    
    [Header("View Panning")]
    [SerializeField] private Button panLeft;
    [SerializeField] private Button panRight;
    /// <summary>
    /// Root of the backdrop being panned; each load replaces it, and null means no backdrop, which
    /// hides both arrows.
    /// </summary>
    [SerializeField] private RectTransform fullEnvironment;
    [SerializeField] private RectTransform frameRect;
    /// <summary>
    /// Pixels the backdrop may be pushed past each frame edge: the left limit is -frameBleed and
    /// the right limit is -width + frame width + frameBleed.
    /// </summary>
    [SerializeField] private float frameBleed = 30;
    /// <summary>
    /// Share of the frame width moved per button press; with 0.9 and a 1000-wide frame one press
    /// moves 900.
    /// </summary>
    [SerializeField] private float maxPanPercent = 0.9f;
    /// <summary>
    /// A pan that crosses this position stops on it, so the resting view can always be reached
    /// again.
    /// </summary>
    private float originalPanX;
    
    [Header("References")]
    public ScreenShake screenShake;

    /// <summary>
    /// Full "Environments/..." address of the shown backdrop, empty when none; used to skip reloads
    /// and to name the story knot.
    /// </summary>
    private string environmentKey = "";
    /// <summary>
    /// Kept so UnloadCurrentEnvironment can release the loaded prefab.
    /// </summary>
    private AsyncOperationHandle<GameObject> environmentHandle;

    [Header("UI")]
    [SerializeField] private TextMeshProUGUI roomNameText;
    [SerializeField] private GameObject roomNameRoot;
    /// <summary>
    /// Second comma field of the title, passed to the two color lookups.
    /// </summary>
    private string roomNameColorId;
    /// <summary>
    /// The starting position is recorded only when a backdrop is already assigned; otherwise
    /// originalPanX stays 0.
    /// </summary>
    void Awake()
    {
        if (fullEnvironment != null)
        {
            UpdatePanningBounds();
            originalPanX = fullEnvironment.anchoredPosition.x;
        }
    }

    private void OnEnable()
    {
        EventManager.StartListening("MoveToEnvironment", OnMoveToEnvironment);
        EventManager.StartListening("DoEstablishingShot", DoEstablishingShot);
    }

    private void OnDisable()
    {
        EventManager.StopListening("MoveToEnvironment", OnMoveToEnvironment);
        EventManager.StopListening("DoEstablishingShot", DoEstablishingShot);
    }

    /// <summary>
    /// Clicks are disabled first and turned back on either by the early return below or, in
    /// conversation mode, once the new backdrop is in place.
    /// </summary>
    private void OnMoveToEnvironment(Dictionary<string, object> message)
    {
        DialogView.Instance.ToggleClickInput(false);
        
        // Asking for the location already shown skips the loading screen and reload entirely.
        // The stored key carries the "Environments/" prefix, so the request is compared with it.
        if ("Environments/" + (string)message["DestinationKey"] == environmentKey)
        {
            // Let dialogue progress
            DialogView.Instance.ToggleClickInput(true);
            return;
        }
        
        // Both flags default to true when the message omits them.
        bool goToTopKnot = true;
        if (message.ContainsKey("GoToTopKnot"))
        {
            goToTopKnot = (bool)message["GoToTopKnot"];
        }

        bool inConversation = true;
        if (message.ContainsKey("InConversation"))
        {
            inConversation = (bool)message["InConversation"];
        }
        
        // Fade to Black and Load
        EventManager.TriggerEvent("ShowLoadingScreen");
        
        string destination = "Environments/" + (string)message["DestinationKey"];
        // The lambda captures destination and both flags so the completion callback receives them.
        Addressables.LoadAssetAsync<GameObject>(destination).Completed += (AsyncOperationHandle<GameObject> operation) => { OnEnvironmentLoaded(operation, destination, goToTopKnot, inConversation); };
    }

    private void OnEnvironmentLoaded(AsyncOperationHandle<GameObject> handleToCheck, string assetKey, bool goToTopKnot, bool inConversation)
    {
        if (handleToCheck.Status == AsyncOperationStatus.Succeeded) 
        {
            StartCoroutine(SwitchEnvironmentsCoroutine(handleToCheck, assetKey, goToTopKnot, inConversation));
        }
        else
        {
            // Only logs here; the loading screen is not hidden on this path.
            Debug.LogError("Failed to load " + assetKey);
        }
    }

    private IEnumerator SwitchEnvironmentsCoroutine(AsyncOperationHandle<GameObject> handleToCheck, string assetKey, bool goToTopKnot, bool inConversation)
    {
        // Ignore Clicks
        StageManager.Instance.ToggleStage(true, 0);
        // The old backdrop is unloaded before fullEnvironment is reassigned, because
        // UnloadCurrentEnvironment destroys whatever fullEnvironment points at.
        GameManager.Instance.UnloadActiveScreen();
        
        // Remove any old environments
        UnloadCurrentEnvironment();
        GameObject environment = Object.Instantiate(handleToCheck.Result, transform);
        // First sibling is drawn first, so the backdrop sits behind this view's other children.
        environment.transform.SetAsFirstSibling();
        environmentKey = assetKey;
        environmentHandle = handleToCheck;
        // The prefab needs a child named "Characters" with a CanvasGroup; if Find returns null,
        // the GetComponent call throws.
        characters = environment.transform.Find("Characters").GetComponent<CanvasGroup>();
        fullEnvironment = environment.transform as RectTransform;
        
        UpdatePanningBounds();
        
        // Unveil
        EventManager.TriggerEvent("HideLoadingScreen");

        if (goToTopKnot) // for debuggin
        {
            // The knot name is the key without its prefix, so "Environments/X" jumps to knot "X".
            StoryManager.Instance.GoToKnot(environmentKey.Replace("Environments/", ""));
            ToggleCharacters(false, 0);
        }

        // In conversation the characters stay hidden and clicks return; otherwise the stage is
        // lowered and the characters shown at once.
        if (inConversation)
        {
            ToggleCharacters(false, 0);
            DialogView.Instance.ToggleClickInput(true);
        }
        else
        {
            StageManager.Instance.ToggleStage(false, 0);
            ToggleCharacters(true, 0);
        }
        // Nothing is awaited, so the whole switch happens in the frame the load completes.
        yield break;
    }

    /// <summary>
    /// A title "Name,Id" splits into display text and color id, and tokens after the second are
    /// ignored; with no comma the id is "0", which matches no listed car and gives the fallback
    /// colors.
    /// </summary>
    private void DoEstablishingShot(Dictionary<string, object> message)
    {
        string titleMessage = (string)message["Title"];
        string[] titleTokens = titleMessage.Split(",");
        if (titleTokens.Length >= 2)
        {
            roomNameText.text = titleTokens[0];
            roomNameColorId = titleTokens[1];
        }
        else
        {
            roomNameText.text = titleMessage;
            roomNameColorId = "0";
        }
        // Word wrapping is off so the title stays on one line.
        roomNameText.enableWordWrapping = false;
        StartCoroutine(IntroAnimationCoroutine());
    }

    private IEnumerator IntroAnimationCoroutine()
    {
        // Pause Story
        EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object>() { { "pauseStoryProgression", true }});
        StageManager.Instance.ToggleStage(true, 0);
        
        // Pan Setup
        float panLeftX = -frameBleed;
        // Same two limits that PanLeft and PanRight clamp to.
        float panRightX = -fullEnvironment.rect.width + frameRect.rect.width + frameBleed;
        float startX = fullEnvironment.anchoredPosition.x;
        float targetX = startX;
        float animationLength = 3;
        float leftPanDistance = Mathf.Abs(targetX - panLeftX);
        float rightPanDistance = Mathf.Abs(targetX - panRightX);
        float minimumPanDistanceThreshold = 400;
        // The view jumps to the farther limit if it lies over 400 pixels away, then eases back to
        // the start over 5 seconds. Width 3000, frame 1000, bleed 30 gives limits -30 and -1970;
        // starting at -500, left is 470 and right 1470, so it jumps to -1970. Starting at -1000
        // both are 970, neither branch runs and there is no pan.
        if (leftPanDistance > rightPanDistance && leftPanDistance > minimumPanDistanceThreshold)
        {
            // Now the start point is too far to the right, start to the left.
            targetX = panLeftX;
        }
        else if (rightPanDistance > leftPanDistance && rightPanDistance > minimumPanDistanceThreshold)
        {
            // Now the start point is too far to the left, start to the right.
            targetX = panRightX;
        }
        fullEnvironment.anchoredPosition = new Vector2(targetX, fullEnvironment.anchoredPosition.y);

        sceneUI.interactable = false;
        sceneUI.alpha = 0;
        GameManager.Instance.ToggleHUD(false, 0);
        Sequence s = DOTween.Sequence();
        // Without a jump the sequence holds one second and the fade from black shortens to 2
        // seconds.
        if (Mathf.Approximately(startX, targetX))
        {
            s.AppendInterval(1);
            animationLength = 2;
        }
        else
        {
            s.Insert(0, fullEnvironment
                .DOAnchorPosX(startX, 5).SetEase(Ease.OutQuad));
        }
        
        List<Transform> starText = new List<Transform>();
        List<Transform> backingText = new List<Transform>();
        roomNameRoot.SetActive(true);
        Color darkColor = GetDarkRoomTitleColor(roomNameColorId);
        Color lightColor = GetLightRoomTitleColor(roomNameColorId);
        // Children are sorted by case-insensitive name: "dark" or "light" tints their Image,
        // "star" or "circle" pop in one by one, "backing" pops in together; one name can match
        // both a tint and a group.
        foreach (Transform child in roomNameRoot.transform)
        {
            string lowerName = child.name.ToLower();
            if (lowerName.Contains("dark"))
            {
                child.gameObject.GetComponent<Image>().color = darkColor;
            }
            else if (lowerName.Contains("light"))
            {
                child.gameObject.GetComponent<Image>().color = lightColor;
            }

            if (lowerName.Contains("star") || lowerName.Contains("circle"))
            {
                starText.Add(child); 
            }
            else if (lowerName.Contains("backing"))
            {
                backingText.Add(child);
            }
        }
        starText = starText.OrderBy(x => x.GetSiblingIndex()).ThenBy(x => x.localPosition.x).ToList();
        float introStarTotalDuration = 1;
        for (int i = 0; i < starText.Count; i++)
        {
            starText[i].localScale = Vector3.zero;
            // Stars are staggered across one second from 2.5 s; with 4 stars they start at 2.5,
            // 2.75, 3.0 and 3.25.
            s.Insert(2.5f + introStarTotalDuration / starText.Count * i, starText[i].DOScale(1, 0.25f).SetEase(Ease.OutBack));
        }
        for (int i = 0; i < backingText.Count; i++)
        {
            backingText[i].localScale = Vector3.zero;
            s.Insert(3, backingText[i].DOScale(1, 0.25f).SetEase(Ease.OutBack));
        }
        // The title fades in at 3.5 s and out at 7 s, and the shapes shrink at 7.25 s, so the
        // title part ends at 7.65 s, later than the 5-second pan.
        s.Insert(2.5f + introStarTotalDuration, roomNameText.DOFade(1, 0.5f).From(0));
        s.Insert(7f, roomNameText.DOFade(0, 0.25f));

        for (int i = 0; i < backingText.Count; i++)
        {
            backingText[i].localScale = Vector3.zero;
            s.Insert(7.25f, backingText[i].DOScale(0, 0.25f).SetEase(Ease.OutBack));
        }
        for (int i = 0; i < starText.Count; i++)
        {
            starText[i].localScale = Vector3.zero;
            s.Insert(7.25f, starText[i].DOScale(0, 0.4f).SetEase(Ease.InBack));
        }

        StageManager.Instance.ToggleLetterBox(true, 0f);
        // The fade from black runs alongside the sequence rather than before it.
        StageManager.Instance.FadeFromBlackOnly(animationLength);

        // After the sequence the title is hidden and the dialog fades in; only then do letterbox,
        // HUD and story progression come back.
        yield return s.Play().WaitForCompletion();
        roomNameRoot.SetActive(false);
        DialogView.Instance.FadeIn(0.2f, 
            delegate
            {
                StageManager.Instance.ToggleLetterBox(false, 0.5f);
                GameManager.Instance.ToggleHUD(true, 0.5f);
                StoryManager.Instance.DelayedContinue(0.5f);
                EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object>() { { "pauseStoryProgression", false }});
            });
    }
    
    //Call this on the Pan Left Button
    public void PanLeft()
    {
        // Moving left raises x toward -frameBleed: at -1500 with a 1000 frame the target is -600,
        // then clamped to -30.
        float leftEdgeX = -frameBleed;
        float targetX = fullEnvironment.anchoredPosition.x + frameRect.rect.width * maxPanPercent;
        if (targetX > leftEdgeX)
        {
            targetX = leftEdgeX;
        }

        // Crossing the starting position from below stops on it: from -1500 with originalPanX
        // -1000, the target becomes -1000.
        if (fullEnvironment.anchoredPosition.x < originalPanX && targetX > originalPanX)
        {
            targetX = originalPanX;
        }
        DoPan(targetX);
    }

    //Call this on the Pan Right Button
    public void PanRight()
    {
        // Moving right lowers x toward the right limit, mirroring PanLeft.
        float rightEdgeX = -fullEnvironment.rect.width + frameRect.rect.width + frameBleed;
        float targetX = fullEnvironment.anchoredPosition.x - frameRect.rect.width * maxPanPercent;
        if (targetX < rightEdgeX)
        {
            targetX = rightEdgeX;
        }
        if (fullEnvironment.anchoredPosition.x > originalPanX && targetX < originalPanX)
        {
            targetX = originalPanX;
        }
        DoPan(targetX);
    }
    void DoPan(float targetX)
    {
        // Scene UI is hidden for the pan and faded back in by OnPanComplete.
        ToggleUI(false);
        float panSpeed = 0.0004f;
        // Duration is 0.0004 s per pixel between the absolute positions, so 900 pixels takes 0.36
        // s.
        float distance = Mathf.Abs(Mathf.Abs(targetX) - Mathf.Abs(fullEnvironment.anchoredPosition.x));
        fullEnvironment.DOAnchorPosX(targetX, distance * panSpeed).SetEase(Ease.InOutQuad).OnComplete(OnPanComplete);
    }

    void OnPanComplete()
    {
        // Arrows are rechecked for the new position before the UI returns.
        UpdatePanningBounds();
        ToggleUI(true);
    }

    void UpdatePanningBounds()
    {
        float disableThreshold = 50; //The amount of pixels near the edge it must be set to display the arrows.
        if (fullEnvironment == null) // use to hide the arrows at the beginning when we have no background
        {
            panLeft.gameObject.SetActive(false);
            panRight.gameObject.SetActive(false);
            return;
        }
        //Hide the arrows if they are not needed based on the image's size
        if (fullEnvironment.rect.width / fullEnvironment.rect.height < 1.8f)
        {
            panLeft.gameObject.SetActive(false);
            panRight.gameObject.SetActive(false);
        }
        else
        {
            // An arrow shows only when over 50 pixels remain before that limit; with bleed 30 the
            // left arrow needs x below -80.
            panLeft.gameObject.SetActive(fullEnvironment.anchoredPosition.x < -frameBleed - disableThreshold);
            panRight.gameObject.SetActive(fullEnvironment.anchoredPosition.x > -fullEnvironment.rect.width + frameRect.rect.width + frameBleed + disableThreshold);
        }
    }
    
    public void UnloadCurrentEnvironment()
    {
        if (fullEnvironment != null)
        {
            // Clearing the key lets a later request for the same location load again.
            environmentKey = "";
            // The backdrop was copied with Instantiate, so the handle it was loaded through is
            // released and the copy destroyed; the runner game is always turned off with it.
            if (environmentHandle.IsValid())
            {
                Addressables.Release(environmentHandle);
            }
            Object.Destroy(fullEnvironment.gameObject);
            RunnerGameManager.Instance.TurnOffGame();
        }
    }

    /// <summary>
    /// Does nothing without a characters group; interactable changes at once even while the alpha
    /// fades, and a zero duration sets alpha directly.
    /// </summary>
    public void ToggleCharacters(bool flag, float fadeDuration = 0.3f)
    {
        if (characters == null) return;

        characters.interactable = flag;
        if (fadeDuration > 0)
        {
            characters.DOFade(flag ? 1 : 0, fadeDuration);
        }
        else
        {
            characters.alpha = (flag ? 1.0f : 0.0f);
        }
    }

    public void ToggleUI(bool flag)
    {
        sceneUI.interactable = flag;
        // The fade always lasts 0.3 s while interactable changes immediately.
        sceneUI.DOFade(flag ? 1 : 0, 0.3f);
    }

    public string GetEnvironmentKey()
    {
        // Returns the key with its "Environments/" prefix, or empty when nothing is loaded.
        return environmentKey;
    }

    /// <summary>
    /// Returns the dark tint for the five listed car names; any other id, including the "0"
    /// default, gets the fallback color.
    /// </summary>
    private Color GetDarkRoomTitleColor(string roomname)
    {
        if (roomname == "Saloon Car")
        {
           return new Color(0.8396226f, 0.2545685f, 0.1148541f, 1);
        }
        else if (roomname == "Library Car")
        {
           return new Color(0.4811321f, 0.4783368f, 0.2519135f, 1);
        }
        else if (roomname == "Casino Car")
        {
           return new Color(0.8113208f, 0f, 0.4588161f, 1);
        }
        else if (roomname == "Lounge Car")
        {
           return new Color(0.6415094f, 0.09051973f, 0f, 1);
        }
        else if (roomname == "Conductor Car")
        {
           return new Color(16f/255f, 37f/255f, 42f/255f, 1);
        }
        return new Color(155f/255f, 138f/255f, 90f/255f, 1);
    }
    
    /// <summary>
    /// Light counterpart of GetDarkRoomTitleColor, with the same names and a fallback for any other
    /// id.
    /// </summary>
    private Color GetLightRoomTitleColor(string roomname)
    {
        if (roomname == "Saloon Car")
        {
            return new Color(0.9245283f, 0.7411949f, 0.6148986f, 1);
        }
        else if (roomname == "Library Car")
        {
            return new Color(0.8679245f, 0.8502642f, 0.6427554f, 1);
        }
        else if (roomname == "Casino Car")
        {
            return new Color(0.8867924f, 0.748754f, 0.8126778f, 1);
        }
        else if (roomname == "Lounge Car")
        {
            return new Color(0.8773585f, 0.7532311f, 0.7076807f, 1);
        }
        else if (roomname == "Conductor Car")
        {
            return new Color(0.8032296f, 0.9150943f, 0.7294856f, 1);
        }
        return new Color(221f/255f, 213f/255f, 175f/255f, 1);
    }
}
