/*
 * Shows a sequence of panels in a fixed array of Image slots. Each ShowImage call loads the next
 * sprite through Addressables into the next slot and fades that slot in, wrapping back to the
 * first slot after the last. On the first panel the whole canvas group also fades in and the story
 * continues afterwards; later panels continue the story as soon as they load. Every load handle is
 * kept so that CloseView can release all of them when the comic is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class StageShowComic : StageShowImage {
    /// <summary>
    /// Starts at -1 so the first ShowImage increments it to slot 0.
    /// </summary>
    protected int currIndex = -1;
    /// <summary>
    /// Becomes true only after the group fade-in finishes and false again in CloseView. AnimateIn
    /// and AnimateOut both return early based on it.
    /// </summary>
    protected bool onScreen;
    protected float currFadeDuration = 0.3f;
    [SerializeField] protected Image[] images;
    protected List<AsyncOperationHandle<Sprite>> panelHandles = new List<AsyncOperationHandle<Sprite>>();

    public override void ShowImage(string assetKey, bool overridePrefix = false, float fadeDuration = 0.3f) {
        if (!onScreen) {
            gameObject.SetActive(true);
            _canvasGroup = this.GetOrAddComponent<CanvasGroup>();
            _canvasGroup.alpha = 0;
        }

        // Increments when the panel is requested but wraps when it loads. With 3 slots, calls one
        // to three use slots 0, 1 and 2; the fourth sets 3, which OnImageLoaded wraps to 0, and
        // the fifth then uses 1.
        currIndex++;
        currFadeDuration = fadeDuration;
        LoadImage(assetKey, overridePrefix);
    }

    protected override void LoadImage(string assetKey, bool overridePrefix = false) {
        isLoading = true;
        DialogView.Instance.ToggleClickInput(false);
        // Unlike the base class, the previous handle is not released here and AssetKey is not set;
        // every handle goes into panelHandles.
        _asyncOperationHandle = Addressables.LoadAssetAsync<Sprite>(overridePrefix ? assetKey : "StageImages/" + assetKey);
        panelHandles.Add(_asyncOperationHandle);
        _asyncOperationHandle.Completed += OnImageLoaded;
    }

    protected override void OnImageLoaded(AsyncOperationHandle<Sprite> handleToCheck) {
        if (handleToCheck.Status == AsyncOperationStatus.Succeeded) {
            if (currIndex >= images.Length) {
                currIndex = 0;
            }
            
            Image imageToShow = images[currIndex];
            imageToShow.sprite = handleToCheck.Result;
            // Each slot fades from 0 to 1 using the duration of the latest ShowImage call.
            imageToShow.DOFade(1f, currFadeDuration).From(0);
            
            // Alpha 0 means the comic is not visible yet, so the group fades in first and
            // AnimateIn continues the story.
            if (_canvasGroup.alpha == 0) {
                StartCoroutine(AnimateIn());
            } else {
                DialogView.Instance.ToggleClickInput(true);
                StoryManager.Instance.Continue();
            }
        }
        else {
            Debug.LogError("Asset load unsuccessful: " + handleToCheck.DebugName + " - " + handleToCheck.Status);
            // A panel that fails to load still hands input back and lets the story go on.
            DialogView.Instance.ToggleClickInput(true);
            StoryManager.Instance.Continue();
        }
        isLoading = false;
    }

    protected override System.Collections.IEnumerator AnimateIn() {
        if (onScreen) {
            yield break;
        }
        DialogView.Instance.ToggleClickInput(false);
        yield return _canvasGroup.DOFade(1, currFadeDuration).WaitForCompletion();
        onScreen = true;
        DialogView.Instance.ToggleClickInput(true);
        StoryManager.Instance.Continue();
    }

    /// <summary>
    /// Fades out over a fixed 0.5 s rather than currFadeDuration. The callback runs before
    /// CloseView resets the slots.
    /// </summary>
    protected override System.Collections.IEnumerator AnimateOut(Action onComplete = null) {
        if (!onScreen) {
            yield break;
        }
        DialogView.Instance.ToggleClickInput(false);
        yield return _canvasGroup.DOFade(0, .5f).WaitForCompletion();
        onComplete?.Invoke();
        DialogView.Instance.ToggleClickInput(true);
        CloseView();
    }

    protected override void CloseView() {
        _canvasGroup.DOKill();
        // Every slot is reset, since after a wrap currIndex no longer tells which slots were used.
        foreach (Image img in images) {
            if (img != null) {
                img.sprite = null;
                // Alpha 0 makes each slot start invisible, matching the From(0) fade used for the
                // next panel.
                img.color = new Color(1, 1, 1, 0);
            }
        }

        currIndex = -1;
        onScreen = false;
        // Every panel's load is released, not only the last one.
        foreach (AsyncOperationHandle<Sprite> panelHandle in panelHandles) {
            if (panelHandle.IsValid()) {
                Addressables.Release(panelHandle);
            }
        }
        panelHandles.Clear();
        gameObject.SetActive(false);
    }
}
