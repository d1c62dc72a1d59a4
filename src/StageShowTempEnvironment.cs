using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// The stage's temporary background ("tempbg"). It loads like any stage image; Show puts it on
/// screen at once. Shown while its image loads (StageManager.ShowImage), it continues the story
/// once loaded, as a stage image does; loaded before it is shown (AnimateTransitionToTempBG, which
/// continues the story itself), it only waits for Show.
/// </summary>
public class StageShowTempEnvironment : StageShowImage
{
    private bool shownWhileLoading;

    public void Show()
    {
        gameObject.SetActive(true);
        _canvasGroup.alpha = 1;
        shownWhileLoading = isLoading;
    }

    protected override void OnImageLoaded(AsyncOperationHandle<Sprite> handleToCheck)
    {
        if (shownWhileLoading)
        {
            shownWhileLoading = false;
            base.OnImageLoaded(handleToCheck);
            return;
        }
        image.sprite = handleToCheck.Result;
        isLoading = false;
    }
}
