/*
 * Base for components that react to one Ink story variable. On enable it evaluates and observes
 * the variable at once, or waits for StoryInitialized if the story is not ready yet; once
 * listening it also re-evaluates on LoadedSaveState. Subclasses override Evaluate and may override
 * _inkVariable, replacing the serialized name.
 */
using UnityEngine;

public class InkVariableListener : MonoBehaviour
{
    [SerializeField] protected string InkVariable;

    protected virtual string _inkVariable => InkVariable;

    protected virtual void OnEnable()
    {
        if (StoryManager.Instance == null || StoryManager.Instance.story == null)
        {
            EventManager.StartListening("StoryInitialized", StartListening);
        }
        else
        {
            StartListening(null);
        }
    }
    
    private void OnDisable()
    {
        if (StoryManager.Instance != null && StoryManager.Instance.story != null)
        {
            // Unsubscribes both events even when only one was subscribed.
            StoryManager.Instance.StopObservingVariable(_inkVariable, Evaluate);
        }

        EventManager.StopListening("StoryInitialized", StartListening);
        EventManager.StopListening("LoadedSaveState", OnSaveStateLoaded);
    }

    protected void StartListening(System.Collections.Generic.Dictionary<string, object> e)
    {
        // Evaluating the current value first brings the component in line with the story before
        // any change arrives.
        Evaluate(_inkVariable,StoryManager.Instance.GetVariableState(_inkVariable));
        StoryManager.Instance.ObserveVariable(_inkVariable, Evaluate);

        EventManager.StartListening("LoadedSaveState", OnSaveStateLoaded);
    }

    private void OnSaveStateLoaded(System.Collections.Generic.Dictionary<string, object> message)
    {
        Evaluate(_inkVariable,StoryManager.Instance.GetVariableState(_inkVariable));
    }

    protected virtual void Evaluate(string varName, object value)
    {
        Debug.LogWarning($"Tried to evaluate Ink Variable {_inkVariable}, but {gameObject.name}'s Ink Variable Listener hasn't implemented an override!");
    }
}
