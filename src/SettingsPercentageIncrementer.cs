/*
 * Steps a 0 to 1 setting stored in PlayerPrefs up or down by a fixed amount, clamped to a range,
 * and shows it as a percentage. Each change is written to PlayerPrefs at once and announced with a
 * PlayerPrefUpdated event that carries the key.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPercentageIncrementer : MonoBehaviour
{
	[Header("Values")] [Header("Percentages are 0-1 floats")] [SerializeField]
	private string playerPrefKey;

	[SerializeField] private float defaultValue;
	[SerializeField] private float minValue = .5f;
	[SerializeField] private float maxValue = 1f;
	[SerializeField] private float incrementValue = .1f;
	[SerializeField] private Color textColorActive = Color.blue;
	[SerializeField] private Color textColorInactive = Color.black;
	
	private float percentage = 1f;

	[Header("UI Elements")] 
	[SerializeField] private Button btnLess;
	[SerializeField] private Button btnMore;
	[SerializeField] private TextMeshProUGUI displayText;

	private void Awake()
	{
		percentage = PlayerPrefs.GetFloat(playerPrefKey, defaultValue);
		UpdateDisplay();
	}

	private void OnEnable()
	{
		// The value is read again on every enable, so the display follows the stored value if it
		// changed while this was hidden.
		percentage = PlayerPrefs.GetFloat(playerPrefKey, defaultValue);
		UpdateDisplay();
	}

	public void Decrement()
	{
		ChangeValueBy(-incrementValue);
	}

	public void Increment()
	{
		ChangeValueBy(incrementValue);
	}

	private void ChangeValueBy(float change)
	{
		// With the default fields, 0.5 minus 0.1 clamps back to 0.5.
		percentage = Mathf.Clamp(percentage + change, minValue, maxValue);
		OnPercentageChanged();
	}

	private void UpdateDisplay()
	{
		// The 0% format multiplies by 100 and rounds, so 0.7 shows 70%.
		displayText.text = string.Format(CultureInfo.InvariantCulture,"{0:0%}", percentage);
		displayText.color = Mathf.Approximately(percentage, defaultValue) ? textColorInactive : textColorActive;
		// Each button is disabled once the value reaches its bound.
		btnLess.interactable = percentage > minValue;
		btnMore.interactable = percentage < maxValue;
	}

	private void OnPercentageChanged()
	{
		PlayerPrefs.SetFloat(playerPrefKey, percentage);
		EventManager.TriggerEvent("PlayerPrefUpdated", new Dictionary<string, object>
		{
			{"PlayerPrefKey", playerPrefKey}
		});
		UpdateDisplay();
	}
}
