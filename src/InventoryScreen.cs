/*
 * Runs a modal inventory panel reachable through a static Instance. Awake registers the instance,
 * hides both the thumbnail template and the panel, and wires the close button. Open clears the
 * selection, throws away the previous thumbnails and clones the template once per entry of the
 * story's "Inventory" list, fetching each item's data from InventoryDB by its name. Clicking a
 * thumbnail routes to Select, which keeps at most one thumbnail highlighted and fills the name and
 * description texts. Close hides the panel and runs the callback stored by the last Open no more
 * than once.
 */
using System;
using System.Collections.Generic;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the items of the ink list "Inventory" as thumbnails; clicking one selects it and shows its
/// name and description. Closing hides the screen and runs the opener's callback once.
/// </summary>
public class InventoryScreen : MonoBehaviour
{
    /// <summary>
    /// Set only in Awake, so Instance is null until this component has awoken.
    /// </summary>
    private static InventoryScreen _instance;
    public static InventoryScreen Instance => _instance;

    [SerializeField] private InventoryItemThumbnailView thumbnailTemplate;
    [SerializeField] private TextMeshProUGUI itemNameText;
    [SerializeField] private TextMeshProUGUI itemDescriptionText;
    [SerializeField] private GameObject tutorialRoot;
    [SerializeField] private Button closeButton;

    private readonly List<InventoryItemThumbnailView> thumbnails = new List<InventoryItemThumbnailView>();
    private InventoryItemThumbnailView selectedThumbnail;
    private Action _onClose;

    private void Awake()
    {
        _instance = this;
        thumbnailTemplate.gameObject.SetActive(false);
        closeButton.onClick.AddListener(Close);
        gameObject.SetActive(false);
    }

    public void Open(bool giveInventoryTutorial, Action onClose)
    {
        _onClose = onClose;
        gameObject.SetActive(true);
        tutorialRoot.SetActive(giveInventoryTutorial);
        // Clearing the selection before the old thumbnails are destroyed un-highlights the
        // selected one while it still exists and empties both texts.
        Select(null);

        foreach (var thumbnail in thumbnails)
        {
            Destroy(thumbnail.gameObject);
        }
        // The list is emptied at once, even though destroying the objects may be deferred, so no
        // stale thumbnail is ever selected again.
        thumbnails.Clear();

        InkList inventory = StoryManager.Instance.GetVariableState("Inventory") as InkList;
        // Each key's itemName is both the lookup key into InventoryDB and the label passed to the
        // thumbnail.
        foreach (InkListItem item in inventory.Keys)
        {
            InventoryItemThumbnailView thumbnail = Instantiate(thumbnailTemplate, thumbnailTemplate.transform.parent);
            thumbnail.gameObject.SetActive(true);
            // The lambda captures this iteration's own local, so each click selects its own
            // thumbnail.
            thumbnail.Init(InventoryDB.Instance.GetItem(item.itemName), item.itemName, () => Select(thumbnail));
            thumbnails.Add(thumbnail);
        }
    }

    public void DoInventoryTutorial()
    {
        // The tutorial variant shows the tutorial root and, on close, turns dialog click input
        // back on.
        Open(true, () => DialogView.Instance.ToggleClickInput(true));
    }

    public void Close()
    {
        gameObject.SetActive(false);
        // The callback is taken and cleared before it runs, so a second Close does nothing and a
        // callback that reopens the screen keeps its new callback.
        Action onClose = _onClose;
        _onClose = null;
        onClose?.Invoke();
    }

    private void Select(InventoryItemThumbnailView thumbnail)
    {
        if (selectedThumbnail != null)
        {
            selectedThumbnail.SetSelected(false);
        }
        selectedThumbnail = thumbnail;
        if (thumbnail != null)
        {
            thumbnail.SetSelected(true);
        }
        itemNameText.text = thumbnail != null ? thumbnail.ItemData.Name : "";
        itemDescriptionText.text = thumbnail != null ? thumbnail.ItemData.Description : "";
    }
}
