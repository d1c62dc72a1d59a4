using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The train the player fights at the end of the final push: it falls from the sky into a lane
/// ahead of the player, and flashes when the player lands on it.
/// </summary>
public class TrainBattleBehavior : MonoBehaviour
{
    [SerializeField] private IsometricTransform isometricTransform;
    [SerializeField] private SpriteRenderer trainRenderer;
    [SerializeField] private float row = -11f;
    [SerializeField] private float fallHeight = 10f;
    [SerializeField] private float fallDuration = 1f;
    [SerializeField] private Color damageColor = Color.red;

    public Vector2 IsometricPosition
    {
        get { return isometricTransform.IsoPosition; }
    }

    /// <summary>
    /// Places the train in the lane at cartesian x, on its row ahead of the player.
    /// </summary>
    public void Init(float lane)
    {
        isometricTransform.SetPos(new Vector2(lane, row));
    }

    public IEnumerator FallFromSky()
    {
        float groundY = transform.localPosition.y;
        Vector3 pos = transform.localPosition;
        pos.y = groundY + fallHeight;
        transform.localPosition = pos;
        yield return transform.DOLocalMoveY(groundY, fallDuration).SetEase(Ease.InQuad).WaitForCompletion();
    }

    public IEnumerator TakeDamageCoroutine()
    {
        Color baseColor = trainRenderer.color;
        for (int i = 0; i < 3; i++)
        {
            trainRenderer.color = damageColor;
            yield return new WaitForSeconds(0.1f);
            trainRenderer.color = baseColor;
            yield return new WaitForSeconds(0.1f);
        }
    }
}
