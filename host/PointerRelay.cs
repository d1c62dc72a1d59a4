using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Stands in for Unity's EventTrigger as a scene sets it on a UI element: pointer enter and exit
/// run the listeners stored on onEnter and onExit (HoverEffect's glow, a picker's arrow).
/// </summary>
public class PointerRelay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public UnityEvent onEnter = new UnityEvent();
    public UnityEvent onExit = new UnityEvent();

    public void OnPointerEnter(PointerEventData eventData)
    {
        onEnter.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onExit.Invoke();
    }
}
