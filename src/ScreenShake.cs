using UnityEngine;

/// <summary>
/// Shakes its transform around where it stood, by up to shake_intensity units each way; the
/// intensity falls by shake_decay per second, so a decay of 0 shakes until the intensity is set
/// to 0.
/// </summary>
public class ScreenShake : MonoBehaviour
{
    public float shake_intensity;
    public float shake_decay;

    private bool shaking;
    private Vector3 restPosition;

    private void Update()
    {
        if (shake_intensity > 0)
        {
            if (!shaking)
            {
                restPosition = transform.localPosition;
                shaking = true;
            }
            transform.localPosition = restPosition + new Vector3(
                Random.Range(-shake_intensity, shake_intensity),
                Random.Range(-shake_intensity, shake_intensity), 0);
            shake_intensity = Mathf.Max(0, shake_intensity - shake_decay * Time.deltaTime);
        }
        else if (shaking)
        {
            transform.localPosition = restPosition;
            shaking = false;
        }
    }
}
