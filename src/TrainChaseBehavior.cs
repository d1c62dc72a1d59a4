using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The train chasing the player from behind in the final push. Its place along the chase runs
/// from farRow (0) to nearRow (1, right behind the player); over a level it advances from the
/// start fraction to the end fraction as the level's progress goes from 0 to 1.
/// </summary>
public class TrainChaseBehavior : MonoBehaviour
{
    [SerializeField] public IsometricTransform isometricTransform;
    [SerializeField] private float farRow = -26f;
    [SerializeField] private float nearRow = -19f;

    private float _start;
    private float _end;

    private void OnEnable()
    {
        EventManager.StartListening("RunnerUpdateProgress", OnUpdateProgress);
    }

    private void OnDisable()
    {
        EventManager.StopListening("RunnerUpdateProgress", OnUpdateProgress);
    }

    public void SetStartEnd(float start, float end)
    {
        _start = start;
        _end = end;
        Reset();
    }

    /// <summary>
    /// Puts the train back at the start of its chase.
    /// </summary>
    public void Reset()
    {
        PlaceAt(_start);
    }

    private void OnUpdateProgress(Dictionary<string, object> message)
    {
        PlaceAt(Mathf.Lerp(_start, _end, (float)message["progress"]));
    }

    private void PlaceAt(float chaseFraction)
    {
        isometricTransform.SetPos(new Vector2(isometricTransform.IsoPosition.x, Mathf.Lerp(farRow, nearRow, chaseFraction)));
    }
}
