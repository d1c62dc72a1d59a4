using System.Collections;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

/// <summary>
/// Reveals the dialog text one character at a time; Skip shows the rest at once.
/// </summary>
public class DialogTextAnimator : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private float timeBetweenCharacters = 0.03f;

    // TMP's value for "no limit", so text set later without animation shows whole.
    private const int AllCharacters = 99999;
    private bool skipped;
    private int animation;

    public IEnumerator AnimateTextCoroutine()
    {
        // A newer reveal takes over the text from an older one still running.
        int thisAnimation = ++animation;
        skipped = false;
        // Rich-text tags such as <font=...> are not visible characters.
        int characterCount = Regex.Replace(text.text, "<[^>]*>", "").Length;
        float elapsed = 0;
        int shown = 0;
        while (shown < characterCount && !skipped && thisAnimation == animation)
        {
            text.maxVisibleCharacters = shown;
            yield return null;
            elapsed += Time.deltaTime;
            shown = (int)(elapsed / timeBetweenCharacters);
        }
        if (thisAnimation == animation)
        {
            text.maxVisibleCharacters = AllCharacters;
        }
    }

    public void Skip()
    {
        skipped = true;
        text.maxVisibleCharacters = AllCharacters;
    }
}
