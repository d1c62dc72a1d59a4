using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Affiche un onglet d'activation/déscativation du mode assisté
/// </summary>
public class AssistModeActiveToggle : MonoBehaviour
{
    // L'onglet d'activation/desactivation
    [SerializeField] private TextMeshProUGUI tabText;


    /// <summary>
    /// Sets the label before the first enable, so the text is right even if this object starts
    /// inactive.
    /// </summary>
    private void Awake()
    {
        UpdateDisplay();
    }


    private void OnEnable()
    {
        // Refreshes on every enable because preference changes made while disabled are not heard.
        UpdateDisplay();
        EventManager.StartListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }


    private void OnDisable()
    {
        EventManager.StopListening("PlayerPrefUpdated", OnPlayerPrefUpdated);
    }


    /// <summary>
    /// Met à jour l'affichage du mode assisté suite à une mise à jour des PlayerPrefs
    /// </summary>
    /// <param name="message">Paramètres de l'event</param>
    private void OnPlayerPrefUpdated(Dictionary<string, object> message)
    {
        // Events without a key are ignored; any other key leaves the label unchanged.
        if (!message.ContainsKey("PlayerPrefKey")) return;

        string preferenceKey = (string)message["PlayerPrefKey"];

        if (preferenceKey == "MinigameInvincibility" ||
            preferenceKey == "MinigameNoFloorGaps" ||
            preferenceKey == "MinigameSpeed" ||
            preferenceKey == "MinigameRingsRequired")
        {
            UpdateDisplay();
        }
    }


    /// <summary>
    /// Met à jour l'affichage du mode assisté
    /// </summary>
    private void UpdateDisplay()
    {
        // The size tag is TextMeshPro rich text, so the word shows smaller on a second line.
        string activeString = AssistModeActive() ? "\n<size=70%>ACTIVÉ</size>" : "";
        tabText.text = "Mode assisté" + activeString;
    }


    /// <summary>
    /// Indique si une des options du mode assisté est active
    /// </summary>
    private bool AssistModeActive()
    {
        // Assist counts as on when either switch is above zero or either multiplier is below its
        // default of 1; values above 1 do not count.
        return PlayerPrefs.GetInt("MinigameInvincibility", 0) > 0 ||
               PlayerPrefs.GetInt("MinigameNoFloorGaps", 0) > 0 ||
               PlayerPrefs.GetFloat("MinigameSpeed", 1f) < 1f ||
               PlayerPrefs.GetFloat("MinigameRingsRequired", 1f) < 1f;
    }
}
