using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes the UI objects a scene file would hold: rects, images with blank named sprites, texts and
/// buttons. Positions are anchored positions on a 1920 x 1080 canvas centred on 0.
/// </summary>
public static class Ui
{
    public static RectTransform Rect(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 100)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        if (parent != null)
        {
            rect.SetParent(parent, false);
        }
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    public static Image Image(string name, Transform parent, string sprite, float x = 0, float y = 0, float width = 100, float height = 100)
    {
        Image image = Rect(name, parent, x, y, width, height).gameObject.AddComponent<Image>();
        image.sprite = sprite == null ? null : new Sprite(sprite);
        return image;
    }

    public static Image Colour(string name, Transform parent, Color colour, float width = 1920, float height = 1080)
    {
        Image image = Image(name, parent, null, 0, 0, width, height);
        image.color = colour;
        return image;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text, float x = 0, float y = 0, float width = 600, float height = 60)
    {
        TextMeshProUGUI label = Rect(name, parent, x, y, width, height).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>A button with a backing image and, when label is not null, a text child.</summary>
    public static Button Button(string name, Transform parent, string label, float x = 0, float y = 0, float width = 360, float height = 80, string sprite = null)
    {
        Image backing = Image(name, parent, sprite, x, y, width, height);
        Button button = backing.gameObject.AddComponent<Button>();
        if (label != null)
        {
            Text("Texte", backing.transform, label, 0, 0, width, height);
        }
        return button;
    }

    public static CanvasGroup Group(string name, Transform parent, float width = 1920, float height = 1080)
    {
        return Rect(name, parent, 0, 0, width, height).gameObject.AddComponent<CanvasGroup>();
    }
}
