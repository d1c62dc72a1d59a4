using UnityEngine;
using UnityEngine.UI;
using Ink.Runtime;

public class ArcadeScreen : MonoBehaviour
{
    [SerializeField]
    private Transform arrowAnchor;

    private System.Action onClickAction;
    public void SetOnClickAction(System.Action action)
    {
        this.onClickAction = action;
    }

    /// <summary>
    /// Updates the position of the arrow to the one of the relevent UI element having been hovered
    /// </summary>
    public void OnLineItemHover(Transform itemTransform)
    {
        arrowAnchor.position = itemTransform.position;
    }

    /// <summary>
    /// Makes a ChoiceDecision with StoryManager for the relevent selected UI element
    /// </summary>
    public void OnLineItemClicked(Transform itemTransform)
    {
        if (StoryManager.Instance.story.currentChoices.Count == 0)
        {
            return;
        }

        // The item's sibling position is used as the choice index, so option items must stay in
        // the same order as currentChoices.
        StoryManager.Instance.story.ChooseChoiceIndex(itemTransform.GetSiblingIndex());
        // Runs after the choice is made but before the story advances.
        onClickAction?.Invoke();
        StoryManager.Instance.Continue();
    }
}
