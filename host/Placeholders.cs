/*
 * Hands placeholder assets to Addressables.HostRegister under the keys the main scene loads: one
 * sprite atlas per character holding a sprite name for every expression, a few stage and
 * background sprites, music and sound clips, and two inventory items. The portrait atlases and the
 * save-menu atlas in SaveThumbnails both build their sprite names from the fixed name arrays
 * below, so adding a character, expression or place there adds sprites everywhere at once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.U2D;

/// <summary>
/// Blank placeholder art and sound for the main scene's Addressables catalog: portrait atlases,
/// stage images, music and sound clips, and the inventory items (label "InventoryItem").
/// </summary>
public static class Placeholders
{
    public static readonly string[] Characters = { "amy", "knuckles", "tails", "rouge", "conductor", "train" };
    public static readonly string[] Expressions = { "default", "happy", "angry", "sad", "surprised", "worried", "smile" };
    public static readonly string[] Places = { "Name_Entry", "Library", "Lounge", "Final_Push" };

    public static void RegisterArt()
    {
        foreach (string character in Characters)
        {
            // The key and the atlas name are both "portraits/" plus the character, and each sprite
            // name joins character and expression, e.g. "portrait_amy_happy"; six characters times
            // seven expressions give 42 sprite names in six atlases.
            Addressables.HostRegister("portraits/" + character, new SpriteAtlas("portraits/" + character,
                Expressions.Select(expression => "portrait_" + character + "_" + expression).ToArray()));
        }

        foreach (string image in new[] { "carnet", "bd_1", "bd_2" })
        {
            Addressables.HostRegister("StageImages/" + image, new Sprite(image));
        }
        Addressables.HostRegister("TempBG/souvenir", new Sprite("souvenir"));

        foreach (string music in new[] { "quai", "bibliotheque", "salon", "dreamgear" })
        {
            Addressables.HostRegister("Music/" + music, new AudioClip(music, 60));
        }
        foreach (string sound in new[] { "coup", "souvenir", "Emerald", "Exit_SS" })
        {
            Addressables.HostRegister("SFX/" + sound, new AudioClip(sound));
        }

        // Both items are registered under the one key InventoryItem, not under a key per item.
        Addressables.HostRegister("InventoryItem", Item("Billet", "Un billet de train pour le Train des Rêves.", "objet_billet"));
        Addressables.HostRegister("InventoryItem", Item("Carnet", "Le carnet du chef de bord, plein de notes et d’un plan.", "objet_carnet"));
    }

    /// <summary>The save menu's thumbnails, one per place the story visits.</summary>
    public static SpriteAtlas SaveThumbnails()
    {
        // One sprite name per entry of Places, e.g. "save_thumb_Library", so four names in one
        // atlas.
        return new SpriteAtlas("miniatures", Places.Select(place => "save_thumb_" + place).ToArray());
    }

    private static InventoryItem Item(string name, string description, string thumbnail)
    {
        InventoryItem item = ScriptableObject.CreateInstance<InventoryItem>();
        item.Init(name, description);
        // This comes after Init so that NameSafe is read from the initialised item.
        item.name = item.NameSafe;
        item.ThumbnailCloseup = new Sprite(thumbnail);
        return item;
    }
}
