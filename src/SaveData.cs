using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Ink.Runtime;
using TMPro;
using System.Globalization;
using Newtonsoft.Json.Linq;

[Serializable]
public class SaveData
{
	public string SaveTime;
	public string StoryState;
	public StageManager.State StageStage;
	public GameManager.GameState GameState;
	public string AudioState;
	public DialogView.DialogState DialogState;
}

[Serializable]
public class SaveDataList
{
	public List<SaveData> DataList;
}

/// <summary>
/// Singleton that drives the save and load menu over a fixed three-slot file. A second instance
/// destroys itself in Awake.
/// </summary>
public class SaveDataManager : MonoBehaviour
{
	// Prefab used to instantiate save data sections
	[SerializeField] SaveFileView saveFileTemplate;

	// Name of active save menu
	[SerializeField] TextMeshProUGUI titleText;

	// Description of active save menu
	[SerializeField] TextMeshProUGUI descriptionText;

	private static SaveDataManager _instance;

	public static SaveDataManager Instance
	{
		get { return _instance; }
	}

	// Awake
	void Awake()
	{
		// Destroy self if another instance of this manager already exists
		if (_instance != null)
		{
			Destroy(gameObject);
		}
		else
		{
			_instance = this;
		}
	}

	// Register listeners for opening save and load menus
	void Start()
	{
		EventManager.StartListening("OpenSaveMenu", OnOpenSaveMenu);
		EventManager.StartListening("OpenLoadMenu", OnOpenLoadMenu);
		// The menu starts hidden after registering, so its listeners stay registered while it is
		// inactive.
		gameObject.SetActive(false);
	}

	// Updates both title names
	void OnOpenSaveMenu(Dictionary<string, object> message)
	{
		Open();
		DisplaySaveFiles();
		titleText.text = "<cspace=-0.025em>SAUVEGARDER</cspace>";
		descriptionText.text = "Sélectionnez un fichier à remplacer";
	}

	// Updates both title names
	void OnOpenLoadMenu(Dictionary<string, object> message)
	{
		Open();
		DisplaySaveFiles(true);
		titleText.text = "CHARGER";
		descriptionText.text = "Sélectionnez un fichier à charger";
	}

	public void OnclickToggleMenuButton()
	{
		if (gameObject.activeSelf)
		{
			Close();
		}
		else
		{
			Open();
		}
	}

	// Opens the Save menu when the Save button is clicked
	void Open()
	{
		EventManager.TriggerEvent("PauseMenuChildUpdated",
			new Dictionary<string, object> {{"isScreenActive", true}});
		gameObject.SetActive(true);
	}

	// Closes the Save menu
	void Close()
	{
		ClearSaveFileViews();
		gameObject.SetActive(false);
		EventManager.TriggerEvent("PauseMenuChildUpdated",
			new Dictionary<string, object> {{"isScreenActive", false}});
	}

	// Displays the save file options in the save menu
	void DisplaySaveFiles(bool isLoadMenu = false)
	{
		ClearSaveFileViews();

		var files = ReadSaveDataFromFile();

		for (int i = 0; i < files.Count; i++)
		{
			// The index is copied per iteration so each closure refers to its own slot, not the
			// final loop value.
			int index = i;
			SaveFileView fileView = Instantiate(saveFileTemplate, saveFileTemplate.transform.parent);
			fileView.gameObject.SetActive(true);

			UnityEngine.Events.UnityAction onClickSave = () =>
			{
				// Saving replaces only this slot in the list and rewrites the whole file
				// containing all three slots.
				files[index] = CreateSaveState();
				WriteSaveDataToFile(files);
				fileView.UpdateInfoText(files[index]);
			};

			UnityEngine.Events.UnityAction onClickLoad = null;
			// Empty slots get no load action, so their button is disabled in the load menu.
			if (!string.IsNullOrEmpty(files[i].StoryState))
			{
				onClickLoad = () =>
				{
					LoadFile(files[index]);
				};
			}

			fileView.Init(index, files[index], isLoadMenu ? onClickLoad : onClickSave);
		}
	}

	// Clears the save data sections in the save menu
	void ClearSaveFileViews()
	{
		// The template is hidden first so the loop removes only spawned views, which are the only
		// active children.
		saveFileTemplate.gameObject.SetActive(false);
		foreach (Transform element in saveFileTemplate.transform.parent)
		{
			if (element.gameObject.activeSelf)
			{
				Destroy(element.gameObject);
			}
		}
	}

	// Creates and returns a save data instance
	SaveData CreateSaveState()
	{
		return new SaveData
		{
			SaveTime = DateTime.Now.ToString("d MMMM yyyy H:mm", new CultureInfo("fr-FR")),
			StoryState = StoryManager.Instance.story.state.ToJson(),
			StageStage = StageManager.Instance.GetState(),
			GameState = GameManager.Instance.GetState(),
			AudioState = AudioManager.Instance.GetState(),
			DialogState = DialogView.Instance.GetState(),
		};
	}

	// Writes and saves save data to the given save data file
	public void WriteSaveDataToFile(List<SaveData> dataInfo)
	{
		string json = JsonUtility.ToJson(new SaveDataList() {DataList = dataInfo});
		File.WriteAllText(Application.persistentDataPath + "/SaveData.data", json);
	}

	// Parses the saved data from the save data file into readable save data
	public List<SaveData> ReadSaveDataFromFile()
	{
		// The result always holds exactly three slots. Missing, unreadable or shorter files leave
		// the remaining slots empty, and extra stored entries are ignored.
		List<SaveData> newData = new List<SaveData>();

		// Initially fill with data slots
		for (int i = 0; i < 3; ++i)
		{
			newData.Add(new SaveData());
		}

		string path = Application.persistentDataPath + "/SaveData.data";

		if (File.Exists(path))
		{
			SaveDataList savedData;
			try
			{
				savedData = JsonUtility.FromJson<SaveDataList>(File.ReadAllText(path));
			}
			catch (ArgumentException)
			{
				savedData = null;
			}

			Debug.Log(path);

			if (savedData != null && savedData.DataList != null)
			{
				for (int i = 0; i < savedData.DataList.Count && i < newData.Count; i++)
				{
					newData[i] = savedData.DataList[i];
				}
			}
		}

		return newData;
	}

	// Loads a selected save data
	public void LoadFile(SaveData data)
	{
		// The story JSON is round-tripped through JObject before loading; invalid JSON throws
		// here, before any manager state changes.
		data.StoryState = JObject.Parse(data.StoryState).ToString();

		// The story, stage, audio, game and dialog states are restored in this order, and both
		// story and dialog take inConversation from the game state.
		StoryManager.Instance.LoadStoryState(data.StoryState, data.GameState.inConversation);
		StageManager.Instance.LoadState(data.StageStage);
		AudioManager.Instance.LoadState(data.AudioState);
		GameManager.Instance.LoadState(data.GameState);
		DialogView.Instance.LoadState(data.DialogState, data.GameState.inConversation);
		GameManager.Instance.ToggleHUD(true);
		EventManager.TriggerEvent("LoadedSaveState", null);
		Close();
	}
}
