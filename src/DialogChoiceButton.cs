/*
 * Prepares a dialog choice button from raw text: an optional trailing ">>>> … Choice" tag is cut
 * off and matched case-insensitively against the serialized types to pick the backing sprite, each
 * trailing '+' widens the button by 100 units, then the click handler is attached.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary> choix d'après les tags - ça contraint les artistes à mettre un tag spécifique en fin de texte </summary>
public class DialogChoiceButton : MonoBehaviour
{
    [Serializable] public struct ChoiceType
    {
        public string Type;
        public Sprite Sprite;
    }
    [SerializeField] List<ChoiceType> availableTypes;

    #region Refs
    [Header("UI Refs")]
    [SerializeField] private Button _button;
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private Image _backing;
    #endregion Refs

    /// <summary> Initialise le texte + les events pour le bouton </summary>
    public void Initialize(string text, UnityAction onClick)
    {
        string linkType = "";

        // Anchored at the end; the greedy ".*" takes everything from the first ">>>>" onward, so
        // "Go >>>> Danger Choice" leaves text "Go" and type "Danger".
        var match = ">>>>.*Choice$";
        if (Regex.IsMatch(text, match))
        {
            linkType = Regex.Match(text, match).Value;
            text = text.Replace(linkType, "").Trim();
            linkType = linkType.Replace(">>>>", "");
            linkType = linkType.Replace("Choice", "");
            linkType = linkType.Trim();
        }
        // For example, "Oui++" displays "Oui" and widens the button by 200.
        while (text.EndsWith('+'))
        {
            text = text.Remove(text.Length - 1);
            _button.GetComponent<RectTransform>().sizeDelta += new Vector2(100, 0);
        }
        _text.text = text;

        if (!string.IsNullOrEmpty(linkType))
        {
            foreach (var type in availableTypes)
            {
                // If several entries match, the last one's sprite wins.
                if(string.Equals(type.Type, linkType, StringComparison.OrdinalIgnoreCase))
                {
                    _backing.sprite = type.Sprite;
                }
            }
        }
            
        _button.onClick.AddListener(onClick);
    }
}
