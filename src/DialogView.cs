/*
 * Drives the conversation box for an Ink story. StoryManager pushes lines through UpdateDialog,
 * which opens and fades the view in if needed, sets the name tag and text, and runs a typewriter
 * coroutine; a click or Space then either skips that animation or continues the story. When the
 * story offers choices, ShowChoices builds one button per Ink choice, unless a Prepare call set an
 * awaiting flag beforehand, in which case it loads a bespoke screen through Addressables and
 * places it beside the choice list. Each loaded screen keeps its load handle, so its Hide or Close
 * method can destroy the instance and release the asset. GetState and LoadState snapshot and
 * restore the flags, speaker and text, so a loaded game redraws the same line and choices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Awake stores the single scene instance, so Instance is null for any caller that runs before this
/// object has awoken.
/// </summary>
public class DialogView : MonoBehaviour
{
    /// <summary>
    /// Serializable snapshot that GetState fills and LoadState reads back. It holds the four
    /// bespoke-screen flags plus the bespoke and text fields; awaitingNameEntry is not among them.
    /// </summary>
    [Serializable]
    public class DialogState
    {
        public bool awaitingTooManyChoices;
        public bool awaitingArcadeChoices;
        public bool awaitingWhoDunnitChoices;
        public bool awaitingLibraryChoices;
        public bool isShowingBespokeChoices;
        /// <summary>
        /// Raw speaker id as passed to UpdateDialog, not the label shown in the name tag, so a
        /// reload maps it to a label again.
        /// </summary>
        public string currentSpeaker;
        public string currentDialog;
    }
    
    private static DialogView _instance;
    public static DialogView Instance => _instance;
    
    /// <summary>
    /// Last values given to UpdateDialog, read by GetState. ClearDialog empties currentDialog but
    /// leaves currentSpeaker as it was.
    /// </summary>
    private string currentDialog = ""; 
    private string currentSpeaker = "";
    
    /// <summary>
    /// Covers the whole box. Its interactable flag is the single gate that Update also checks
    /// before letting Space continue.
    /// </summary>
    [Header("UI Elements")]
    [SerializeField] private Button fullscreenSkipButton;

    /// <summary>
    /// Alpha target of FadeIn and FadeOut.
    /// </summary>
    [SerializeField] private CanvasGroup canvasGroup;
    /// <summary>
    /// Shown only when the speaker id is the one mapped to the player's own name.
    /// </summary>
    [SerializeField] private GameObject mcPortrait;
    
    [Header("Name Tag")] 
    [SerializeField] private GameObject nameTagRoot;
    [SerializeField] private TextMeshProUGUI nameTagText;
    
    [Header("Choices")]
    [SerializeField] private VerticalLayoutGroup choicesRoot;
    /// <summary>
    /// Parent of the regular choice list. ShowChoices turns it on only once it creates at least one
    /// button.
    /// </summary>
    [SerializeField] private CanvasGroup choicesCanvasGroup;
    [SerializeField] private Sprite inventoryChoiceSprite;
    /// <summary>
    /// Chat screen used while awaitingTooManyChoices is set. It is shown by ShowChoices and hidden
    /// by ClearChoices.
    /// </summary>
    [SerializeField] private TooManyChoices tooManyChoicesView;
    
    [Header("Dialog")]
    [SerializeField] private TextMeshProUGUI mainText; 
    /// <summary>
    /// Reveals mainText over time. Skip ends the reveal early, which lets the WriteText coroutine
    /// finish.
    /// </summary>
    [SerializeField] private DialogTextAnimator textAnimator;
    /// <summary>
    /// Only shown once text has finished writing and click input is enabled.
    /// </summary>
    [SerializeField] private GameObject nextArrow;
    [Header("Prefabs and templates")]
    [SerializeField] private DialogChoiceButton choicePrefab;
    
    // Settings
    private bool textAnimating = false;
    /// <summary>
    /// Set when the player skips an animation and reset when WriteText finishes.
    /// </summary>
    private bool skipCalled = false;
    /// <summary>
    /// Read from PlayerPrefs on enable and on pref updates. When false, WriteText shows the whole
    /// line at once.
    /// </summary>
    private bool textAnimationEnabled = true;
    
    // Chatting in the arcade
    private bool awaitingTooManyChoices = false;

    // Playing in the arcade
    private bool awaitingArcadeChoices = false;
    /// <summary>
    /// Kept so HideArcadeScreenChoices can release the loaded asset after destroying its instance.
    /// </summary>
    private AsyncOperationHandle<GameObject> ArcadeScreenAsynchOperationHandle;
    /// <summary>
    /// Non-null while the arcade screen exists. ShowArcadeScreenChoices checks it to avoid loading
    /// the screen a second time.
    /// </summary>
    private GameObject arcadeScreenChoices;

    // Naming the Diner
    private bool awaitingNameEntry = false;
    /// <summary>
    /// Checked with IsValid in CloseNameEntry, because a never-assigned handle has nothing to
    /// release.
    /// </summary>
    private AsyncOperationHandle<GameObject> NameInputScreenAsynchOperationHandle;
    /// <summary>
    /// Non-null while the name screen exists. ShowNameEntryScreen then focuses it instead of
    /// loading it again.
    /// </summary>
    private GameObject nameInputScreen;
    
    // Who Dunnit?
    private bool awaitingWhoDunnitChoices = false;
    /// <summary>
    /// Released only after the fade-out in HideWhoDunnitScreenChoices completes.
    /// </summary>
    private AsyncOperationHandle<GameObject> WhoDunnitScreenAsynchOperationHandle;
    /// <summary>
    /// Non-null while the who-dunnit screen exists. It guards against a second load.
    /// </summary>
    private GameObject whoDunnitScreenChoices;
    
    // Library
    private bool awaitingLibraryChoices = false;
    /// <summary>
    /// Also read by ShowLibraryMapScreenChoices to detect a load that is still in progress.
    /// </summary>
    private AsyncOperationHandle<GameObject> LibraryMapScreenAsynchOperationHandle;
    /// <summary>
    /// Non-null while the library map exists. ResetAndClearChoices only hides it when it is set.
    /// </summary>
    private GameObject libraryMapScreenChoices;

    // Mixed choices - when the player is in a bespoke choices screen that also shows regular choices
    private bool isShowingBespokeChoices = false;
    
    /// <summary>
    /// Runs ClearChoices before first use so that any children left under choicesRoot in the scene
    /// are destroyed, and the chat view and choice group start hidden.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        ClearChoices();
    }

    /// <summary>
    /// Start runs after Awake, so Instance is already set when the view deactivates itself. It
    /// stays hidden until Open activates it.
    /// </summary>
    private void Start()
    {
        fullscreenSkipButton.onClick.AddListener(OnClickContinue);
        gameObject.SetActive(false);
    }
    
    // Message System
    private void OnEnable()
    {
        // The listener exists only while enabled, so the pref is re-read here to catch changes
        // made while the view was hidden.
        EventManager.StartListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
        // The default of 1 means animation is on when the key has never been saved.
        textAnimationEnabled = PlayerPrefs.GetInt("TextAnimation", 1) > 0;
    }
    
    private void OnDisable()
    {
        EventManager.StopListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }
    
    /// <summary>
    /// Ignores messages without PlayerPrefKey. The cast assumes the value is a string, and any key
    /// other than TextAnimation is ignored.
    /// </summary>
    private void OnPlayerPrefUpdated(Dictionary<string, object> message)
    {
        if (!message.ContainsKey("PlayerPrefKey"))
        {
            return;
        }

        if ((string)message["PlayerPrefKey"] == "TextAnimation")
        {
            textAnimationEnabled = PlayerPrefs.GetInt("TextAnimation", 1) > 0;
        }
    }
    
    /// <summary>
    /// Opens the view if hidden, without a completion callback, and hides the continue controls.
    /// The else-if order sets precedence when several flags are set: chat, arcade, name entry,
    /// who-dunnit, library, then regular Ink choices. Only the first flag found is acted on.
    /// </summary>
    public void ShowChoices()
    {
        Open();
        
        // Default to clearing choices and bypassing all the auto-continue stuff
        ClearChoices();
        fullscreenSkipButton.gameObject.SetActive(false);
        nextArrow.SetActive(false);
        
        if (awaitingTooManyChoices)
        {
            isShowingBespokeChoices = true;
            // tooManyChoicesView invokes this callback, which clears isShowingBespokeChoices.
            tooManyChoicesView.ShowChoices(() => isShowingBespokeChoices = false);
        }
        else if (awaitingArcadeChoices)
        {
            ShowArcadeScreenChoices();
        }
        else if (awaitingNameEntry)
        {
            ShowNameEntryScreen();
        }
        else if (awaitingWhoDunnitChoices)
        {
            ShowWhoDunnitScreenChoices();
        }
        else if (awaitingLibraryChoices)
        {
            ShowLibraryMapScreenChoices();
        }
        else
        {
            // Display normal choices
            choicesCanvasGroup.gameObject.SetActive(false);
            // Because the group is switched on only inside the loop, it stays hidden when the
            // story has no current choices.
            foreach (Ink.Runtime.Choice choice in StoryManager.Instance.story.currentChoices)
            {
                choicesCanvasGroup.gameObject.SetActive(true);
                
                // A choice containing this marker opens the inventory first. The Ink choice is
                // taken only when InventoryScreen invokes the callback, and the marker text stays
                // in the button label because only Trim is applied.
                if (choice.text.Contains(">>>>InventoryChoice"))
                {
                    CreateChoiceView(choice.text.Trim(), delegate
                    {
                        InventoryScreen.Instance.Open(false, () => OnClickChoiceButton(choice));
                    });
                }
                else
                {
                    // The foreach variable is a fresh variable on each pass, so every lambda
                    // captures its own choice rather than the last one.
                    CreateChoiceView(choice.text.Trim(), () => OnClickChoiceButton(choice));
                }
            }
        }
    }

    /// <summary>
    /// Only removes choices; nothing is rebuilt here.
    /// </summary>
    public void RefreshView()
    {
        ClearChoices();
    }
    
    /// <summary>
    /// The empty speaker hides the name tag, so this opens the box with no name and no text.
    /// </summary>
    public void OpenEmptyDialog()
    {
        UpdateDialog("");
    }
    
    /// <summary>
    /// Returns without choosing when the story currently offers no choices. choice.index is the
    /// position of this choice in currentChoices.
    /// </summary>
    void OnClickChoiceButton(Ink.Runtime.Choice choice)
    {
        if (StoryManager.Instance.story.currentChoices.Count == 0)
        {
            return;
        }
        StoryManager.Instance.story.ChooseChoiceIndex(choice.index);
        StoryManager.Instance.Continue();
    }

    /// <summary>
    /// While text is animating, a click always skips, even when CanAdvanceStory would be false.
    /// Once the text is done, a click continues the story only if GameManager allows it.
    /// </summary>
    void OnClickContinue()
    {
        if (!textAnimating && !GameManager.Instance.CanAdvanceStory())
        {
            return;
        }
        
        if (!textAnimating) //Check if dialog is currently writing out text
        {
            StoryManager.Instance.Continue();
        }
        else //Skip text animation
        {
            skipCalled = true;
            textAnimator.Skip();
        }
    }

    /// <summary>
    /// Because Update reads interactable, passing false blocks both clicks and Space.
    /// </summary>
    public void ToggleClickInput(bool flag)
    {
        fullscreenSkipButton.interactable = flag;
        nextArrow.gameObject.SetActive(flag);
    }

    /// <summary>
    /// Space needs CanAdvanceStory even to skip an animation, unlike a click, which reaches
    /// OnClickContinue directly.
    /// </summary>
    void Update()
    {
        //Only allow spacebar to activate used text box or if choices are displayed
        if (fullscreenSkipButton.interactable && Input.GetKeyUp(KeyCode.Space) && GameManager.Instance.CanAdvanceStory())
        {
            OnClickContinue();
        }
    }
    
    // Message actions
    public void UpdateDialog(string text)
    {
        UpdateDialog("", text);
    }

    /// <summary>
    /// Choices are cleared first. The line is written right away when the view is active, or after
    /// Open's fade-in completes when it is not. The speaker and text fields are stored immediately,
    /// so GetState called during a fade already returns the new line.
    /// </summary>
    public void UpdateDialog(string speaker, string text)
    {
        // If the DialogView is inactive (likely closing/opening a new conversation), triggering
        // a new dialogue entry will first open it before displaying the new dialogue, which
        // also clears choices.
        ClearChoices();
        if (!gameObject.activeSelf)
        {
            // Local function capturing speaker and text, run by FadeIn's completion after click
            // input has been re-enabled.
            void OnComplete()
            {
                OnDialogReadyToUpdate(speaker, text);
                StartCoroutine(WriteText());
            }
            Open(OnComplete);
        }
        else
        {
            OnDialogReadyToUpdate(speaker, text);
            StartCoroutine(WriteText());
        }

        currentSpeaker = speaker;
        currentDialog = text;
    }

    /// <summary>
    /// Picks the name-tag label from the speaker id. For example, "Arm" shows "Bras", an unlisted
    /// id shows itself, and an empty id or "namelessmc" (in any case) hides the tag. Both
    /// apostrophe forms of the wife's id map to the same label.
    /// </summary>
    void OnDialogReadyToUpdate(string speaker, string text)
    {
        //Check name tag
        if (string.IsNullOrEmpty(speaker) || speaker.ToLower() == "namelessmc")
        {
            nameTagRoot.SetActive(false);
        }
        else
        {
            nameTagRoot.SetActive(true);
            if (speaker == "Barry")
            {
                nameTagText.text = StoryManager.Instance.GetPlayerName();
            } 
            else if (speaker == "Conductor")
            {
                nameTagText.text = "Chef de bord";
            }
            else if (speaker == "Arm")
            {
                nameTagText.text = "Bras";
            } 
            else if (speaker == "Conductor’s Wife" || speaker == "Conductor's Wife")
            {
                nameTagText.text = "Femme du chef de bord";
            } 
            else if (speaker == "Everyone")
            {
                nameTagText.text = "Tout le monde";
            } 
            else
            {
                nameTagText.text = speaker;
            }
        }
        
        // Depends only on an exact id match and is independent of the tag label chosen above.
        mcPortrait.SetActive(speaker == "Barry");

        //Update text content
        fullscreenSkipButton.gameObject.SetActive(true);
        nextArrow.SetActive(false);

        // This speaker's text is wrapped in a TextMeshPro rich-text font tag; other speakers use
        // the default font.
        if (speaker == "Train")
        {
            mainText.text = $"<font=\"ShareTechMono-Regular SDF\">{text}</font>";
        }
        else
        {
            mainText.text = text;
        }
    }
    
    // Coroutines
    IEnumerator WriteText()
    {
        textAnimating = true;
        nextArrow.SetActive(false);
        
        if (textAnimationEnabled)
        { 
            yield return StartCoroutine(textAnimator.AnimateTextCoroutine());
        }

        textAnimating = false;
        skipCalled = false;
        nextArrow.SetActive(fullscreenSkipButton.interactable);
    }

    /// <summary>
    /// Parented under choicesRoot so the next ClearChoices destroys it.
    /// </summary>
    DialogChoiceButton CreateChoiceView(string text, UnityEngine.Events.UnityAction onClick)
    {
        DialogChoiceButton choiceButton = Instantiate(choicePrefab, choicesRoot.transform);
        choiceButton.Initialize(text, onClick);
        return choiceButton;
    }

    public void TestLog(string parameters="")
    {
        Debug.Log("TestLog printing with: " + parameters);
    }
    
    /// <summary>
    /// Destroy is deferred to the end of the frame, so removing children while iterating over the
    /// transform is fine. Buttons added later in the same frame are not touched.
    /// </summary>
    private void ClearChoices()
    {
        foreach (Transform t in choicesRoot.transform)
        {
            Destroy(t.gameObject);
        }

        // It's possible for this dialog view to get cleared by other things we're doing during a load state
        // ie: StoryManager.ClearView()
        if (tooManyChoicesView != null)
        {
            tooManyChoicesView.gameObject.SetActive(false);
        }

        // Assume that choice canvas group got clobbered when we wiped these things out
        if (choicesCanvasGroup != null)
        {
            choicesCanvasGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each Hide call is gated on its awaiting flag and its screen object because the Hide methods
    /// act on the stored screen object directly; a screen still loading has none. Name entry is
    /// also closed when only the screen object remains, since its flag is cleared on submit while
    /// the screen can still exist.
    /// </summary>
    private void ResetAndClearChoices()
    {
        ClearChoices();
        
        // Bespoke screens
        if (awaitingWhoDunnitChoices && whoDunnitScreenChoices != null)
        {
            HideWhoDunnitScreenChoices();
        }

        if (awaitingLibraryChoices && libraryMapScreenChoices != null)
        {
            HideLibraryMapScreenChoices();
        }

        if (awaitingArcadeChoices && arcadeScreenChoices != null)
        {
            HideArcadeScreenChoices();
        }

        if (awaitingNameEntry || nameInputScreen != null)
        {
            CloseNameEntry();
        }
    }
    
    /// <summary>
    /// Leaves currentSpeaker unchanged.
    /// </summary>
    void ClearDialog()
    {
        mainText.text = "";
        currentDialog = "";
        nameTagRoot.SetActive(false);
        nextArrow.SetActive(false);
        mcPortrait.SetActive(false);
    }

    #region Open/Close
    
    /// <summary>
    /// Does nothing when already active, and OnComplete is then never invoked. This is why
    /// UpdateDialog passes a callback only on its inactive branch. Activation re-runs OnEnable, so
    /// the text-animation pref is read fresh.
    /// </summary>
    void Open(Action OnComplete=null)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            ToggleClickInput(false);
            ClearDialog();
            // Paired with EndingConversation in Close. Both sit behind the activeSelf checks, so
            // each is called once per open and close.
            GameManager.Instance.StartingConversation();
            FadeIn(0.25f, () => OnComplete?.Invoke());
        }
    }

    /// <summary>
    /// Hides immediately with no fade. Deactivation triggers OnDisable, which removes the pref
    /// listener.
    /// </summary>
    public void Close()
    {
        if (gameObject.activeSelf)
        {
            GameManager.Instance.EndingConversation();
            ClearDialog();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Leaves the object active. With a positive duration, the characters fade for 0.25 s and then
    /// the box fades over the given duration; with 0, both vanish at once.
    /// </summary>
    public void FadeOut(float duration = 0.25f, bool clearDialog = true)
    {

        if (duration > 0)
        {
            ToggleClickInput(false);
            StageManager.Instance.FadeOutCharacters(0.25f, () => canvasGroup.DOFade(0, duration));
        }
        else
        {
            StageManager.Instance.FadeOutCharacters();
            canvasGroup.alpha = 0;
            ToggleClickInput(false);
        }

        if (clearDialog)
        {
            ClearDialog();
        }
    }

    /// <summary>
    /// Input stays off until the box has faded in and the characters have then faded in, so clicks
    /// cannot land mid-transition. From(0) resets alpha to 0 before fading to 1.
    /// </summary>
    public void FadeIn(float duration = 0.25f, Action onComplete = null)
    {
        ToggleClickInput(false);

        void OnCompleteAndReadyToContinue()
        {
            ToggleClickInput(true);
            onComplete?.Invoke();
        }

        if (duration > 0)
        {
            canvasGroup.DOFade(1, duration).From(0).OnComplete(
                () => StageManager.Instance.FadeInCharacters(0.25f, OnCompleteAndReadyToContinue)
            );
        }
        else
        {
            StageManager.Instance.FadeInCharacters(0f, OnCompleteAndReadyToContinue);
            canvasGroup.alpha = 1;
        }
    }

    #endregion

    #region TooManyChoices (Chat Arcade Game)
    
    /// <summary>
    /// Only sets a flag; the chat view appears at the next ShowChoices.
    /// </summary>
    public void PrepareForTooManyChoices() {
        awaitingTooManyChoices = true;
    }
    
    public void UnloadTooManyChoices() {
        awaitingTooManyChoices = false;
        isShowingBespokeChoices = false;
    }
    
    #endregion
    
    #region Arcade Choices
    
    public void PrepareForArcadeScreenChoices() {
        awaitingArcadeChoices = true;
    }
    /// <summary>
    /// Flags are cleared at once, but the instance is destroyed and its asset released only after
    /// the 0.3 s fade. DOKill stops a fade-in that is still running. The method requires
    /// arcadeScreenChoices to be set.
    /// </summary>
    public void HideArcadeScreenChoices() {
        awaitingArcadeChoices = false;
        isShowingBespokeChoices = false;
        CanvasGroup canvasGroup = arcadeScreenChoices.GetOrAddComponent<CanvasGroup>();
        canvasGroup.DOKill();
        canvasGroup.DOFade(0, 0.3f).SetEase(Ease.Linear).From(1).OnComplete(() =>
        {
            Destroy(arcadeScreenChoices);
            Addressables.Release(ArcadeScreenAsynchOperationHandle);
        });
    }
    /// <summary>
    /// Only an existing instance stops a new load here; a load still in progress does not.
    /// </summary>
    private void ShowArcadeScreenChoices()
    {
        // Avoid double-instantiation weirdness
        if (arcadeScreenChoices != null)
        {
            return;
        }
        
        ArcadeScreenAsynchOperationHandle = Addressables.LoadAssetAsync<GameObject>("ArcadeScreenChoices");
        ArcadeScreenAsynchOperationHandle.Completed += ArcadeScreenLoaded;
    }
    
    /// <summary>
    /// On success, the screen is placed just after choicesRoot among its siblings, so it draws
    /// above the choice list. A null result falls through the break without logging.
    /// </summary>
    private void ArcadeScreenLoaded(AsyncOperationHandle<GameObject> obj)
    {
        switch (obj.Status)
        {
            case AsyncOperationStatus.Succeeded:
                if (obj.Result != null)
                {
                    isShowingBespokeChoices = true;
                    
                    GameObject prefab = Instantiate(obj.Result, transform);
                    
                    // positioning
                    prefab.transform.SetSiblingIndex(choicesRoot.transform.GetSiblingIndex()+1);

                    arcadeScreenChoices = prefab;
                    
                    // Fade in
                    prefab.GetComponent<CanvasGroup>().DOFade(1, 0.3f).SetEase(Ease.Linear).From(0);
                    return;
                }
                break;
            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load arcade screen choices");
                break;
            default:
                Debug.LogWarning("Tried to load addressable arcade screen choices, but nothing happened?");
                break;
        }
    }
    
    #endregion
    
    #region Name Penny's

    /// <summary>
    /// Only sets a flag; the screen loads at the next ShowChoices.
    /// </summary>
    public void PrepareForNameEntry()
    {
        awaitingNameEntry = true;
    }
    
    /// <summary>
    /// Destroys the screen at once, without the fade the other screens use.
    /// </summary>
    public void CloseNameEntry() {
        Destroy(nameInputScreen);
        // Prepared but never shown, the name entry has no load to release.
        if (NameInputScreenAsynchOperationHandle.IsValid()) {
            Addressables.Release(NameInputScreenAsynchOperationHandle);
        }
    }
    
    /// <summary>
    /// Loads the screen once. Later calls focus the existing one instead.
    /// </summary>
    private void ShowNameEntryScreen()
    {
        // Avoid double-instantiation weirdness
        if (nameInputScreen == null)
        {
            NameInputScreenAsynchOperationHandle = Addressables.LoadAssetAsync<GameObject>("NameEntryInput");
            NameInputScreenAsynchOperationHandle.Completed += NameEntryScreen;
        }
        else
        {
            NameEntryScreen script = nameInputScreen.GetComponent<NameEntryScreen>();
            if (script == null)
            {
                return;
            }

            script.Focus();
        }
    }
    
    /// <summary>
    /// Without +1, the screen takes choicesRoot's index and pushes the list one place later, so the
    /// choice list draws over the name screen.
    /// </summary>
    private void NameEntryScreen(AsyncOperationHandle<GameObject> obj)
    {
        switch (obj.Status)
        {
            case AsyncOperationStatus.Succeeded:
                if (obj.Result != null)
                {
                    GameObject prefab = Instantiate(obj.Result, transform);
                    
                    // positioning
                    prefab.transform.SetSiblingIndex(choicesRoot.transform.GetSiblingIndex());

                    nameInputScreen = prefab;

                    // Fade in
                    prefab.GetComponent<CanvasGroup>().DOFade(1, 0.3f).SetEase(Ease.Linear).From(0);
                    
                    // Script ref
                    NameEntryScreen script = prefab.GetComponent<NameEntryScreen>();
                    if (script != null)
                    {
                        // Submitting clears the flag, so the next ShowChoices falls through to
                        // regular choices while the screen stays until CloseNameEntry.
                        script.SetOnSubmitAction(() => awaitingNameEntry = false);
                    }
                    return;
                }
                break;
            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load name input");
                break;
            default:
                Debug.LogWarning("Tried to load addressable NameEntryInput, but nothing happened?");
                break;
        }
    }
    
    #endregion
    
    #region Who Dunnit
    
    /// <summary>
    /// Only sets a flag; the screen loads at the next ShowChoices.
    /// </summary>
    public void PrepareForWhoDunnitScreenChoices() {
        awaitingWhoDunnitChoices = true;
    }
    
    /// <summary>
    /// Flags are cleared by the click action set in WhoDunnitScreenLoaded, not here. The instance
    /// and its asset go only after the 0.3 s fade.
    /// </summary>
    public void HideWhoDunnitScreenChoices() {
        CanvasGroup canvasGroup = whoDunnitScreenChoices.GetOrAddComponent<CanvasGroup>();
        canvasGroup.DOKill();
        canvasGroup.DOFade(0, 0.3f).SetEase(Ease.Linear).From(1).OnComplete(() =>
        {
            Destroy(whoDunnitScreenChoices);
            Addressables.Release(WhoDunnitScreenAsynchOperationHandle);
        });
    }
    
    /// <summary>
    /// Returns early when the screen already exists, avoiding a second instance.
    /// </summary>
    private void ShowWhoDunnitScreenChoices()
    {
        // Avoid double-instantiation weirdness
        if (whoDunnitScreenChoices != null)
        {
            return;
        }
        
        WhoDunnitScreenAsynchOperationHandle = Addressables.LoadAssetAsync<GameObject>("WhoDunnitScreenChoices");
        WhoDunnitScreenAsynchOperationHandle.Completed += WhoDunnitScreenLoaded;
    }
    
    private void WhoDunnitScreenLoaded(AsyncOperationHandle<GameObject> obj)
    {
        switch (obj.Status)
        {
            case AsyncOperationStatus.Succeeded:
                if (obj.Result != null)
                {
                    isShowingBespokeChoices = true;
                    
                    GameObject prefab = Instantiate(obj.Result, transform);
                    
                    // positioning
                    prefab.transform.SetSiblingIndex(choicesRoot.transform.GetSiblingIndex()+1);

                    whoDunnitScreenChoices = prefab;

                    // Fade in
                    prefab.GetComponent<CanvasGroup>().DOFade(1, 0.3f).SetEase(Ease.Linear).From(0);

                    // Script ref
                    WhoDunnitScreen script = prefab.GetComponent<WhoDunnitScreen>();
                    if (script != null)
                    {
                        // Choosing a suspect clears both flags, so the next ShowChoices builds
                        // regular choices.
                        script.SetOnClickAction(() =>
                        {
                            awaitingWhoDunnitChoices = false;
                            isShowingBespokeChoices = false;
                        });
                    }
                    return;
                }
                break;
            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load who dunnit screen choices");
                break;
            default:
                Debug.LogWarning("Tried to load addressable who dunnit screen choices, but nothing happened?");
                break;
        }
    }

    #endregion
    
    #region Library

    /// <summary>
    /// Unlike the other Prepare methods, this loads the map right away. A ShowChoices call that
    /// follows hits the guard in ShowLibraryMapScreenChoices.
    /// </summary>
    public void PrepareForLibraryMapScreenChoices()
    {
        awaitingLibraryChoices = true;
        ShowLibraryMapScreenChoices();
    }
    
    public void HideLibraryMapScreenChoices() {
        awaitingLibraryChoices = false;
        isShowingBespokeChoices = false;
        CanvasGroup canvasGroup = libraryMapScreenChoices.GetOrAddComponent<CanvasGroup>();
        canvasGroup.DOKill();
        canvasGroup.DOFade(0, 0.3f).SetEase(Ease.Linear).From(1).OnComplete(() =>
        {
            Destroy(libraryMapScreenChoices);
            Addressables.Release(LibraryMapScreenAsynchOperationHandle);
        });
    }
    
    private void ShowLibraryMapScreenChoices()
    {
        // Avoid double-instantiation weirdness: the map may already be shown or still loading.
        if (libraryMapScreenChoices != null || (LibraryMapScreenAsynchOperationHandle.IsValid() && !LibraryMapScreenAsynchOperationHandle.IsDone))
        {
            return;
        }
        
        LibraryMapScreenAsynchOperationHandle = Addressables.LoadAssetAsync<GameObject>("LibraryMapScreenChoices");
        LibraryMapScreenAsynchOperationHandle.Completed += LibraryMapScreenLoaded;
    }
    
    /// <summary>
    /// Same placement and fade as the arcade screen, just above choicesRoot.
    /// </summary>
    private void LibraryMapScreenLoaded(AsyncOperationHandle<GameObject> obj)
    {
        switch (obj.Status)
        {
            case AsyncOperationStatus.Succeeded:
                if (obj.Result != null)
                {
                    isShowingBespokeChoices = true;
                    
                    GameObject prefab = Instantiate(obj.Result, transform);
                    
                    // positioning
                    prefab.transform.SetSiblingIndex(choicesRoot.transform.GetSiblingIndex()+1);

                    libraryMapScreenChoices = prefab;

                    // Fade in
                    prefab.GetComponent<CanvasGroup>().DOFade(1, 0.3f).SetEase(Ease.Linear).From(0);
                    return;
                }
                break;
            case AsyncOperationStatus.Failed:
                Debug.LogError("Failed to load library map screen choices");
                break;
            default:
                Debug.LogWarning("Tried to load addressable library map screen choices, but nothing happened?");
                break;
        }
    }

    #endregion
    
    #region Variable Saving / load

    /// <summary>
    /// Copies the current values into a new snapshot, so later changes to this view do not alter
    /// it.
    /// </summary>
    public DialogState GetState()
    {
        return new DialogState()
        {
            awaitingTooManyChoices = awaitingTooManyChoices,
            awaitingArcadeChoices = awaitingArcadeChoices,
            awaitingWhoDunnitChoices = awaitingWhoDunnitChoices,
            awaitingLibraryChoices = awaitingLibraryChoices,
            isShowingBespokeChoices = isShowingBespokeChoices,
            currentSpeaker = currentSpeaker,
            currentDialog = currentDialog
        };
    }

    /// <summary>
    /// ResetAndClearChoices runs first so that screens are closed using the current flags, before
    /// they are overwritten with the saved ones.
    /// </summary>
    public void LoadState(DialogState state, bool inConversation)
    {
        // Clear any choices that might currently be showing.
        ResetAndClearChoices();

        awaitingTooManyChoices = state.awaitingTooManyChoices;
        awaitingArcadeChoices = state.awaitingArcadeChoices;
        awaitingWhoDunnitChoices = state.awaitingWhoDunnitChoices;
        awaitingLibraryChoices = state.awaitingLibraryChoices;
        isShowingBespokeChoices = state.isShowingBespokeChoices;

        if (inConversation)
        {
            // Runs before ShowChoices because UpdateDialog clears choices. For example, a state
            // with isShowingBespokeChoices and awaitingArcadeChoices set turns click input off and
            // reloads the arcade screen.
            UpdateDialog(state.currentSpeaker, state.currentDialog);
        }

        if (state.isShowingBespokeChoices || StoryManager.Instance.story.currentChoices.Count > 0)
        {
            ToggleClickInput(false);
            ShowChoices();
        } 
        else if (inConversation)
        {
            // Without choices to show, input is re-enabled so the restored line can be continued.
            ToggleClickInput(true);
        }
    }

    /// <summary>
    /// Closes any screens using the current flags before clearing all of them, including
    /// awaitingNameEntry.
    /// </summary>
    public void ResetState()
    {
        ResetAndClearChoices();
        
        textAnimating = false;
        timeBetweenCharacters = 0.03f;
        skipCalled = false;
        awaitingTooManyChoices = false;
        awaitingArcadeChoices = false;
        awaitingWhoDunnitChoices = false;
        awaitingLibraryChoices = false;
        awaitingNameEntry = false;
        isShowingBespokeChoices = false;
    }
    
    #endregion

    #region TEXTSPEED STUFF

    private float timeBetweenCharacters = 0.03f;


    #endregion
}
