using UnityEngine;

/// <summary>
/// What the DreamGear shell's clips do besides their events: the Hide clip leaves the shell
/// unseen, and showing the shell (boot) or its Try Again clip brings it back.
/// </summary>
public class DreamGearShellClips : MonoBehaviour
{
    [SerializeField] private CanvasGroup shell;

    private void OnEnable()
    {
        shell.alpha = 1;
    }

    private void OnDreamGearHidden()
    {
        shell.alpha = 0;
    }

    private void RestartLevel()
    {
        shell.alpha = 1;
    }
}
