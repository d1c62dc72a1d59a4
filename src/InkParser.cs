/*
 * Turns one command line from the story script into a game action and reports whether the story
 * may advance at once. The text is split into a command name and an argument string, and a switch
 * on the name drives StageManager, DialogView, GameManager, AudioManager, InventoryScreen,
 * StoryManager or EventManager. Commands that start fades, screen changes, minigames or waits
 * return false, and the story resumes later through the callbacks they pass (Continue,
 * DelayedContinue) or through whatever handles the events they raise. Several fades raise a
 * "PauseStoryProgression" event with true before the effect, and some raise it again with false
 * when the effect ends. Numbers are parsed with the invariant culture, so "0.5" reads the same
 * under every locale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Globalization;

public static class InkParser
{
    /// <summary>
    /// Returns true when the caller may continue the story right away, and false when the command
    /// takes over resuming it. For example, "Hold(1.5)" splits into "Hold" and "1.5)", the ")" is
    /// removed to give "1.5", DelayedContinue(1.5) is scheduled, and the method returns false.
    /// </summary>
    public static bool ParseAsFunction(string text)
    {
        // Starts true. Cases that only change visuals, audio or screens leave it unchanged, so
        // those commands let the story go on.
        bool canContinue = true;
        Debug.Log("Attempting to execute " + text);
        // Removes every ">>>>" marker anywhere in the text, not just a leading one.
        text = text.Replace(">>>>", "");
        // Text with no "(" gives a single entry, so functionText stays empty. Only the piece
        // between the first and second "(" becomes the argument.
        string[] entries = text.Split("(");
        if (entries.Length > 0)
        {
            string functionText = "";
            if (entries.Length > 1)
            {
                // Removes every ")" in the argument, including any inside it, before trimming.
                entries[1] = entries[1].Replace(")", "");
                functionText = entries[1].Trim();
            }
            // Names match exactly and case-sensitively after trimming.
            switch (entries[0].Trim())
            {
                case "ChangeEnvironment":
                    canContinue = false;
                    EventManager.TriggerEvent("MoveToEnvironment", new Dictionary<string, object> {
                        { "DestinationKey", functionText }
                    });
                    break;

                case "EndConversation":
                    canContinue = false;
                    GameManager.Instance.EndConversation(functionText);
                    break;

                case "EstablishingShot":
                    canContinue = false;
                    EventManager.TriggerEvent("DoEstablishingShot", new Dictionary<string, object> {
                        { "Title", functionText }
                    });
                    break;

                // Argument is "duration[, nodialog]". Progression is paused first. With "nodialog"
                // only the fade runs and the pause is lifted at its end. Otherwise FadeFromBlack's
                // callback calls DelayedContinue.
                case "FadeFromBlack":
                    EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object> {
                        { "pauseStoryProgression", true }
                    });

                    // Split always returns at least one element. An empty or unreadable duration
                    // makes TryParse write 0.
                    string[] fadeData = functionText.Split(",");
                    canContinue = false;
                    float fromBlackDuration = 0.0f;
                    if (fadeData.Length > 0)
                    {
                        float.TryParse(fadeData[0],
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out fromBlackDuration);
                    }
                    // For example "1.5, nodialog" gives duration 1.5 and takes the fade-only path.
                    // "1.5" alone takes the FadeFromBlack path.
                    if (fadeData.Length > 1 && fadeData[1].Trim() == "nodialog")
                    {
                        StageManager.Instance.FadeFromBlackOnly(fromBlackDuration, () =>
                        {
                            EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object> {
                                { "pauseStoryProgression", false }
                            });
                        });
                    }
                    else
                    {
                        StageManager.Instance.FadeFromBlack(fromBlackDuration, () =>
                        {
                            StoryManager.Instance.DelayedContinue();
                        });
                    }
                    break;

                // Pauses progression, then resumes through DelayedContinue in the fade's callback.
                // An unreadable duration becomes 0.
                case "FadeFromWhite":
                    canContinue = false;
                    EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object> {
                        { "pauseStoryProgression", true }
                    });
                    float fromWhiteDuration = 0.0f;
                    float.TryParse(functionText,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out fromWhiteDuration);
                    StageManager.Instance.FadeFromWhite(fromWhiteDuration, () =>
                    {
                        StoryManager.Instance.DelayedContinue();
                    });
                    break;

                case "FadeInDialogAndHUD":
                    float fadeInHUDDuration = 0.2f;
                    // An empty or unreadable argument keeps the 0.2 default.
                    if (!float.TryParse(functionText,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out fadeInHUDDuration))
                    {
                        fadeInHUDDuration = 0.2f;
                    }
                    // The click re-enable and the HUD fade wait until the dialog's fade-in
                    // completes, so the HUD fade runs after it, using the same duration.
                    DialogView.Instance.FadeIn(fadeInHUDDuration, () =>
                    {
                        DialogView.Instance.ToggleClickInput(true);
                        GameManager.Instance.ToggleHUD(true, fadeInHUDDuration);
                    });
                    break;

                // Reuses the variable declared in the previous case, since switch sections share
                // one scope. TryParse always assigns it here, so no value carries over.
                case "FadeInHUD":
                    if (!float.TryParse(functionText,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out fadeInHUDDuration))
                    {
                        fadeInHUDDuration = 0.2f;
                    }
                    GameManager.Instance.ToggleHUD(true, fadeInHUDDuration);
                    break;

                case "FadeOutDialogAndHUD":
                    float fadeOutHUDDuration = 0.2f;
                    if (!float.TryParse(functionText,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out fadeOutHUDDuration))
                    {
                        fadeOutHUDDuration = 0.2f;
                    }
                    // Clicks are disabled before the dialog and HUD start fading out together, so
                    // dialog input stops at once.
                    DialogView.Instance.ToggleClickInput(false);
                    DialogView.Instance.FadeOut(fadeOutHUDDuration, true);
                    GameManager.Instance.ToggleHUD(false, fadeOutHUDDuration);

                    break;

                // Shares the variable declared in the previous case. TryParse assigns it before
                // use.
                case "FadeOutHUD":
                    if (!float.TryParse(functionText,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out fadeOutHUDDuration))
                    {
                        fadeOutHUDDuration = 0.2f;
                    }
                    GameManager.Instance.ToggleHUD(false, fadeOutHUDDuration);
                    break;

                // Pauses progression, fades, and in the callback lifts the pause and calls
                // Continue right away rather than DelayedContinue.
                case "FadeToBlack":
                    canContinue = false;

                    EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object> {
                        { "pauseStoryProgression", true }
                    });

                    float fadeToBlackDuration = 0.0f;
                    float.TryParse(functionText,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out fadeToBlackDuration);
                    StageManager.Instance.FadeToBlack(fadeToBlackDuration, () =>
                    {
                        EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object> {
                            { "pauseStoryProgression", false }
                        });
                        StoryManager.Instance.Continue();
                    });
                    break;

                case "FadeToTempBG":
                    // Argument is "background, colour". Exactly two parts use the trimmed second
                    // part as the colour. One part, or three or more, use "black". The first part
                    // is passed untrimmed.
                    string[] tempBgValues = functionText.Split(",");
                    canContinue = false;
                    if (tempBgValues.Length == 2)
                    {
                        StageManager.Instance.FadeToTempBG(tempBgValues[0], tempBgValues[1].Trim());
                    }
                    else
                    {
                        StageManager.Instance.FadeToTempBG(tempBgValues[0], "black");
                    }
                    break;

                // Same sequence as FadeToBlack: pause, fade, then lift the pause and Continue in
                // the callback.
                case "FadeToWhite":
                    canContinue = false;

                    EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object> {
                        { "pauseStoryProgression", true }
                    });
                    float fadeToWhiteDuration = 0.0f;
                    float.TryParse(functionText,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out fadeToWhiteDuration);
                    StageManager.Instance.FadeToWhite(fadeToWhiteDuration, () =>
                    {
                        EventManager.TriggerEvent("PauseStoryProgression", new Dictionary<string, object> {
                            { "pauseStoryProgression", false }
                        });
                        StoryManager.Instance.Continue();
                    });
                    break;

                // These Hide and Show screen commands leave canContinue true, so the caller
                // advances the story itself.
                case "HideArcadeScreenChoices":
                    DialogView.Instance.HideArcadeScreenChoices();
                    break;

                case "HideLibraryMapScreenChoices":
                    DialogView.Instance.HideLibraryMapScreenChoices();
                    break;

                case "HideNameInputScreen":
                    DialogView.Instance.CloseNameEntry();
                    break;

                case "HideWhoDunnitScreenChoices":
                    DialogView.Instance.HideWhoDunnitScreenChoices();
                    break;

                // A positive argument waits that many seconds through DelayedContinue. Zero, a
                // negative value or unreadable text logs a warning and continues at once. Either
                // way this method returns false.
                case "Hold":
                    canContinue = false;
                    float timeToWait = 0.0f;
                    float.TryParse(functionText,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out timeToWait);
                    if (timeToWait > 0)
                    {
                        StoryManager.Instance.DelayedContinue(timeToWait);
                    }
                    else
                    {
                        Debug.LogWarning("Tried to execute Hold but couldn't parse " + functionText + " as float");
                        StoryManager.Instance.Continue();
                    }
                    break;
                case "InitFinalPushMinigame":
                    canContinue = false;
                    // Text that does not parse keeps the 17 default. NumberStyles.Float accepts
                    // forms such as "3.0" only if the value is integral.
                    int providedLevelID = 17;
                    if (!int.TryParse(functionText.Trim(),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out providedLevelID))
                    {
                        providedLevelID = 17;
                    }
                    // The parsed level, or 17 by default, travels only as the event payload.
                    EventManager.TriggerEvent("InitFinalPushMinigame", new Dictionary<string, object> {
                        { "levelID", providedLevelID }
                    });
                    break;

                case "InventoryChoice":
                    // Clicks are disabled and the story resumes from the inventory's close
                    // callback, which calls Continue. The method itself returns false.
                    canContinue = false;
                    DialogView.Instance.ToggleClickInput(false);
                    InventoryScreen.Instance.Open(giveInventoryTutorial: false, () =>
                    {
                        canContinue = true;
                        StoryManager.Instance.Continue();
                    });
                    break;

                case "InventoryTutorial":
                    // Continue runs before clicks are disabled and the tutorial starts. The case
                    // advances the story itself and returns false.
                    canContinue = false;
                    EventManager.TriggerEvent("HighlightInventoryButton", null);
                    StoryManager.Instance.Continue();
                    DialogView.Instance.ToggleClickInput(false);
                    InventoryScreen.Instance.DoInventoryTutorial();
                    break;

                case "KickflipTrain":
                    // Only raises the event. Nothing in this case resumes the story.
                    canContinue = false;
                    EventManager.TriggerEvent("KickflipTrain", null);
                    break;

                case "MoveToScreen":
                    canContinue = false;
                    GameManager.Instance.MoveToScreen(functionText);
                    break;

                case "ParseTags":
                    // Parses the current line's tags and then advances. It returns false because
                    // Continue is already called here.
                    canContinue = false;
                    StoryManager.Instance.ParseAllCurrentTags();
                    StoryManager.Instance.Continue();
                    break;

                case "PlayMusic":
                    // Argument is "name, delay[, overlap]". For example "theme, 2, 0.5" calls
                    // PlayMusicAfterDelay("theme", 2, 0.5). Four or more parts keep overlap at 0.
                    // The name is passed untrimmed.
                    string[] musicData = functionText.Split(",");
                    if (musicData.Length >= 2)
                    {
                        float delayTime = 0.0f;
                        float overlapTime = 0.0f;
                        float.TryParse(musicData[1],
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out delayTime);
                        if (musicData.Length == 3)
                        {
                            float.TryParse(musicData[2],
                            NumberStyles.Float,
                            CultureInfo.InvariantCulture,
                            out overlapTime);
                        }
                        // Unreadable delay or overlap values become 0.
                        AudioManager.Instance.PlayMusicAfterDelay(musicData[0], delayTime, overlapTime);
                    }
                    else
                    {
                        // With no comma, the whole argument is the music name and it plays with 0.
                        AudioManager.Instance.PlayAddressableMusic(functionText, 0.0f);
                    }
                    break;

                case "PlaySFX":
                    AudioManager.Instance.PlayAddressableSFX(functionText);
                    break;

                case "PlayStorySFX":
                    // Same as PlaySFX, but with the storySound flag set.
                    AudioManager.Instance.PlayAddressableSFX(functionText, storySound: true);
                    break;

                case "PrepareTooManyChoices":
                    DialogView.Instance.PrepareForTooManyChoices();
                    break;

                case "ScreenShake":
                    // "magnitude" uses the default duration. "magnitude, duration" shakes only
                    // when the duration parses to 0 or more; an unreadable duration skips the shake.
                    string[] shakeParams = functionText.Split(",");
                    float shakeMagnitude = 0.0f;
                    // An unreadable magnitude becomes 0. Three or more parts fall to the else
                    // branch and use the default duration.
                    float.TryParse(shakeParams[0].Trim(),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out shakeMagnitude);
                    if (shakeParams.Length == 2)
                    {
                        float shakeDuration = -1f;
                        if (float.TryParse(shakeParams[1].Trim(),
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out shakeDuration) && shakeDuration >= 0.0f)
                        {
                            GameManager.Instance.ScreenShake(shakeMagnitude, shakeDuration);
                        }
                    }
                    else
                    {
                        GameManager.Instance.ScreenShake(shakeMagnitude);
                    }
                    break;

                case "SepiaFilter":
                    bool sepiaOn = false;
                    // Only text that bool.TryParse reads as true turns the filter on. Anything
                    // else, including an empty argument, turns it off.
                    bool.TryParse(functionText, out sepiaOn);
                    StageManager.Instance.ToggleSepiaFilter(sepiaOn);
                    break;

                case "SetTrainChaseStartEnd":
                // Expects "start, end" as fractions. For example "0.2, 0.8" sends start 0.2 and
                // end 0.8; "0.2" alone keeps the end at 1. Unreadable values become 0.
                string[] startEnd = functionText.Split(",");
                float start = 0.0f;
                float end = 1.0f;
                float.TryParse(startEnd[0].Trim(), NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out start);
                if (startEnd.Length > 1)
                {
                    float.TryParse(startEnd[1].Trim(), NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out end);
                }
                    // For example "0.2, 0.8" sends start 0.2 and end 0.8 in the event payload.
                    EventManager.TriggerEvent("SetTrainChaseStartEnd", new Dictionary<string, object> {
                        { "start", start },
                        { "end", end }
                    });
                    break;

            case "ShowArcadeScreenChoices":
                    DialogView.Instance.PrepareForArcadeScreenChoices();
                    break;

                case "ShowLibraryMapScreenChoices":
                    DialogView.Instance.PrepareForLibraryMapScreenChoices();
                    break;

                case "ShowNameInputScreen":
                    DialogView.Instance.PrepareForNameEntry();
                    break;

                case "ShowWhoDunnitScreenChoices":
                    DialogView.Instance.PrepareForWhoDunnitScreenChoices();
                    break;

                case "StageHideImage":
                    // The name is passed trimmed and lowercased.
                    StageManager.Instance.HideImage(functionText.Trim().ToLower());
                    break;

                case "StageShowImage":
                    // Accepts "name" (location "closeup"), "location, name", or "location, name,
                    // duration". For example "Left, Bob, 0.5" calls ShowImage("left", "bob", 0.5).
                    // Four or more parts take the single-name path using the first part. Every
                    // form returns false.
                    string[] imgParams = functionText.Split(",");
                    string location = "closeup";
                    if (imgParams.Length == 3)
                    {
                        float imgDuration = 0.0f;
                        float.TryParse(imgParams[2],
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out imgDuration);
                        location = imgParams[0].Trim().ToLower();
                        string name = imgParams[1].Trim().ToLower();
                        canContinue = false; // assume fades and effects never continue
                        StageManager.Instance.ShowImage(location, name, imgDuration);
                    }
                    else
                    {
                        if (imgParams.Length == 2)
                        {
                            location = imgParams[0].Trim().ToLower();
                            functionText = imgParams[1].Trim().ToLower();
                        }
                        else
                        {
                            functionText = imgParams[0].Trim().ToLower();
                        }
                        canContinue = false; // assume fades and effects never continue
                        StageManager.Instance.ShowImage(location, functionText);
                    }
                    break;
                case "StartFinalPushMinigame":
                    // Argument is "level, state[, delay]". An argument with no comma makes
                    // gameStart[1] throw IndexOutOfRangeException.
                    string[] gameStart = functionText.Split(",");
                    int levelID = -1;
                    // On failure TryParse writes 0, not the -1 set just above. NumberStyles.Float
                    // also accepts integral forms such as "3.0".
                    int.TryParse(gameStart[0].Trim(),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out levelID);
                    string state = gameStart[1].Trim();
                    // With a delay, the minigame is scheduled and the method returns true, so the
                    // story goes on meanwhile. Without one it starts at once and returns false.
                    if (gameStart.Length == 3)
                    {
                        float delay = 0.0f;
                        float.TryParse(gameStart[2],
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out delay);
                        GameManager.Instance.StartFinalPushMinigameWithDelay(levelID, state, delay);
                        canContinue = true;
                    }
                    else
                    {
                        canContinue = false;
                        GameManager.Instance.StartFinalPushMinigame(levelID, state);
                    }

                    break;

                case "StartMinigame":
                    canContinue = false;
                    // Argument is "id, state". As in StartFinalPushMinigame, an unreadable id
                    // becomes 0, and a missing comma throws at gameInfo[1].
                    string[] gameInfo = functionText.Split(",");
                    int gameID = -1;
                    int.TryParse(gameInfo[0].Trim(),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out gameID);
                    string initialState = gameInfo[1].Trim();
                    GameManager.Instance.StartMinigame(gameID, initialState);
                    break;

                case "StopMusic":
                    float fadeTime = 0.0f;
                    // An unreadable fade time becomes 0.
                    float.TryParse(functionText,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out fadeTime);
                    AudioManager.Instance.StopMusic(fadeTime);
                    break;

                case "TestLog":
                    DialogView.Instance.TestLog(functionText);
                    break;

                case "UnloadFinalPushMinigame":
                    EventManager.TriggerEvent("UnloadFinalPushMinigame", null);
                    break;

                case "UnloadTooManyChoices":
                    DialogView.Instance.UnloadTooManyChoices();
                    break;
                default:
                    // An unknown name logs a failure and returns early, skipping the success log.
                    // canContinue is still true here because no case has run.
                    Debug.LogWarning("<<<< Execution failed");
                    return canContinue;
            }

            // Reached after every matched case, whatever it set canContinue to.
            Debug.Log("<<<< Execution success!");
        }
        else
        {
            Debug.LogWarning("<<<< Execution failed");
        }
        return canContinue;
    }
}
