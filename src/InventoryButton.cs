/*
 * Shows and enables its button only while the Ink Inventory list has at least one entry, using
 * Inventory regardless of the serialized variable name.
 */
using UnityEngine;
using Ink.Runtime;
using UnityEngine.Serialization;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(CanvasGroup))]
public class InventoryButton : InkVariableListener
{

    [SerializeField] private CanvasGroup _canvasGroup;

    protected override string _inkVariable => "Inventory";

    protected override void Evaluate(string varName, object value)
    {
        if (!(value is InkList inventory))
        {
          // A value that is not a list is logged and leaves the button as it was.
          Debug.LogWarning($"Observed update to {varName}, but could not cast it to InkList");
            return;
        }
        ToggleButtonActive(inventory.Keys.Count > 0);
    }

    private void ToggleButtonActive(bool flag)
    {
        _canvasGroup.interactable = flag;
        _canvasGroup.blocksRaycasts = flag;
        _canvasGroup.alpha = flag ? 1 : 0;
    }
}
