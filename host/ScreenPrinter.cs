using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Prints the screen as the player sees it: texts, images (their sprite, or their colour), and
/// numbered controls, in drawing order. What is inactive, under a CanvasGroup with alpha 0, fully
/// transparent, outside the 1920 x 1080 frame, or covered by a later opaque full-frame image is
/// left out. A control gets a number when it can take a click (active, enabled, interactable and
/// under no CanvasGroup that forbids it); one that cannot is shown as inactive. Its label is the
/// text inside it, then the sprites inside it in brackets.
/// </summary>
public static class ScreenPrinter
{
    private const float HalfWidth = 960, HalfHeight = 540;

    private class Entry
    {
        public string line;
        public Selectable control;
    }

    private static int soundsShown;

    /// <summary>From now on the screen lists the sounds started after this point (called as each command starts).</summary>
    public static void MarkSounds()
    {
        soundsShown = AudioSource.HostLog.Count;
    }

    /// <summary>The numbered controls, in the order Print numbers them (control 1 first).</summary>
    public static List<Selectable> Controls()
    {
        return Collect().Where(entry => entry.control != null).Select(entry => entry.control).ToList();
    }

    public static string Print()
    {
        var text = new StringBuilder();
        int number = 0;
        foreach (Entry entry in Collect())
        {
            text.AppendLine(entry.control != null ? "[" + (++number) + "] " + entry.line : entry.line);
        }
        string runner = RunnerScenes.RunnerStatusLine();
        if (runner != null)
        {
            text.AppendLine(runner);
        }
        // Sounds started since the last command began.
        for (int i = soundsShown; i < AudioSource.HostLog.Count; i++)
        {
            text.AppendLine("♪ " + AudioSource.HostLog[i]);
        }
        return text.ToString();
    }

    private static List<Entry> Collect()
    {
        var entries = new List<Entry>();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            Walk(root.transform, 1f, true, entries);
        }
        return entries;
    }

    private static void Walk(Transform transform, float alpha, bool clickable, List<Entry> entries)
    {
        GameObject go = transform.gameObject;
        if (!go.activeSelf || Mathf.Approximately(transform.localScale.x * transform.localScale.y, 0))
        {
            return;
        }
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        if (group != null && group.enabled)
        {
            alpha *= group.alpha;
            clickable &= group.interactable && group.blocksRaycasts;
        }

        Selectable control = go.GetComponent<Selectable>();
        if (control != null && control.enabled && OnScreen(transform))
        {
            bool canClick = clickable && control.interactable;
            if (canClick || alpha > 0.01f)
            {
                string line = Describe(control) + (canClick ? "" : " (inactif)");
                entries.Add(new Entry { line = line, control = canClick ? control : null });
            }
            return;
        }

        if (alpha > 0.01f)
        {
            foreach (Graphic graphic in go.GetComponents<Graphic>())
            {
                string line = Show(graphic, alpha);
                if (line == null)
                {
                    continue;
                }
                if (Covers(graphic, alpha))
                {
                    // Everything drawn before an opaque full-frame image is hidden behind it.
                    entries.Clear();
                }
                entries.Add(new Entry { line = line });
            }
        }

        if (alpha > 0.01f && go.GetComponent<HorizontalLayoutGroup>() != null && transform.childCount > 0)
        {
            entries.Add(new Entry { line = "— rangée —" });
        }
        foreach (Transform child in transform)
        {
            Walk(child, alpha, clickable, entries);
        }
    }

    /// <summary>What a graphic shows, or null when it shows nothing.</summary>
    private static string Show(Graphic graphic, float alpha)
    {
        if (!graphic.enabled || graphic.color.a * alpha < 0.01f || !OnScreen(graphic.transform))
        {
            return null;
        }
        if (graphic is TMP_Text label)
        {
            string shown = Visible(label);
            return shown.Length == 0 ? null : "« " + shown + " »";
        }
        if (graphic is Image image)
        {
            if (image.sprite != null && image.sprite.name.Length == 0)
            {
                // An unnamed sprite is a transparent placeholder.
                return null;
            }
            StageCharacter character = image.transform.parent != null ? image.transform.parent.GetComponent<StageCharacter>() : null;
            if (character != null && image.sprite != null)
            {
                return Portrait(character, image);
            }
            if (image.sprite != null)
            {
                return "Image " + image.sprite.name + Glow(image);
            }
            return "Couleur " + Clean(image.name) + " " + Hex(image.color) + Alpha(image.color.a * alpha);
        }
        return null;
    }

    private static string Portrait(StageCharacter character, Image image)
    {
        StageCharacter.State state = character.GetState();
        RectTransform rect = (RectTransform)character.transform;
        string line = "Portrait " + image.sprite.name + " x=" + Mathf.RoundToInt(rect.anchoredPosition.x);
        line += state.FaceDirection < 0 ? " tourné à droite" : " tourné à gauche";
        line += rect.anchoredPosition.y > 15 ? ", parle" : ", écoute";
        return line + Alpha(image.color.a);
    }

    private static string Describe(Selectable control)
    {
        switch (control)
        {
            case TMP_InputField field:
                return "Champ « " + field.text + " »";
            case TMP_Dropdown dropdown:
                string option = dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : "";
                var options = dropdown.options.Select((entry, index) => index + " " + entry.text);
                return "Liste « " + option + " » (options : " + string.Join(", ", options) + ")";
            case Toggle toggle:
                return "Case « " + Label(control) + " »" + (toggle.isOn ? " (cochée)" : "");
            default:
                EditorTile tile = control.GetComponent<EditorTile>();
                if (tile != null)
                {
                    // A level editor tile: its row and lane (as `tile ROW LANE` takes them), its kind and projectile.
                    string projectile = tile.tileProjectile != null ? " + " + Clean(tile.tileProjectile.name) : "";
                    return "Case « " + tile.Row + "," + tile.Lane + " " + Clean(tile.name) + projectile + " »";
                }
                return "Bouton « " + Label(control) + " »" + Sprites(control);
        }
    }

    /// <summary>The visible texts inside the control, or its object's name when it has none.</summary>
    private static string Label(Selectable control)
    {
        var texts = control.GetComponentsInChildren<TMP_Text>()
            .Where(text => text.enabled && text.color.a > 0.01f)
            .Select(Visible).Where(text => text.Length > 0).ToList();
        return texts.Count > 0 ? string.Join(" | ", texts) : Clean(control.name);
    }

    private static string Sprites(Selectable control)
    {
        var sprites = control.GetComponentsInChildren<Image>()
            .Where(image => image.enabled && image.sprite != null && image.color.a > 0.01f)
            .Select(image => image.sprite.name + Glow(image))
            .ToList();
        return sprites.Count > 0 ? " [" + string.Join(", ", sprites) + "]" : "";
    }

    /// <summary>" (lueur)" while a HoverEffect makes the image glow.</summary>
    private static string Glow(Image image)
    {
        return image.GetComponent<HoverEffect>() != null && image.material.GetFloat("_GlowScale") > 0 ? " (lueur)" : "";
    }

    /// <summary>The text as shown: without rich-text tags, cut at maxVisibleCharacters, on one line.</summary>
    private static string Visible(TMP_Text text)
    {
        string parsed = Regex.Replace(text.text, "<[^>]*>", "");
        if (text.maxVisibleCharacters < parsed.Length)
        {
            parsed = parsed.Substring(0, Math.Max(0, text.maxVisibleCharacters));
        }
        return parsed.Replace("\n", " / ").Trim();
    }

    private static bool OnScreen(Transform transform)
    {
        if (!(transform is RectTransform rect))
        {
            return true;
        }
        float x = rect.position.x, y = rect.position.y;
        return x - rect.sizeDelta.x / 2 < HalfWidth && x + rect.sizeDelta.x / 2 > -HalfWidth
               && y - rect.sizeDelta.y / 2 < HalfHeight && y + rect.sizeDelta.y / 2 > -HalfHeight;
    }

    private static bool Covers(Graphic graphic, float alpha)
    {
        if (!(graphic is Image) || graphic.color.a * alpha < 0.99f)
        {
            return false;
        }
        RectTransform rect = graphic.rectTransform;
        Vector3 centre = rect.position;
        return centre.x - rect.sizeDelta.x / 2 <= -HalfWidth && centre.x + rect.sizeDelta.x / 2 >= HalfWidth
               && centre.y - rect.sizeDelta.y / 2 <= -HalfHeight && centre.y + rect.sizeDelta.y / 2 >= HalfHeight;
    }

    private static string Hex(Color colour)
    {
        int Channel(float value) => Mathf.RoundToInt(Mathf.Clamp01(value) * 255);
        return "#" + Channel(colour.r).ToString("X2") + Channel(colour.g).ToString("X2") + Channel(colour.b).ToString("X2");
    }

    private static string Alpha(float alpha)
    {
        return alpha < 0.99f ? " (opacité " + alpha.ToString("0.00", CultureInfo.InvariantCulture) + ")" : "";
    }

    private static string Clean(string name)
    {
        return name.Replace("(Clone)", "").Trim();
    }
}
