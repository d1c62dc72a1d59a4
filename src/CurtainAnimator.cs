using DG.Tweening;
using UnityEngine;

/// <summary>
/// Two curtains placed just outside the left and right of the frame that slide in from the sides.
/// </summary>
public class CurtainAnimator : MonoBehaviour
{
    [SerializeField] private RectTransform leftCurtain;
    [SerializeField] private RectTransform rightCurtain;
    [SerializeField] private float slideDistance = 300f;

    private bool restRecorded;
    private float leftRestX;
    private float rightRestX;

    public void ToggleCurtain(bool flag, float duration)
    {
        // The curtains' placed positions are their open ones, read on first use.
        if (!restRecorded)
        {
            leftRestX = leftCurtain.anchoredPosition.x;
            rightRestX = rightCurtain.anchoredPosition.x;
            restRecorded = true;
        }
        float offset = flag ? slideDistance : 0;
        leftCurtain.DOKill();
        rightCurtain.DOKill();
        leftCurtain.DOAnchorPosX(leftRestX + offset, duration).SetEase(Ease.InOutQuad);
        rightCurtain.DOAnchorPosX(rightRestX - offset, duration).SetEase(Ease.InOutQuad);
    }
}
