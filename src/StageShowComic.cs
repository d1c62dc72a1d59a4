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
    protected int currIndex = -1;
    protected bool onScreen;
    protected float currFadeDuration = 0.3f;
    [SerializeField] protected Image[] images;

    public override void ShowImage(string assetKey, bool overridePrefix = false, float fadeDuration = 0.3f) {
        if (!onScreen) {
            gameObject.SetActive(true);
            // The canvas group starts transparent only when the comic is off screen, so a new
            // panel added to a visible comic does not flash the whole view.
            _canvasGroup = this.GetOrAddComponent<CanvasGroup>();
            _canvasGroup.alpha = 0;
        }

        // Each call moves to the next panel slot, starting at 0 from the initial value of -1.
        currIndex++;
        currFadeDuration = fadeDuration;
        LoadImage(assetKey, overridePrefix);
    }

    protected override void LoadImage(string assetKey, bool overridePrefix = false) {
        isLoading = true;
        DialogView.Instance.ToggleClickInput(false);
        // AssetKey is never set here, so GetState does not record comic panels.
        _asyncOperationHandle = Addressables.LoadAssetAsync<Sprite>(overridePrefix ? assetKey : "StageImages/" + assetKey);
        _asyncOperationHandle.Completed += OnImageLoaded;
    }

    protected override void OnImageLoaded(AsyncOperationHandle<Sprite> handleToCheck) {
        if (handleToCheck.Status == AsyncOperationStatus.Succeeded) {
            // Once the panels run out, the index wraps to 0 and the first slot is overwritten.
            if (currIndex >= images.Length) {
                currIndex = 0;
            }
            
            Image imageToShow = images[currIndex];
            imageToShow.sprite = handleToCheck.Result;
            imageToShow.DOFade(1f, currFadeDuration).From(0);
            
            // The first panel fades the whole view in and continues from AnimateIn. Later panels
            // continue the story here.
            if (_canvasGroup.alpha == 0) {
                StartCoroutine(AnimateIn());
            } else {
                DialogView.Instance.ToggleClickInput(true);
                StoryManager.Instance.Continue();
            }
        }
        else {
            Debug.LogError("Asset load unsuccessful: " + handleToCheck.DebugName + " - " + handleToCheck.Status);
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
        // Only slots that may have been used are reset. After a wrap, currIndex + 1 is capped at
        // the array length.
        for (int i = 0, count = Math.Min(currIndex+1, images.Length); i < count; i++) {
            Image img = images[i];
            if (img != null) {
                img.sprite = null;
                img.color = new Color(1, 1, 1, 0);
            }
        }

        currIndex = -1;
        onScreen = false;
        // Only the last handle is kept, so earlier panel loads are not released here.
        if (_asyncOperationHandle.IsValid()) {
            Addressables.Release((_asyncOperationHandle));
        }
        gameObject.SetActive(false);
    }
}
