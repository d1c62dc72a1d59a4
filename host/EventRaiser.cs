using UnityEngine;

/// <summary>
/// Stands in for the small menu scripts a scene's buttons call to raise a game event, such as
/// "OpenLoadMenu", which SaveDataManager hears.
/// </summary>
public class EventRaiser : MonoBehaviour
{
    public void Raise(string eventName)
    {
        EventManager.TriggerEvent(eventName);
    }
}
