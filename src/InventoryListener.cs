/*
 * Raises OnTrue or OnFalse by whether the Ink Inventory list holds an item named
 * doesInventoryContain, re-evaluated on list changes and after a save loads.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Object = System.Object;

public class InventoryListener : InkVariableListener
{
    [SerializeField] private string doesInventoryContain = "";
    public UnityEvent OnTrue;
    public UnityEvent OnFalse;

    protected override string _inkVariable => "Inventory";

    protected override void Evaluate(string varName, object value)
    {
        if (!(value is Ink.Runtime.InkList inventory))
        {
            // A value that is not an InkList is logged and neither event fires.
            Debug.LogWarning($"Observed update to {varName}, but could not cast it to InkList");
            return;
        }
        if (inventory.ContainsItemNamed(doesInventoryContain))
        {
            OnTrue?.Invoke();
        }
        else
        {
            OnFalse?.Invoke();
        }
    }
}
