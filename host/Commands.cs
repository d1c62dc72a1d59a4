/*
 * Turns one typed command line into an action on the running UI, then returns the printed screen.
 * Run trims the line, lowercases the verb and hands both to Execute. Execute returns null on
 * success or a usage message; on success Run lets Settle seconds of frames pass before printing,
 * and on a usage message it prints the message after "? " without settling. Numbered commands
 * resolve N against the list ScreenPrinter.Controls gives at that moment, counted from 1. The
 * hover command keeps the last hovered control in a static field, so the next hover can send it a
 * pointer exit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The player's commands: each one acts on the screen as a mouse or keyboard would, then runs
/// half a second of frames so loads and short fades land, and returns the screen.
/// click N, type N TEXT, submit N, pick N I, hover N, key K, hold K SECONDS, wait SECONDS,
/// tile ROW LANE [shift] (level editor).
/// </summary>
public static class Commands
{
    /// <summary>
    /// Seconds of frames run after every command that succeeds, on top of any time the command
    /// itself ran.
    /// </summary>
    public const float Settle = 0.5f;

    /// <summary>
    /// The control the last hover command entered; it stays set across commands until another hover
    /// replaces it.
    /// </summary>
    private static Selectable hovered;

    /// <summary>Runs one command line; returns the screen after it, or a message starting with "?".</summary>
    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line runs no frames and calls nothing else; it only reprints the screen.
        if (words.Length == 0)
        {
            return ScreenPrinter.Print();
        }
        // Called before the command acts and before any of its frames run.
        ScreenPrinter.MarkSounds();
        string error = null;
        try
        {
            // Only the verb is lowercased; the arguments keep their case. The trimmed line goes
            // along so that type can recover its text with the inner spaces.
            error = Execute(words[0].ToLowerInvariant(), words, line.Trim());
        }
        catch (Exception e)
        {
            // As the engine's event system does, an exception thrown by a control's handler is
            // logged and play goes on.
            Debug.LogException(e);
        }
        // A thrown exception leaves error null, so the command still counts as done: frames settle
        // and the screen is printed. Only a usage message skips the settle.
        if (error != null)
        {
            return "? " + error + "\n";
        }
        EngineHost.Run(Settle);
        return ScreenPrinter.Print();
    }

    private static string Execute(string verb, string[] words, string line)
    {
        switch (verb)
        {
            case "wait":
                // wait takes exactly one number, and TryNumber rejects negatives, so "wait -1"
                // reports the usage.
                if (words.Length != 2 || !TryNumber(words[1], out float seconds))
                {
                    return "wait SECONDES";
                }
                EngineHost.Run(seconds);
                return null;

            case "key":
            case "hold":
                // key takes two words and hold takes three. The key name is matched against
                // KeyCode ignoring case, so "key return" and "key Return" both give
                // KeyCode.Return.
                if (words.Length != (verb == "key" ? 2 : 3) || !Enum.TryParse(words[1], true, out KeyCode key))
                {
                    return verb == "key" ? "key TOUCHE (Space, Return, LeftArrow, ...)" : "hold TOUCHE SECONDES";
                }
                // Without a duration, key holds for a single frame.
                float held = EngineHost.FrameTime;
                if (verb == "hold" && !TryNumber(words[2], out held))
                {
                    return "hold TOUCHE SECONDES";
                }
                Input.HostSetKey(key, true);
                // Math.Max keeps the key down for at least one frame, so "hold Space 0" still
                // presses it. The key is released only after those frames, and Run then adds the
                // settle time with the key up.
                EngineHost.Run(Math.Max(held, EngineHost.FrameTime));
                Input.HostSetKey(key, false);
                return null;

            case "tile":
                if (words.Length < 3 || !int.TryParse(words[1], out int row) || !int.TryParse(words[2], out int lane))
                {
                    return "tile RANG VOIE [shift]";
                }
                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "RunnerWorkbench")
                {
                    return "pas d’éditeur de niveaux dans cette scène";
                }
                // The fourth word must be exactly "shift" in lower case to pass true; any other
                // fourth word passes false.
                RunnerScenes.ClickEditorTile(row, lane, words.Length > 3 && words[3] == "shift");
                return null;
        }

        // Every other verb needs a control number as its second word, so an unhandled verb with a
        // number is checked against the control list first. For example, "foo 3" on a screen with
        // two controls reports the missing control, not the unknown verb.
        if (words.Length < 2 || !int.TryParse(words[1], out int number))
        {
            return "commande inconnue : " + line + " (click N, type N TEXTE, submit N, pick N I, hover N, key K, hold K S, wait S, tile R V, quit)";
        }
        // The list is fetched again on each command, and N is 1-based, so N = 1 takes index 0.
        List<Selectable> controls = ScreenPrinter.Controls();
        if (number < 1 || number > controls.Count)
        {
            return "pas de contrôle n°" + number;
        }
        Selectable control = controls[number - 1];

        switch (verb)
        {
            case "click":
                // Buttons have their onClick listeners invoked directly, toggles flip isOn, and
                // input fields are focused. A click on any other kind of control changes nothing
                // and still succeeds.
                if (control is Button button)
                {
                    button.onClick.Invoke();
                }
                else if (control is Toggle toggle)
                {
                    toggle.isOn = !toggle.isOn;
                }
                else if (control is TMP_InputField clickedField)
                {
                    clickedField.ActivateInputField();
                }
                return null;

            case "type":
                if (!(control is TMP_InputField field))
                {
                    return "le contrôle n°" + number + " n’est pas un champ";
                }
                // The text is what follows the number, spaces included; nothing clears the field.
                int start = line.IndexOf(words[1], line.IndexOf(' ')) + words[1].Length;
                // For "type 3 hello world", the first space is at 4, "3" is found at 5 and start
                // is 6, so the text taken from 7 is "hello world". For "type 3", start equals the
                // line length and the field is set to empty.
                field.text = start < line.Length ? line.Substring(start + 1) : "";
                return null;

            case "submit":
                if (!(control is TMP_InputField submitted))
                {
                    return "le contrôle n°" + number + " n’est pas un champ";
                }
                // onSubmit is invoked with the field's current text, whether or not the field has
                // focus.
                submitted.onSubmit.Invoke(submitted.text);
                return null;

            case "pick":
                if (!(control is TMP_Dropdown dropdown) || words.Length != 3 || !int.TryParse(words[2], out int option))
                {
                    return "pick N I (le contrôle doit être une liste ; I est le numéro d’option affiché)";
                }
                dropdown.value = option;
                return null;

            case "hover":
                // A pointer exit goes only to a different, previously hovered control. Hovering
                // the same control twice sends a second enter and no exit.
                if (hovered != null && hovered != control)
                {
                    foreach (IPointerExitHandler handler in hovered.GetComponents<IPointerExitHandler>())
                    {
                        // The pointer events are built with no event system behind them.
                        handler.OnPointerExit(new PointerEventData(null));
                    }
                }
                hovered = control;
                foreach (IPointerEnterHandler handler in control.GetComponents<IPointerEnterHandler>())
                {
                    handler.OnPointerEnter(new PointerEventData(null));
                }
                return null;
        }
        return "commande inconnue : " + verb;
    }

    private static bool TryNumber(string text, out float value)
    {
        // A comma is accepted as the decimal separator and parsing is culture-invariant, so "1,5"
        // and "1.5" both give 1.5. Negative numbers fail.
        return float.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= 0;
    }
}
