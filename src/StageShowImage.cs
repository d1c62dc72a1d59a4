/*
 * Shows one Addressables sprite in a single Image. It fades the canvas group in on first show and
 * swaps the sprite in place when already visible. When a load completes it re-enables dialog
 * clicks and continues the story, unless PreventContinue was called, which suppresses exactly one
 * continue. HideImage clears AssetKey and either fades out or closes at once; CloseView releases
 * the current handle and deactivates the object. StageShowComic overrides loading, animation and
 * closing.
 */
using System;
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class StageShowImage : MonoBehaviour {
    [SerializeField] protected Image image;
    protected CanvasGroup _canvasGroup;
    protected AsyncOperationHandle<Sprite> _asyncOperationHandle;
    /// <summary>
    /// Last duration passed to ShowImage. AnimateIn uses it, and AnimateOut uses half of it.
    /// </summary>
    private float fadeDuration = .3f;
    /// <summary>
    /// Holds the full address, prefix included, from the start of a load until hide. StageManager
    /// saves it as part of the stage state.
    /// </summary>
    public string AssetKey { get; protected set; }
    public bool isLoading { get; set; }
    /// <summary>
    /// One-shot flag set by PreventContinue and cleared by the next completion that would otherwise
    /// continue the story.
    /// </summary>
    protected bool maintainState;

    public virtual void ShowImage(string assetKey, bool overridePrefix = false, float fadeDuration = .3f) {
        this.fadeDuration = fadeDuration;
        bool wasActive = gameObject.activeSelf;
        gameObject.SetActive(true);
        _canvasGroup = this.GetOrAddComponent<CanvasGroup>();
        // An already visible view keeps alpha 1, so OnImageLoaded swaps without a fade-in. A
        // hidden one starts at 0, which triggers AnimateIn.
        _canvasGroup.alpha = wasActive ? 1 : 0;
        LoadImage(assetKey, overridePrefix);
    }

    protected virtual void LoadImage(string assetKey, bool overridePrefix = false) {
        isLoading = true;
        DialogView.Instance.ToggleClickInput(false);
        string key = (overridePrefix ? assetKey : "StageImages/" + assetKey);
        // A swap releases the image it replaces once the new one has loaded.
        AsyncOperationHandle<Sprite> replacedHandle = _asyncOperationHandle;
        _asyncOperationHandle = Addressables.LoadAssetAsync<Sprite>(key);
        _asyncOperationHandle.Completed += OnImageLoaded;
        // On the first load the handle is still default and invalid, so there is nothing to
        // release.
        if (replacedHandle.IsValid()) {
            _asyncOperationHandle.Completed += loaded => Addressables.Release(replacedHandle);
        }
        // Set before loading finishes, so GetState can record an image that is still loading.
        AssetKey = key;
    }

    public virtual void HideImage(bool immediate = false, Action onComplete = null) {
        // Cleared before any fade, so a save taken mid-fade no longer includes this image.
        AssetKey = "";
        if (immediate) {
            // The immediate path runs the callback before CloseView deactivates the object.
            onComplete?.Invoke();
            CloseView();
            return;
        }
        StartCoroutine(AnimateOut(onComplete));
    }
    
    public void PreventContinue() {
        maintainState = true;
    }

    protected virtual void OnImageLoaded(AsyncOperationHandle<Sprite> handleToCheck) {
        if (handleToCheck.Status == AsyncOperationStatus.Succeeded) {
            image.sprite = handleToCheck.Result;
            if (_canvasGroup.alpha == 0) {
                StartCoroutine(AnimateIn());
            } else {
                DialogView.Instance.ToggleClickInput(true);
                if (!maintainState) {
                    StoryManager.Instance.Continue();
                }
                else {
                    maintainState = false;
                }
            }
        }
        else {
            Debug.LogError("Asset load unsuccessful: " + handleToCheck.DebugName + " - " + handleToCheck.Status);
            // An image that fails to load still hands input back and lets the story go on.
            DialogView.Instance.ToggleClickInput(true);
            if (!maintainState) {
                StoryManager.Instance.Continue();
            }
            maintainState = false;
        }
        isLoading = false;
    }

    protected virtual System.Collections.IEnumerator AnimateIn() {
        yield return _canvasGroup.DOFade(1, fadeDuration).SetEase(Ease.OutQuad).WaitForCompletion();
        // Holds for one extra second after the fade before input returns and the story continues.
        yield return new WaitForSeconds(1);
        DialogView.Instance.ToggleClickInput(true);
        if (!maintainState) {
            StoryManager.Instance.Continue();
        }
        else {
            maintainState = false;
        }
    }

    protected virtual System.Collections.IEnumerator AnimateOut(Action onComplete = null) {
        DialogView.Instance.ToggleClickInput(false);
        // Hides in half the show duration, e.g. 0.3 s in and 0.15 s out.
        yield return _canvasGroup.DOFade(0, fadeDuration/2).SetEase(Ease.OutQuad).WaitForCompletion();
        DialogView.Instance.ToggleClickInput(true);
        onComplete?.Invoke();
        CloseView();
    }

    protected virtual void CloseView() {
        _canvasGroup.DOKill();
        image.sprite = null;
        AssetKey = "";
        // Only the current handle is released here; earlier handles were released when their
        // replacements loaded.
        Addressables.Release(_asyncOperationHandle);
        
        gameObject.SetActive(false);
    }
}
