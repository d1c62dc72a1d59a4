/*
 * Keeps one scene-wide stage made of three parts: character views cloned from a hidden template
 * and keyed by name, closeup image views found among its children, and full-screen overlays,
 * letterbox and curtains. Awake registers the instance, builds both dictionaries and hooks two
 * story variables, either at once or after a "StoryInitialized" event. Story calls go through
 * these dictionaries, and several of them create a missing character on demand through
 * EnterCharacter. Image shows and colour fades turn dialog clicks off and rely on the image views
 * or fade callbacks to turn them back on and continue the story. GetState and LoadState convert
 * the stage to a serializable snapshot and back.
 */
using Ink.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A singleton class that manages the state of the stage. This includes characters, emotions,
/// environment, and other visual aspects of the game. Responds to global StoryManager events.
/// </summary>
public class StageManager : MonoBehaviour {
    
    /// <summary>
    /// Set in Awake, so the most recently awakened StageManager is the one Instance returns.
    /// </summary>
    private static StageManager _instance;
    /// <summary>
    /// Keyed by the name exactly as the story passes it. AnimateCharacterIn and ExitCharacter index
    /// it directly and throw KeyNotFoundException for a name that was never entered.
    /// </summary>
    private Dictionary<string, StageCharacter> charactersOnStage;
    /// <summary>
    /// Keyed by child object name with "ShowImage-" removed, trimmed and lowercased, e.g.
    /// "ShowImage-TempBG" becomes "tempbg". ShowImage and HideImage look keys up as given, so
    /// callers must pass that lowercase form.
    /// </summary>
    private Dictionary<string, StageShowImage> closeupImageViews;
    
    [SerializeField] private StageCharacter characterTemplate;
    /// <summary>
    /// Written by CharacterSpeaks with the name that was marked speaking.
    /// </summary>
    private string currentSpeaker;

    [Header("UI Elements")] 
    [SerializeField] private CanvasGroup darkenBg;
    [SerializeField] private Image overlayBlack;
    [SerializeField] private Image overlayWhite;
    [SerializeField] private Image overlaySepia;
    [SerializeField] private LetterboxAnimator letterbox;
    [SerializeField] private CurtainAnimator curtains;
    
    [Header("Speaking Characters")]
    public Transform speakerPositions;
    [SerializeField] private RectTransform speakersRoot;
    [SerializeField] private CanvasGroup charactersCanvasGroup;
    /// <summary>
    /// Canvas group of the whole stage. ToggleStage fades it, and ShowImage treats an alpha below 1
    /// as a hidden stage.
    /// </summary>
    private CanvasGroup _canvasGroup;

    public static StageManager Instance => _instance;
    /// <summary>
    /// True while an overlay fade runs. FadeToColor clears it when its tween ends, but
    /// FadeFromColor clears it only after the dialog has faded back in.
    /// </summary>
    public bool IsAnimatingFade { get; private set; } = false;

    private void Awake() {
        _instance = this;
        charactersOnStage = new Dictionary<string, StageCharacter>();
        // The template itself stays hidden; only its clones are activated in EnterCharacter.
        characterTemplate.gameObject.SetActive(false);
        _canvasGroup = this.GetOrAddComponent<CanvasGroup>();

        closeupImageViews = new Dictionary<string, StageShowImage>();
        // Passing true includes inactive children, since closeup views are inactive until
        // something is shown in them.
        foreach (var closeup in GetComponentsInChildren<StageShowImage>(true)) {
            // Two children that reduce to the same key make Add throw ArgumentException.
            closeupImageViews.Add(closeup.gameObject.name.Replace("ShowImage-", "").Trim().ToLower(), closeup);
        }

        // If the story manager does not exist yet, subscribing now would fail, so hooking waits
        // for the "StoryInitialized" event.
        if (StoryManager.Instance == null) {
            EventManager.StartListening("StoryInitialized", (message) => { StartListeningForVariableChanges(); });
        } else {
            StartListeningForVariableChanges();
        }
    }

    /// <summary>
    /// After subscribing, applies the current values once so letterbox and curtains match the story
    /// even when the variables never change later.
    /// </summary>
    private void StartListeningForVariableChanges() {
        StoryManager.Instance.ObserveVariable("IN_INTERROGATION", OnInterrogationModeChanged);
        StoryManager.Instance.ObserveVariable("POETRY_CURTAINS_ACTIVE", OnCurtainModeChanged);

        // Initialize safely
        OnInterrogationModeChanged("IN_INTERROGATION", StoryManager.Instance.GetVariableState("IN_INTERROGATION"));
        OnCurtainModeChanged("POETRY_CURTAINS_ACTIVE", StoryManager.Instance.GetVariableState("POETRY_CURTAINS_ACTIVE"));
    }

    /// <summary>
    /// The value is cast to bool, so a variable of another type throws InvalidCastException. Both
    /// directions animate over 0.5 s.
    /// </summary>
    private void OnInterrogationModeChanged(string varName, object value) {
        if ((bool)value) {
            letterbox.ActivateInterrogationLetterbox(0.5f);
        } else {
            letterbox.ToggleLetterbox(false, 0.5f);
        }
    }
    
    /// <summary>
    /// Curtains are shown over 0.6 s and hidden over 0.5 s.
    /// </summary>
    private void OnCurtainModeChanged(string varName, object value) {
        if ((bool)value) {
            curtains.ToggleCurtain(true, 0.6f);
        } else {
            curtains.ToggleCurtain(false, 0.5f);
        }
    }

    #region Characters
    /// <summary>
    /// Enters or re-enters the speaker first, so it is in the dictionary before the loop marks it
    /// speaking and every other character not speaking.
    /// </summary>
    public void CharacterSpeaks(string name) {
        EnterCharacter(name);
        foreach (var characterPair in charactersOnStage) {
            characterPair.Value.SetSpeaking(characterPair.Key == name);
            if (characterPair.Key == name) {
                currentSpeaker = name;
            }
        }
    }

    /// <summary>
    /// Unknown characters are ignored here, whereas AnimateCharacterIn and ExitCharacter throw for
    /// them.
    /// </summary>
    public void SetExpression(string character, string expression) {
        if (!charactersOnStage.ContainsKey(character)) {
            return;
        }
        charactersOnStage[character].SetExpression(expression);
    }

    public void FaceDirection(string character, string direction) {
        if (!charactersOnStage.ContainsKey(character)) {
            return;
        }
        charactersOnStage[character].FaceDirection(direction);
    }

    /// <summary>
    /// A known name reuses its view through ReEnter. A new name gets a template clone under
    /// speakersRoot, activated, initialized with the name and "default", and then registered.
    /// </summary>
    public void EnterCharacter(string name) {
        if (charactersOnStage.ContainsKey(name)) {
            charactersOnStage[name].ReEnter();
            return;
        }
        
        StageCharacter newCharacter = Instantiate(characterTemplate, speakersRoot);
        newCharacter.gameObject.SetActive(true);
        newCharacter.Initialize(name, "default");
        charactersOnStage.Add(name, newCharacter);
    }
    
    /// <summary>
    /// Does not call EnterCharacter, so the character must already be on stage.
    /// </summary>
    public void AnimateCharacterIn(string name, string direction = "") {
        charactersOnStage[name].AnimateIn(direction);
    }

    public void ExitCharacter(string name, string direction = "") {
        charactersOnStage[name].Exit(direction);
    }
    
    /// <summary>
    /// Exit leaves the entries in charactersOnStage, so a later EnterCharacter for the same name
    /// goes through ReEnter.
    /// </summary>
    public void ExitAllCharacters(string direction = "") {
        foreach (var characterPair in charactersOnStage) {
            characterPair.Value.Exit(direction);
        }
    }

    /// <summary>
    /// The start position is snapped first and the target set second, so the character travels from
    /// one marker to the other. An empty string skips either step.
    /// </summary>
    public void MoveCharacter(string characterName, string toStagePosition = "", string fromStagePosition = "") {
        EnterCharacter(characterName);
        if (fromStagePosition != "") {
            charactersOnStage[characterName].SetPosition(GetStagePositionX(fromStagePosition));
        }
        if (toStagePosition != "") {
            charactersOnStage[characterName].SetTargetPosition(GetStagePositionX(toStagePosition));
        }
    }
    
    public void PositionCharacter(string characterName, string stagePosition) {
        EnterCharacter(characterName);
        charactersOnStage[characterName].SetPosition(GetStagePositionX(stagePosition));
    }
    
    public void BringToFront(string characterName) {
        EnterCharacter(characterName);
        charactersOnStage[characterName].BringToFront();
    }
    #endregion


    #region Stage Actions
    /// <summary>
    /// With a positive duration, interactivity and clearing wait until the fade ends. Zero or
    /// negative applies everything at once. Hiding the stage clears its characters and its
    /// closeups.
    /// </summary>
    public void ToggleStage(bool flag, float fadeDuration = 0f) {
        if (fadeDuration > 0) {
            _canvasGroup.DOFade(flag ? 1 : 0, fadeDuration).OnComplete(() => {
                _canvasGroup.interactable = flag;
                _canvasGroup.blocksRaycasts = flag;
                if (!flag) {
                    ClearStage();
                }
            });
        }
        else {
            _canvasGroup.alpha = flag ? 1 : 0;
            _canvasGroup.interactable = flag;
            _canvasGroup.blocksRaycasts = flag;
            if (!flag) {
                ClearStage();
            }
        }
    }

    /// <summary>
    /// onComplete is tied only to the characters' tween; the background darkening fades alongside
    /// with the same duration.
    /// </summary>
    public void FadeOutCharacters(float duration = .5f, Action onComplete = null) {
        if (duration > 0) {
            charactersCanvasGroup.DOFade(0, duration).OnComplete(() => onComplete?.Invoke());
            darkenBg.DOFade(0, duration);
        }
        else {
            charactersCanvasGroup.alpha = 0;
            darkenBg.alpha = 0;
            onComplete?.Invoke();
        }
    }
    
    public void FadeInCharacters(float duration = .5f, Action onComplete = null) {
        if (duration > 0) {
            charactersCanvasGroup.DOFade(1, duration).OnComplete(() => onComplete?.Invoke());
            darkenBg.DOFade(1, duration);
        }
        else {
            charactersCanvasGroup.alpha = 1;
            darkenBg.alpha = 1;
            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// ClearStage leaves the sepia and colour overlays alone, so a new game also resets those.
    /// </summary>
    public void ClearStageForNewGame() {
        ClearStage();
        ToggleSepiaFilter(false);
        overlayBlack.gameObject.SetActive(false);
        overlayWhite.gameObject.SetActive(false);
    }

    public void ClearStage() {
        ClearCharacters();
        ClearCloseups();
    }

    /// <summary>
    /// All views are destroyed first and the dictionary is cleared after the loop, because removing
    /// entries during the foreach would throw.
    /// </summary>
    public void ClearCharacters() {
        foreach (var characterPair in charactersOnStage) {
            Destroy(characterPair.Value.gameObject);
        }
        charactersOnStage.Clear();
    }
    
    /// <summary>
    /// Only visible views are hidden, and immediately, with no fade and no story continue.
    /// </summary>
    public void ClearCloseups() {
        foreach (var closeup in closeupImageViews) {
            if (closeup.Value.gameObject.activeSelf) {
                closeup.Value.HideImage(true);
            }
        }
    }

    /// <summary>
    /// Find looks only at direct children of speakerPositions by name. An unknown name falls back
    /// to x = 1470.
    /// </summary>
    private float GetStagePositionX(string pos) {
        var position = speakerPositions.Find(pos);
        return position != null ? position.localPosition.x : 1470f;
    }

    /// <summary>
    /// For a known key and a non-blank asset, clicks are disabled and the show is wrapped in an
    /// action. On a stage with alpha below 1, the stage is shown at once and characters fade in
    /// over 0.3 s before the action runs. The image view re-enables clicks when its load completes.
    /// </summary>
    public void ShowImage(string dictionaryKey, string assetKey, float fadeImgDuration = 0.3f, bool continueOnFadeIn = true, bool overridePrefix = false) {
        if (closeupImageViews.ContainsKey(dictionaryKey) && !string.IsNullOrWhiteSpace(assetKey)) {
            DialogView.Instance.ToggleClickInput(false);
            Action showImage = () => {
                // With continueOnFadeIn false the view's next load completion skips one story
                // continue. LoadState relies on this.
                if (!continueOnFadeIn) {
                    closeupImageViews[dictionaryKey].PreventContinue();
                }
                closeupImageViews[dictionaryKey].ShowImage(assetKey, overridePrefix, fadeImgDuration);

                // The "tempbg" view also gets a Show call through its StageShowTempEnvironment
                // type.
                if (dictionaryKey == "tempbg") {
                    (closeupImageViews[dictionaryKey] as StageShowTempEnvironment).Show();
                }
            };
            if (_canvasGroup.alpha < 1) {
                ToggleStage(true);
                FadeInCharacters(.3f, showImage);
            }
            else {
                showImage();
            }
        }
        else {
            // Covers both an unknown key and a blank asset key. No view will continue the story,
            // so it is continued here.
            Debug.LogWarning("Stage tried to show image " + assetKey + " inside " + dictionaryKey + ", but " + dictionaryKey + " doesn't exist on the stage");
            StoryManager.Instance.Continue();
        }
    }
    
    public void HideImage(string dictionaryKey) {
        if (closeupImageViews.ContainsKey(dictionaryKey)) {
            closeupImageViews[dictionaryKey].HideImage();
        }
        else {
            Debug.LogWarning("Stage tried to hide StageShowImage " + dictionaryKey + ", but it doesn't exist");
        }
    }
    #endregion


    #region Screen Overlays
    /// <summary>
    /// Any fadeColor other than "white" uses the black overlay. Input, HUD and story progression
    /// are locked before the coroutine starts.
    /// </summary>
    public void FadeToTempBG(string assetKey, string fadeColor = "black") {
        Image overlay = fadeColor == "white" ? overlayWhite : overlayBlack;
        DialogView.Instance.ToggleClickInput(false);
        GameManager.Instance.ToggleHUDInteractable(false);
        EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object> { { "pauseStoryProgression", true } });

        StartCoroutine(AnimateTransitionToTempBG(assetKey, overlay));
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException if there is no "tempbg" view; the null check only
    /// catches a view of another type. The overlay is left active and opaque when this coroutine
    /// ends, and the HUD is not made interactable again here.
    /// </summary>
    public IEnumerator AnimateTransitionToTempBG(string assetKey, Image overlay) {
        StageShowTempEnvironment tempBGView = closeupImageViews["tempbg"] as StageShowTempEnvironment;
        if (tempBGView == null) {
            Debug.LogError("Tried to access the tempBG controller, but StageManager doesn't have it");
            yield break;
        }
        // Passing true as overridePrefix means assetKey is used as the full address.
        tempBGView.ShowImage(assetKey, true);
        overlay.gameObject.SetActive(true);

        yield return overlay
            .DOFade(1, 1f)
            .SetEase(Ease.Linear)
            .From(0)
            .WaitForCompletion();

        // Polls once per frame until the load finishes. OnImageLoaded clears isLoading on failure
        // too, so a failed load does not hang here.
        while (tempBGView.isLoading) {
            yield return null;
        }
        tempBGView.Show();

        DialogView.Instance.ToggleClickInput(true);
        EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object> { { "pauseStoryProgression", false } });
        StoryManager.Instance.Continue();
    }

    public void FadeToWhite(float duration, Action onComplete = null) {
        FadeToColor(overlayWhite, Color.white, duration, onComplete);
    }
    public void FadeFromWhite(float duration, Action onComplete = null) {
        FadeFromColor(overlayWhite, duration, onComplete);
    }
    
    public void FadeToBlack(float duration, Action onComplete = null) {
        FadeToColor(overlayBlack, Color.black, duration, onComplete);
    }
    public void FadeFromBlack(float duration, Action onComplete = null) {
        FadeFromColor(overlayBlack, duration, onComplete);
    }
    /// <summary>
    /// Unlike FadeFromColor, this leaves dialog input, the dialog view and the HUD untouched.
    /// </summary>
    public void FadeFromBlackOnly(float duration, Action onComplete = null) {
        overlayBlack.gameObject.SetActive(true);
        IsAnimatingFade = true;
        overlayBlack.DOFade(0f, duration)
            .SetEase(Ease.Linear)
            .From(1)
            .OnComplete(() => {
                IsAnimatingFade = false;
                overlayBlack.gameObject.SetActive(false);
                onComplete?.Invoke();
            });
    }
    
    /// <summary>
    /// Clicks are turned off in both branches and not turned on again here. With a positive
    /// duration the HUD is locked, the overlay fades 0→1 linearly, then dialog and HUD fade out
    /// over 0.25 s before the callback. Otherwise everything switches at once.
    /// </summary>
    public void FadeToColor(Image overlay, Color color, float duration, Action onComplete = null) {
        DialogView.Instance.ToggleClickInput(false);
        overlay.gameObject.SetActive(true);
        if (duration > 0) {
            IsAnimatingFade = true;
            GameManager.Instance.ToggleHUDInteractable(false);
            overlay.DOFade(1f, duration)
                .SetEase(Ease.Linear)
                .From(0)
                .OnComplete(() => {
                    IsAnimatingFade = false;
                    DialogView.Instance.FadeOut(.25f, true);
                    GameManager.Instance.ToggleHUD(false, .25f);
                    onComplete?.Invoke();
                });
        }
        else {
            // Assigning the full colour also sets alpha to 1, as both Color.white and Color.black
            // are opaque.
            overlay.color = color;
            DialogView.Instance.FadeOut(0, true);
            GameManager.Instance.ToggleHUD(false);
            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// Runs the tween even for a zero duration. Clicks, HUD, the fade flag and the callback are
    /// restored only inside the dialog's 0.2 s fade-in callback.
    /// </summary>
    public void FadeFromColor(Image overlay, float duration, Action onComplete = null) {
        DialogView.Instance.ToggleClickInput(false);
        overlay.gameObject.SetActive(true);
        IsAnimatingFade = true;
        overlay.DOFade(0f, duration)
            .SetEase(Ease.Linear)
            .From(1)
            .OnComplete(() => {
                DialogView.Instance.FadeIn(.2f, () => {
                    DialogView.Instance.ToggleClickInput(true);
                    GameManager.Instance.ToggleHUD(true, .2f);
                    IsAnimatingFade = false;
                    onComplete?.Invoke();
                });
                // Runs right after the dialog fade starts, without waiting for it to finish.
                overlay.gameObject.SetActive(false);
            });
    }
    #endregion
    
    
    #region Letterbox, curtains
    public void ToggleLetterBox(bool flag, float duration = 0f) {
        letterbox.ToggleLetterbox(flag, duration);
    }
    #endregion
    
    
    #region Filters
    public void ToggleSepiaFilter(bool flag) {
        overlaySepia.gameObject.SetActive(flag);
    }
    #endregion
    
    
    #region Save and Load
    /// <summary>
    /// Closeups are stored as "key,address" strings, characters as their own State objects, and
    /// overlays only as on/off flags.
    /// </summary>
    [Serializable]
    public class State {
        public string[] StageShowImagesActive;
        public StageCharacter.State[] StageCharacters;
        public bool isSepia;
        public bool hasBlackOverlay;
        public bool hasWhiteOverlay;
    }
    
    /// <summary>
    /// Clears first so the loaded state replaces the current stage instead of adding to it.
    /// </summary>
    public void LoadState(State state) {
        ClearStage();

        foreach (var key in state.StageShowImagesActive) {
            var keyAndAsset = key.Split(',');
            // An entry that does not split into exactly two parts is skipped, so a key or address
            // containing a comma is not restored.
            if (keyAndAsset.Length == 2) {
                // Zero fade, no story continue, and overridePrefix true because the saved address
                // already carries its prefix.
                ShowImage(keyAndAsset[0].Trim(), keyAndAsset[1].Trim(), 0, false, true);
            }
        }
        // EnterCharacter creates the view so that LoadState has an entry to apply the saved fields
        // to.
        foreach (var characterState in state.StageCharacters) {
            EnterCharacter(characterState.Name);
            charactersOnStage[characterState.Name].LoadState(characterState);
        }
        // Letterbox and curtains come from the story variables rather than from State, and are
        // applied with zero duration.
        if ((bool)StoryManager.Instance.GetVariableState("IN_INTERROGATION")) {
            letterbox.ActivateInterrogationLetterbox(0f);
        } else {
            letterbox.ToggleLetterbox(false, 0f);
        }
        if ((bool)StoryManager.Instance.GetVariableState("POETRY_CURTAINS_ACTIVE")) {
            curtains.ToggleCurtain(true, 0f);
        } else {
            curtains.ToggleCurtain(false, 0f);
        }
        
        ToggleSepiaFilter(state.isSepia);
        overlayBlack.gameObject.SetActive(state.hasBlackOverlay);
        overlayWhite.gameObject.SetActive(state.hasWhiteOverlay);
    }

    public State GetState() {
        var state = new State();
        List<string> activeCloseups = new List<string>();
        foreach (var kv in closeupImageViews) {
            // AssetKey is blank after HideImage or CloseView, so only views currently holding an
            // image are saved.
            if (!string.IsNullOrWhiteSpace(kv.Value.AssetKey)) {
                activeCloseups.Add($"{kv.Key},{kv.Value.AssetKey}");
            }
        }
        state.StageShowImagesActive = activeCloseups.ToArray();

        var characterStates = new List<StageCharacter.State>();
        foreach (var kv in charactersOnStage) {
            characterStates.Add(kv.Value.GetState());
        }
        state.StageCharacters = characterStates.ToArray();

        // Overlays are recorded only as active or inactive; their alpha is not saved.
        state.isSepia = overlaySepia.gameObject.activeSelf;
        state.hasBlackOverlay = overlayBlack.gameObject.activeSelf;
        state.hasWhiteOverlay = overlayWhite.gameObject.activeSelf;
        return state;
    }
    #endregion
}
