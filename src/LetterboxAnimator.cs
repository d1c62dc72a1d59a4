using DG.Tweening;
using UnityEngine;

/// <summary>
/// Two bars placed just outside the top and bottom of the frame that slide in over the screen:
/// a thin pair for cutscenes, a thicker pair in interrogations.
/// </summary>
public class LetterboxAnimator : MonoBehaviour
{
    [SerializeField] private RectTransform topBar;
    [SerializeField] private RectTransform bottomBar;
    [SerializeField] private float letterboxHeight = 80f;
    [SerializeField] private float interrogationHeight = 140f;

    private bool restRecorded;
    private float topRestY;
    private float bottomRestY;

    public void ActivateInterrogationLetterbox(float duration)
    {
        MoveBars(interrogationHeight, duration);
    }

    public void ToggleLetterbox(bool flag, float duration)
    {
        MoveBars(flag ? letterboxHeight : 0, duration);
    }

    private void MoveBars(float height, float duration)
    {
        // The bars' placed positions are their hidden ones, read on first use.
        if (!restRecorded)
        {
            topRestY = topBar.localPosition.y;
            bottomRestY = bottomBar.localPosition.y;
            restRecorded = true;
        }
        topBar.DOKill();
        bottomBar.DOKill();
        topBar.DOLocalMoveY(topRestY - height, duration).SetEase(Ease.OutQuad);
        bottomBar.DOLocalMoveY(bottomRestY + height, duration).SetEase(Ease.OutQuad);
    }
}
