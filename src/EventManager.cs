using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named events with Dictionary messages. The listener table lives on a component of the loaded
/// scene, so unloading the scene drops every listener registered in it.
/// </summary>
public class EventManager : MonoBehaviour
{
    private static EventManager _instance;
    private readonly Dictionary<string, Action<Dictionary<string, object>>> eventDictionary =
        new Dictionary<string, Action<Dictionary<string, object>>>();

    // The scene's manager, or null when the scene has none (a destroyed one equals null).
    private static EventManager Current
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<EventManager>();
            }
            return _instance;
        }
    }

    public static void StartListening(string eventName, Action<Dictionary<string, object>> listener)
    {
        Current.eventDictionary.TryGetValue(eventName, out var listeners);
        Current.eventDictionary[eventName] = listeners + listener;
    }

    public static void StopListening(string eventName, Action<Dictionary<string, object>> listener)
    {
        // Called from OnDisable while a scene is torn down, when its manager may be gone.
        if (Current == null || !_instance.eventDictionary.TryGetValue(eventName, out var listeners))
        {
            return;
        }

        listeners -= listener;
        if (listeners == null)
        {
            _instance.eventDictionary.Remove(eventName);
        }
        else
        {
            _instance.eventDictionary[eventName] = listeners;
        }
    }

    public static void TriggerEvent(string eventName, Dictionary<string, object> message = null)
    {
        // The delegate fetched here is a snapshot: listeners added or removed while it runs take
        // effect from the next trigger.
        if (Current != null && _instance.eventDictionary.TryGetValue(eventName, out var listeners))
        {
            listeners.Invoke(message);
        }
    }
}
