/*
 * Item asset data; Init stores name and description and derives NameSafe, the key InventoryDB
 * looks items up by.
 */
using System;
using UnityEngine;

[Serializable]
public class InventoryItem : ScriptableObject
{
    public string Name;
    public string NameSafe;
    public string AssetAddress;
    public string Description;

    public Sprite ThumbnailCloseup;
    public Sprite ZoomCloseupOverride;

    public void Init(string nameIn, string descriptionIn)
    {
        Name = nameIn;
        // Lowercases, then strips these characters; example "Old Key's" becomes "oldkeys".
        var toRemove = new[] {"*", " ", "\'", "\"", "\\", "/"};
        NameSafe = nameIn.ToLower();
        foreach (var str in toRemove)
        {
            NameSafe = NameSafe.Replace(str, string.Empty);
        }

        Description = descriptionIn;
    }

    public void SetAddress(string addressIn)
    {
        this.AssetAddress = addressIn;
    }
}
