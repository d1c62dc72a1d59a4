using System.Collections;
using UnityEngine;

/// <summary>
/// A prompt shown before a level starts: it waits for the player to press the jump key, then
/// hides.
/// </summary>
public class RunnerInputCheck : MonoBehaviour
{
    public IEnumerator WaitForInputCheck()
    {
        while (!Input.GetKeyDown(Player.JumpKey))
        {
            yield return null;
        }

        gameObject.SetActive(false);
    }
}
