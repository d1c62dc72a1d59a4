/*
 * Shows the current ink choices as buttons flowed into horizontal rows under a vertical layout. A
 * click picks that ink choice, runs an optional callback, continues the story and clears the
 * buttons.
 */
using Ink.Runtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TooManyChoices : MonoBehaviour
{
    [Header("Templates")]
    [SerializeField] DialogChoiceButton choiceTemplate;
    [SerializeField] RectTransform horizontalLayoutTemplate;

    [SerializeField] RectTransform layoutParent;


    Action _onClickAction;

    public void ShowChoices(Action onClickAction = null)
    {
        gameObject.SetActive(true);
        _onClickAction = onClickAction;
        // Old rows are removed first so repeated calls do not stack button sets.
        ClearChoices();

        // rowsInLayout counts rows, starting at 1 for this one.
        RectTransform currentRow = Instantiate(horizontalLayoutTemplate, layoutParent);

        List<Choice> currentChoices = StoryManager.Instance.story.currentChoices;

        int rowsInLayout = 1;
        foreach (var choice in currentChoices)
        {
            var button = Instantiate(choiceTemplate, currentRow);
            button.Initialize(choice.text.Trim(), () => OnClickChoiceButton(choice));

            //Handle Size of movement button
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutParent);
            // A button stays in its row while the rebuilt row is narrower than the parent. With
            // more than 13 choices, the first row also wraps once it comes within 180 of the
            // parent width: parent 1000 and row 830 wraps.
            if (currentRow.rect.width < layoutParent.rect.width && !(rowsInLayout==1 && currentChoices.Count > 13 && currentRow.rect.width>=layoutParent.rect.width-180)) // If the button still fits in this row
            {
                continue;
            }
            
            // Create a new layout horizontal group, and move the button to this one
            currentRow = Instantiate(horizontalLayoutTemplate, layoutParent);
            // The button that overflowed moves to the new row.
            button.transform.SetParent(currentRow);
            rowsInLayout++;
        }

        // Handle choices Layout
        VerticalLayoutGroup choicesLayoutGroup = layoutParent.GetComponent<VerticalLayoutGroup>();
        // With more than six rows, a negative top padding of -40 and tighter spacing pull the rows
        // together.
        if (rowsInLayout > 6)
        {
            choicesLayoutGroup.padding = new RectOffset(0, 0, -40, 0);
            choicesLayoutGroup.spacing = 8;
        }
        else
        {
            choicesLayoutGroup.padding = new RectOffset(0, 0, 10, 0);
            choicesLayoutGroup.spacing = 10;
        }
    }

    private void OnClickChoiceButton(Choice choice)
    {
        // Choose first, because Continue reads the chosen branch; the buttons are cleared last.
        StoryManager.Instance.story.ChooseChoiceIndex(choice.index);
        _onClickAction?.Invoke();
        StoryManager.Instance.Continue();
        ClearChoices();
    }

    public void ClearChoices()
    {
        foreach (Transform child in layoutParent)
        {
            Destroy(child.gameObject);
        }
    }
}
