/*
 * Shows one save slot in the save and load menu. Init sets the slot number and click action, then
 * UpdateInfoText switches between the filled and empty look and fills in the player name, save
 * time, location label and thumbnail. A slot counts as filled only when its StoryState is
 * non-empty.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public class SaveFileView : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI _slotNumber;

	// Name of the player at the time the file was saved
	[SerializeField] private TextMeshProUGUI _playerName;

	// Time of file save
	[SerializeField] private TextMeshProUGUI _dateTime;

	// Current room of player
	[SerializeField] private TextMeshProUGUI _locationName;
	[SerializeField] private Image _playerEnvironmentThumb;

	[SerializeField] private Image _capsuleBacking;
	[SerializeField] private SpriteAtlas _locationThumbSprites;

	[SerializeField] private List<Graphic> _fileWithDataElements;
	[SerializeField] private List<Graphic> _noFileDataElements;
	[SerializeField] private List<Graphic> buttonElements;
	[SerializeField] private Button _button;
	private UnityEngine.Events.UnityAction _onClick;

	public void Init(
		int index = -1,
		SaveData data = null,
		UnityEngine.Events.UnityAction onClick = null
	)
	{
		// Slots are shown 1-based, so the default index -1 displays 0.
		_slotNumber.text = (index + 1).ToString();
		// Clearing listeners first means re-initialising never stacks actions; a null action
		// leaves the button disabled.
		_button.onClick.RemoveAllListeners();
		_onClick = onClick;
		if (_onClick != null)
		{
			_button.onClick.AddListener(_onClick);
		}
		_button.interactable = onClick != null;

		UpdateInfoText(data);
	}

	public void UpdateInfoText(SaveData data)
	{
		foreach (Graphic element in _fileWithDataElements)
		{
			element.enabled = !string.IsNullOrEmpty(data?.StoryState);
		}

		foreach (Graphic element in _noFileDataElements)
		{
			element.enabled = string.IsNullOrEmpty(data?.StoryState);
		}

		foreach (Graphic element in buttonElements)
		{
			element.enabled = _onClick != null;
		}

		// The backing is fully opaque for a filled or clickable slot and drops to 20% alpha only
		// for an empty slot with no action, such as an empty slot in the load menu.
		_capsuleBacking.color = (
			!string.IsNullOrEmpty(data?.StoryState) || _onClick != null
		) ? Color.white : new Color(1f, 1f, 1f, 0.2f);


		if (string.IsNullOrEmpty(data?.StoryState))
		{
			return;
		}

		_playerName.text = data.GameState.playerName;

		// Known environment names get fixed French labels, with three dining-car names sharing
		// one; any other name falls back to a spaced-out form of itself, so CargoHold would show
		// as Cargo Hold.
		switch (data.GameState.environment)
		{
			case "Prologue":
			case "MessyDiningCar":
			case "LockdownDiningCar":
				_locationName.text = "Wagon-restaurant";
				break;
			case "Library":
				_locationName.text = "Bibliothèque";
				break;
			case "DiningCloset":
				_locationName.text = "<cspace=-0.035em>Réserve du restaurant</cspace>";
				break;
			case "SafeRoom":
				_locationName.text = "<cspace=-0.03em>Salle des coffres-forts</cspace>";
				break;
			case "Lounge":
				_locationName.text = "Espace confort";
				break;
			case "Conductor_Car":
				_locationName.text = "Cabine de conduite";
				break;
			case "Final_Push":
				_locationName.text = "Assaut final";
				break;
			default:
				_locationName.text = SplitCamelCase(data.GameState.environment).Replace("_", " ").Trim();
				break;
		}

		if (!string.IsNullOrEmpty(data.SaveTime))
		{
			_dateTime.text = data.SaveTime;
			_dateTime.gameObject.SetActive(true);
		}
		else
		{
			_dateTime.gameObject.SetActive(false);
		}

		// The sprite is looked up by the raw environment name, so the atlas needs a save_thumb_
		// sprite for each environment.
		_playerEnvironmentThumb.sprite = _locationThumbSprites.GetSprite("save_thumb_" + data.GameState.environment);
	}

	private string SplitCamelCase(string input)
	{
		// Puts a space before each capital and trims, so MessyDiningCar becomes Messy Dining Car.
		return Regex.Replace(input, "([A-Z])", " $1", RegexOptions.Compiled).Trim();
	}
}
