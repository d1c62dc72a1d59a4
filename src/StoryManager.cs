/*
 * Wraps one ink Story built from a JSON text asset and pushes its output to the dialog view and
 * the stage. Continue pulls one line at a time. Lines containing ">>>>" go to InkParser as
 * commands, and "speaker::text" lines also tell StageManager who is speaking. Each line's tags are
 * then parsed into stage commands such as expression, move, exit or stage. When the story cannot
 * continue, it shows the choices, or an error line if there are none. StartStory must run before
 * the other members, because they all read the story it creates.
 */
using UnityEngine;
using Ink.Runtime;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class StoryManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake without checks, so the last StoryManager to wake is the one Instance returns.
    /// </summary>
    private static StoryManager _instance;
    private Story _story;

    [SerializeField] private TextAsset inkJSONAsset;

    private string currentSpeaker = "";

    public static StoryManager Instance { get { return _instance; } }
    public Story story { get { return _story; } }

    /// <summary>
    /// Raised on each StartStory before the first line is shown, so listeners can set themselves up
    /// on the new Story.
    /// </summary>
    public static event System.Action<Story> OnCreateStory;


    void Awake()
    {
        _instance = this;
    }

    public void StartStory()
    {
        // A new Story replaces any earlier one, and observers registered on the old one do not
        // carry over.
        _story = new Story(inkJSONAsset.text);
        OnCreateStory?.Invoke(story);

        EventManager.TriggerEvent("StoryInitialized");

        Continue();
    }

    public void ObserveVariable(string variable, Ink.Runtime.Story.VariableObserver OnChange)
    {
        _story.ObserveVariable(variable, OnChange);
    }

    public void StopObservingVariable(string variable, Ink.Runtime.Story.VariableObserver OnChange)
    {
        _story.RemoveVariableObserver(OnChange, variable);
    }


    /// <summary>
    /// Returns the raw ink value as an object; callers cast it.
    /// </summary>
    public object GetVariableState(string variable)
    {
        return story.variablesState[variable];
    }

    public bool HasPlayerNameStartingVowel()
    {
        string vowels = "aeiouáàâäéèêëîïóòôöõúùûüæœ";
        // Lowercases with French culture rules and tests only the first character, so accented
        // initials count as vowels. The name must not be empty, since [0] on an empty string
        // throws.
        return vowels.IndexOf(GetPlayerName().ToLower(new CultureInfo("fr-FR"))[0]) >= 0;
    }

    public string GetPlayerName()
    {
        // The cast assumes the ink variable PLAYER_NAME holds a string.
        return (string)story.variablesState["PLAYER_NAME"];
    }

    public void GoToKnot(string knotIn)
    {
        // Jumps to an ink path and shows its first output right away.
        story.ChoosePathString(knotIn);
        Continue();
    }

    public void GoToKnot(string knotIn, object arguments)
    {
        // Passes the single object as the knot's argument; true resets the ink call stack before
        // the jump.
        story.ChoosePathString(knotIn, true, new object[] { arguments });
        Continue();
    }

    public void EvaluateFunction(string function, string param)
    {
        // The function's return value is discarded, so this is used only for its effects on story
        // state.
        story.EvaluateFunction(function, new object[] { param });
    }

    public void SetVariable(string variable, object value)
    {
        story.variablesState[variable] = value;
    }

    public void Continue()
    {
        if (story.canContinue)
        {
            // Each call advances one line. An empty line is not displayed but its tags are still
            // parsed.
            string text = story.Continue();

            // Return if empty
            if (!string.IsNullOrEmpty(text))
            {
                if (text.Contains(">>>>")) // The line we received was actually a command that could affect other lines
                {
                    // A false result means the command (or a callback it starts) continues the
                    // story itself, so the line is not printed.
                    if (InkParser.ParseAsFunction(text))
                    {
                        // Recursion pulls the next line at once; the return also skips the command
                        // line's own tags.
                        Continue();
                        return;
                    }
                }
                else
                {
                    // Input is re-enabled before each shown line, undoing the block set in
                    // WaitThenContinue.
                    DialogView.Instance.ToggleClickInput(true);
                    UpdateDialog(text);
                }
            }

            // Tags belong to the line just read, so they run after it is displayed, for example a
            // speaker line followed by its expression tag.
            ParseAllCurrentTags();
        }
        else if(story.currentChoices.Count>0)
        {
            // CHOICES, by continuing until the choices, 
            DialogView.Instance.ToggleClickInput(true);
            DialogView.Instance.ShowChoices();
        }
        else // If no choices, then story has ended!
        {
            DialogView.Instance.ToggleClickInput(true);
            DialogView.Instance.UpdateDialog("ERREUR\u00A0: L’histoire ne peut pas se poursuivre et aucun choix de dialogue n’est disponible");
        }
    }

    private void UpdateDialog(string text)
    {
        text = text.Trim();

        if (text.Contains('€'))
        {
            // For a name starting with a vowel, every € becomes a typographic apostrophe,
            // otherwise "e " (e plus a space), so one ink line serves both spellings.
            string replace = HasPlayerNameStartingVowel() ? "’" : "e ";
            text = text.Replace("€", replace);
        }

        if(text.Contains('@'))
        {
            string[] female = { "amy", "blaze", "rouge" };
            string player = GetPlayerName().ToLower().Replace(" ", "");
            // The player name is lowercased with spaces removed before being checked against a
            // fixed list; a match turns every @ into "A", anything else into "E".
            string replace = female.Contains(player) ? "A" : "E";
            text = text.Replace("@", replace);
        }

        // Exactly one "::" splits speaker and line, e.g. "Name :: Hi" gives speaker "name". No
        // separator, or more than one, shows the whole text with no speaker and clears
        // currentSpeaker.
        string[] splitString = text.Split( "::");
        if(splitString.Length==2)
        {
            DialogView.Instance.UpdateDialog(splitString[0].Trim(), splitString[1].Trim());
            // Lowercased speaker; tags that name no character act on it.
            currentSpeaker = SanitizeString(splitString[0]);
            StageManager.Instance.CharacterSpeaks(currentSpeaker);
        }
        else
        {
            DialogView.Instance.UpdateDialog(text);
            currentSpeaker = "";
        }
    }

    public void DelayedContinue(float delay = 0.5f)
    {
        // Pauses progression and snapshots the game state, so the delayed continue can tell
        // whether anything changed meanwhile.
        EventManager.TriggerEvent("PauseStoryProgression", new() { { "pauseStoryProgression", true } });
        StartCoroutine(WaitThenContinue(delay, GameManager.Instance.GetCurrentStateSnapshot()));
    }

    IEnumerator WaitThenContinue(float delay, GameManager.GameStateSnapshot gameStateSnapshot)
    {
        DialogView.Instance.ToggleClickInput(false);

        yield return new WaitForSeconds(delay);

        // When the snapshot is out of date, nothing further happens here: input and progression
        // are not restored by this coroutine.
        if (GameManager.Instance.IsStateSnapshotUpToDate(gameStateSnapshot))
        {
            DialogView.Instance.ToggleClickInput(true);

            EventManager.TriggerEvent("PauseStoryProgression", new() { { "pauseStoryProgression", false } });
            Continue();
        }
    }

    public void ParseAllCurrentTags()
    {
        if (story.currentTags.Count > 0)
        {
            foreach (string tag in story.currentTags)
            {
                ParseTag(tag);
            }
        }
    }

    private void ParseTag(string tag)
    {
        Debug.Log("Found Tag " + tag);
        bool parsedTag = false;

        // Tags are colon-separated: part 0 is the command and part 1 its argument, usually
        // "character_value", or just "value" for the current speaker.
        string[] splitTag = tag.Split(':');
        string debugParam = "Parse as command: " + SanitizeString(splitTag[0]) + "  parameters: ";
        for (int i = 1; i < splitTag.Length; i++)
        {
            debugParam += SanitizeString(splitTag[i]) + ", ";
        }
        Debug.Log(debugParam);

        if (splitTag.Length>=2)
        {
            if (SanitizeString(splitTag[0]) == "expression")
            {
                // "expression: Name_Happy" gives character "name" and expression "happy". A value
                // with no underscore, or with more than one, is applied whole to currentSpeaker.
                string[] param = SanitizeString(splitTag[1]).Split("_");
                if (param.Length == 2)
                {
                    StageManager.Instance.SetExpression(SanitizeString(param[0]), SanitizeString(param[1]));
                }
                else
                {
                    StageManager.Instance.SetExpression(currentSpeaker, SanitizeString(splitTag[1]));
                }
                parsedTag = true;
            }
            else if (SanitizeString(splitTag[0]) == "face")
            {
                string[] param = SanitizeString(splitTag[1]).Split("_");
                if (param.Length == 2)
                {
                    StageManager.Instance.FaceDirection(SanitizeString(param[0]), SanitizeString(param[1]));
                }
                else StageManager.Instance.FaceDirection(currentSpeaker, SanitizeString(splitTag[1]));
                parsedTag = true;
            }
            else if (SanitizeString(splitTag[0]) == "enter")
            {
                StageManager.Instance.EnterCharacter(SanitizeString(splitTag[1]));
                parsedTag = true;
            }
            else if (SanitizeString(splitTag[0]) == "animateinfrom")
            {
                // Defaults are the current speaker and an empty direction; "animateinfrom:left"
                // animates the speaker from the left, "animateinfrom:x_inplace" animates x in
                // place.
                string param="", character = currentSpeaker;
                if (splitTag.Length > 1)
                {
                    string[] rest = SanitizeString(splitTag[1]).Split("_");
                    if(rest.Length>1)
                    {
                        character = SanitizeString(rest[0]);
                        param = SanitizeString(rest[1]);
                    }
                    else param = SanitizeString(rest[0]);
                }
                StageManager.Instance.AnimateCharacterIn(character, param);
                parsedTag = true;
            }
            else if (SanitizeString(splitTag[0]) == "exit")
            {
                // exit:allinstant clears the stage, exit:all_left exits everyone to the left, and
                // exit:x_right exits one character; a missing direction passes "".
                string[] param = SanitizeString(splitTag[1]).Split("_");
                string mode = SanitizeString(param[0]);

                string direction = (param.Length>1)?SanitizeString(param[1]):"";
                if (mode == "allinstant") StageManager.Instance.ClearCharacters();
                else if (mode == "all") StageManager.Instance.ExitAllCharacters(direction);
                else
                {
                    StageManager.Instance.ExitCharacter(mode, direction);
                }
                parsedTag = true;
            }
            else if (SanitizeString(splitTag[0]) == "move")
            {
                // Move tags are space-separated key:value tokens, e.g. "move:x to:center
                // from:left". The whole tag is lowercased and split on spaces, so a name
                // containing a space breaks into separate tokens.
                string[] param = SanitizeString(tag).Split(" ");

                string from = "", to = "", character = "";
                foreach (string p in param)
                {
                    if (p.Contains("from:")) from = p.Replace("from:", "").Trim();
                    else if (p.Contains("to:")) to = p.Replace("to:", "").Trim();
                    else if (p.Contains("move:")) character = p.Replace("move:", "").Trim();
                }

                // Enter and move run once, after every token is parsed.
                if (string.IsNullOrWhiteSpace(character)) character = currentSpeaker;

                // The character is entered before moving, so a move tag can also bring a new
                // character onto the stage.
                StageManager.Instance.EnterCharacter(character);
                StageManager.Instance.MoveCharacter(character, to, from);
                parsedTag = true;

                Debug.Log("move " + character + " to " + to + ", from " + from);
            }
            else if (SanitizeString(splitTag[0]) == "stage")
            {
                // The argument is split on "_" before lowercasing, and each part is sanitized
                // afterwards. A named character is entered before being positioned.
                string[] param = splitTag[1].Trim().Split("_");
                if (param.Length == 2)
                {
                    StageManager.Instance.EnterCharacter(SanitizeString(param[0]));
                    StageManager.Instance.PositionCharacter(SanitizeString(param[0]), SanitizeString(param[1]));
                }
                else StageManager.Instance.PositionCharacter(currentSpeaker, SanitizeString(splitTag[1].Trim()));
                parsedTag = true;
            }
            else if (SanitizeString(splitTag[0]) == "bringfront")
            {
                // Only bringfront:x with exactly one argument acts; extra parts do nothing but the
                // tag still counts as parsed.
                if(splitTag.Length==2)
                {
                    StageManager.Instance.BringToFront(SanitizeString(splitTag[1]));
                }
                parsedTag = true;
            }
        }
        else
        {
            // Tags without an argument act on the current speaker.
            if (SanitizeString(splitTag[0]) == "animatein")
            {
                StageManager.Instance.AnimateCharacterIn(currentSpeaker, "");
                parsedTag = true;
            }
            else if (SanitizeString(splitTag[0]) == "bringfront")
            {
                StageManager.Instance.BringToFront(currentSpeaker);
                parsedTag = true;
            }
        }
       

        if (!parsedTag)
        {
            Debug.LogError("Failed to parse tag[" + tag + "]");
        }
    }

    /// <summary>
    /// Returns the trimmed text after a single colon, or "" when the tag has no colon or more than
    /// one.
    /// </summary>
    private string GetTagParam(string tagIn)
    {
        string result = "";
        string[] splitTag = tagIn.Split(":");
        if (splitTag.Length == 2)
        {
            result = splitTag[1].Trim();
        }
        return result;
    }

    private string SanitizeString(string stringIn)
    {
        return stringIn.ToLower().Trim();
    }

    public void LoadStoryState(string inkJson, bool inConversation)
    {
        // Replaces the ink runtime state with the saved JSON; nothing is shown or continued here.
        story.state.LoadJson(inkJson);
    }
}
