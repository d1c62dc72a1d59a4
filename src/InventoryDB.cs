/*
 * Maps each InventoryItem's NameSafe to the item. Awake creates the empty dictionary and Start
 * loads every asset labelled InventoryItem into it asynchronously, so GetItem returns null for
 * unknown names and until that load completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class InventoryDB : MonoBehaviour
{
    [SerializeField] private Dictionary<string, InventoryItem> _itemsDB;
    
    private static InventoryDB _instance;
    public static InventoryDB Instance => _instance;

    private AsyncOperationHandle<IList<InventoryItem>> loadWithSingleKeyHandle;
    
    private void Awake()
    {
        _instance = this;
        _itemsDB = new Dictionary<string, InventoryItem>();
    }

    private void Start()
    {
        var opHandle = Addressables.LoadAssetsAsync<InventoryItem>("InventoryItem", null);
        opHandle.Completed += objects =>
        {
            foreach (var inventoryItem in objects.Result)
            {
                // Add throws on a duplicate NameSafe, stopping the rest of the loop.
                _itemsDB.Add(inventoryItem.NameSafe, inventoryItem);
            }
        };
    }

    public InventoryItem GetItem(string name)
    {
        if (_itemsDB.ContainsKey(name))
        {
            return _itemsDB[name];
        }

        return null;
    }
}
