/*
 * Provides an in-scene editor for runner levels: a grid of clickable tiles, built from a
 * RunnerLevelData loaded from the database, that the user repaints, resizes and then plays or
 * saves. Start wires the input fields and buttons, draws a grid and then loads the level picked in
 * the level-select dropdown. Every resize or load goes through RebuildLevel, which destroys the
 * tile and projectile objects and recreates them from the level data. Tile clicks write into
 * _levelData directly, so the grid objects and the data are kept in step by hand. The edit-mode
 * toggle switches between this grid and the TrackManager playing the same data.
 */
using System.Collections.Generic;
using System.Globalization;
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RunnerLevelEditor : MonoBehaviour
{
	[Header("Database")]
	[SerializeField] private RunnerLevelsDB levelsDB;
	
	[Header("UI Elements")] 
	[SerializeField] private Toggle editMode;
	[SerializeField] private GameObject editorUI;
	[SerializeField] private TMP_InputField levelName;
	[SerializeField] private TMP_InputField speed;
	[SerializeField] private TMP_InputField ringsToWin;
	[SerializeField] private TMP_Dropdown tileTypeDropDown;
	[SerializeField] private TMP_Dropdown levelSelectDropDown;
	[SerializeField] private TextMeshProUGUI dbIdText;
	[SerializeField] private TextMeshProUGUI rowsText;
	[SerializeField] private TextMeshProUGUI timeEstText;
	[SerializeField] private Button saveBtn;
	[SerializeField] private Button saveAsNewBtn;
	
	[SerializeField] private GameObject gameUI;
	
	
	[Header("References")]
	[SerializeField] private Transform levelRoot;
	[SerializeField] private Transform levelTileRoot;
	[SerializeField] private Transform levelProjectileRoot;
	[SerializeField] private Transform tileTypePreview;
	[SerializeField] private GameObject runnerGameRoot;
	[SerializeField] private TrackManager runnerGameTrack;
	/// <summary>
	/// Captured in Start and put back on levelTileRoot whenever a level is picked from the
	/// dropdown.
	/// </summary>
	private Vector3 levelRootStartPos;

	/// <summary>
	/// Working level data: tile clicks, resizes and the input fields write into it, and SaveLevel
	/// hands it to the database.
	/// </summary>
	private RunnerLevelData _levelData;
	[SerializeField] private Color tileColor1;
	[SerializeField] private Color tileColor2;

	private int tilesSpawned = 0;
	private TileType selectedTileType = TileType.Safe1;
	[SerializeField] private ProjectileType selectedProjectileType = ProjectileType.BouncingBall;
	/// <summary>
	/// Indexed [row, lane], like the level data arrays; a tile click swaps its replacement into the
	/// matching cell.
	/// </summary>
	private Tile[,] levelTileObjects;
	private Projectile[,] levelProjectileObjects;

	/// <summary>
	/// Index of the level last picked, restored by PopulateLevelSelect after a save rebuilds the
	/// options.
	/// </summary>
	private int dropdownIndex;

	/// <summary>
	/// BuildLevel first draws the default data, then LevelSelectDropdownChanged replaces it with
	/// the database level at dropdownIndex, so the database must hold a level at that index.
	/// OnEditModeToggled is called once by hand so the panels match the toggle's starting state.
	/// </summary>
	void Start()
	{
		_levelData = new RunnerLevelData();
		levelRootStartPos = levelTileRoot.localPosition;

		levelName.onValueChanged.AddListener(text =>
		{
			_levelData.name = text;
			ValidateSaveable();
		});

		speed.onValueChanged.AddListener(text =>
		{
			// Text that fails to parse leaves the stored value as it was, but the save buttons are
			// still re-checked.
			if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float speed))
			{
				_levelData.speed = speed;
			}
			ValidateSaveable();
		});

		ringsToWin.onValueChanged.AddListener(text =>
		{
			if (int.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out int rings))
			{
				_levelData.ringsToWin = rings;
			}
			ValidateSaveable();
		});

		editMode.onValueChanged.AddListener(t => OnEditModeToggled(editMode));

		var tileTypeDropdownOptions = new List<TMP_Dropdown.OptionData>();
		foreach (TileType type in Enum.GetValues(typeof(TileType)))
		{
			TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(type.ToString());
			tileTypeDropdownOptions.Add(optionData);
		}

		tileTypeDropDown.AddOptions(tileTypeDropdownOptions);

		saveBtn.onClick.AddListener(SaveLevel);
		saveAsNewBtn.onClick.AddListener(SaveLevelAsNew);

		BuildLevel();
		
		runnerGameTrack.Init();
		OnEditModeToggled(editMode);

		PopulateLevelSelect();
		LevelSelectDropdownChanged(levelSelectDropDown);
	}

	// Update is called once per frame
	void Update()
	{
		// Hotkeys are ignored while any text field has focus, so typing a name containing A, E, Z,
		// S, D or Q does not edit the grid.
		bool isInputtingText = levelName.isFocused || speed.isFocused || ringsToWin.isFocused;

		if (editMode.isOn && !isInputtingText)
		{
			if (Input.GetKeyUp(KeyCode.A))
			{
				// A and E step through the tile types and stop at the first and last option
				// instead of wrapping.
				if (tileTypeDropDown.value > 0)
				{
					tileTypeDropDown.value--;
				}
			}

			if (Input.GetKeyUp(KeyCode.E))
			{
				if (tileTypeDropDown.value < tileTypeDropDown.options.Count - 1)
				{
					tileTypeDropDown.value++;
				}
			}

			// Z and S add and remove a row, D and Q add and remove a lane; the removals stop at
			// three.
			if (Input.GetKeyUp(KeyCode.Z))
			{
				AddRow();
			}

			if (Input.GetKeyUp(KeyCode.S))
			{
				RemoveRow();
			}

			if (Input.GetKeyUp(KeyCode.D))
			{
				AddLane();
			}

			if (Input.GetKeyUp(KeyCode.Q))
			{
				RemoveLane();
			}

			// MOVE LEVEL
			float mSpeed = 8;

			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				mSpeed = 50;
			}

			Vector3 targetPos = levelRoot.localPosition;
			if (Input.GetKey(KeyCode.LeftArrow))
			{
				// CartesianToIso(0, -1) is (-1, -0.5), so Left moves the level root by (+1, +0.5)
				// times speed and delta time, and Right moves it the opposite way, which is the
				// direction rows advance in.
				targetPos -= Time.deltaTime * mSpeed * (Vector3)CartesianToIso(new Vector2(0f, -1f));
			}

			if (Input.GetKey(KeyCode.RightArrow))
			{
				targetPos += Time.deltaTime * mSpeed * (Vector3)CartesianToIso(new Vector2(0f, -1f));
			}

			// The position is only written when a key moved it.
			if (Vector3.Distance(targetPos, levelRoot.localPosition) > 0.00001f)
			{
				levelRoot.localPosition = targetPos;
			}
		}
	}

	/// <summary>
	/// Turning edit mode on stops the track; turning it off resets the track and starts it on the
	/// current _levelData, so the unsaved edits are what gets played.
	/// </summary>
	public void OnEditModeToggled(Toggle toggle)
	{
		bool isEditor = toggle.isOn;
		editorUI.SetActive(isEditor);
		gameUI.SetActive(!isEditor);
		levelRoot.gameObject.SetActive(isEditor);
		runnerGameRoot.gameObject.SetActive(!isEditor);
		
		tileTypePreview.gameObject.SetActive(isEditor);
		
		if (toggle.isOn)
		{
			runnerGameTrack.StopLevel();
			return;
		}

		runnerGameTrack.ResetGameToEmpty();
		runnerGameTrack.StartLevel(_levelData, false, true);
	}

	private void BuildLevel()
	{
		levelTileObjects = new Tile[_levelData.numRows, _levelData.numLanes];
		Debug.Log(
			$"Building level with {_levelData.TileData.GetLength(0)} rows and {_levelData.TileData.GetLength(1)} lanes"
		);
		// x walks rows and y walks lanes. Cells form a checkerboard: (0,0) and (1,1) take
		// tileColor1, (0,1) and (1,0) take tileColor2. A projectile is spawned only where
		// ProjectileData is above zero, so 0 means an empty cell.
		for (int x = 0; x < _levelData.TileData.GetLength(0); x++)
		{
			// rows
			for (int y = 0; y < _levelData.TileData.GetLength(1); y++)
			{
				// lanes
				Color col = x % 2 == y % 2 ? tileColor1 : tileColor2;
				// CreateTileAt takes the lane before the row, hence y then x.
				Tile newTile = CreateTileAt((TileType)_levelData.TileData[x, y], y, x,
					col);

				levelTileObjects[x, y] = newTile;
				tilesSpawned += 1;

				if (_levelData.ProjectileData[x, y] > 0)
				{
					Projectile projectile = CreateProjectileAt((ProjectileType)_levelData.ProjectileData[x, y], y, x);

					newTile.GetComponent<EditorTile>().SetProjectile(projectile);
				}
			}
		}
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the old objects stay under the roots
	/// alongside the new ones until then.
	/// </summary>
	private void RebuildLevel()
	{
		foreach (Transform child in levelTileRoot)
		{
			Destroy(child.gameObject);
		}

		foreach (Transform child in levelProjectileRoot)
		{
			Destroy(child.gameObject);
		}

		BuildLevel();
	}

	private Tile CreateTileAt(TileType type, int lane, int row, Color tileCol)
	{
		Tile newTile = Instantiate(runnerGameTrack.GetTilePrefab(type));
		newTile.LevelEditorPreviewInit(tileCol, row);

		newTile.gameObject.SetActive(true);
		newTile.transform.SetParent(levelTileRoot);
		// The lane is negated before conversion: lane 1, row 2 becomes cartesian (-1, 2) and sits
		// at local (3, 0.5).
		newTile.transform.localPosition = CartesianToIso(new Vector2(-lane, row));

		EditorTile tileEditor = newTile.gameObject.AddComponent<EditorTile>();
		// The click callback captures this tile's lane, row, colour and editor component, so each
		// tile knows its own cell without a lookup.
		tileEditor.Init(lane, row, () =>
		{
			Debug.Log($"you clicked tile {row}, {lane}!");
			// Left Shift places the selected projectile on the cell; a plain click replaces the
			// tile with the selected type. Both paths also write the data array.
			if (Input.GetKey(KeyCode.LeftShift))
			{
				Projectile projectile = CreateProjectileAt(selectedProjectileType, lane, row);
				tileEditor.SetProjectile(projectile);
				_levelData.SetProjectileValueAtIndex(row, lane, (int)selectedProjectileType);
			}
			else
			{
				Debug.Log($"We'll now destroy it and replace it with a {selectedTileType}");

				Tile replacementTile = CreateTileAt(selectedTileType, lane, row, tileCol);
				// The replacement takes over the old tile's projectile before the old tile object
				// is destroyed, so repainting keeps projectiles in place.
				replacementTile.GetComponent<EditorTile>().SetProjectile(tileEditor.tileProjectile);
				zSortTile(replacementTile);

				_levelData.SetTileValueAtIndex(row, lane, (int)selectedTileType);
				levelTileObjects[row, lane] = replacementTile;
				Destroy(newTile.gameObject);
			}

			UpdateUI();
		});

		zSortTile(newTile);
		return newTile;
	}

	private Projectile CreateProjectileAt(ProjectileType type, int lane, int row)
	{
		Projectile p = runnerGameTrack.CreateProjectileOfType(type);
		if (p != null)
		{
			p.gameObject.SetActive(true);
			p.transform.SetParent(levelProjectileRoot);
			// The projectile is positioned through its IsometricTransform with the same negated
			// lane, then its depth is sorted from the resulting world position.
			p.IsometricTransform.SetPos(new Vector2(-lane, row));
			zSortTransform(p.transform);
			p.Init();
		}

		return p;
	}

	private void UpdateUI()
	{
		levelName.text = _levelData.name;
		// Shown as the invariant parser above reads them back: no group separators, a dot.
		speed.text = _levelData.speed.ToString("F5", CultureInfo.InvariantCulture);
		ringsToWin.text = _levelData.ringsToWin.ToString("F0", CultureInfo.InvariantCulture);

		dbIdText.text = $"DBID: {_levelData.databaseID}";
		rowsText.text = $"Rows: {_levelData.TileData.GetLength(0)}";
		// The estimate is rows divided by speed: 40 rows at speed 8 shows 5.
		timeEstText.text = $"Est time: {_levelData.TileData.GetLength(0) / _levelData.speed}";

		ValidateSaveable();
	}

	/// <summary>
	/// Called after each save so new or renamed levels appear; SetValueWithoutNotify keeps the
	/// previous pick without reloading it.
	/// </summary>
	private void PopulateLevelSelect()
	{
		levelSelectDropDown.ClearOptions();
		List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
		foreach (var lvl in levelsDB.levels)
		{
			TMP_Dropdown.OptionData optionData =
				new TMP_Dropdown.OptionData($"[{lvl.databaseID}] {lvl.name}");
			options.Add(optionData);
		}

		levelSelectDropDown.options = options;
		levelSelectDropDown.SetValueWithoutNotify(dropdownIndex);
	}

	private void ValidateSaveable()
	{
		saveBtn.interactable = saveAsNewBtn.interactable =
			!string.IsNullOrWhiteSpace(_levelData.name) && _levelData.speed > 0f;
	}

	/// <summary>
	/// Surviving cells keep their values; added cells start at 0, which BuildLevel reads as tile
	/// type 0 with no projectile.
	/// </summary>
	private void ResizeLevel(int newRows, int newLanes)
	{
		var resizedLevel = ResizeArray(_levelData.TileData, newRows, newLanes);
		var resizedProjectiles = ResizeArray(_levelData.ProjectileData, newRows, newLanes);
		_levelData.SetLevelData(resizedLevel, resizedProjectiles);

		RebuildLevel();
		UpdateUI();
	}

	public void AddRow()
	{
		ResizeLevel(_levelData.numRows + 1, _levelData.numLanes);
	}

	public void RemoveRow()
	{
		// Three rows by three lanes is the smallest grid the editor allows.
		if (_levelData.numRows > 3)
			ResizeLevel(_levelData.numRows - 1, _levelData.numLanes);
	}

	public void AddLane()
	{
		ResizeLevel(_levelData.numRows, _levelData.numLanes + 1);
	}

	public void RemoveLane()
	{
		if (_levelData.numLanes > 3)
			ResizeLevel(_levelData.numRows, _levelData.numLanes - 1);
	}

	public void TileDropdownChanged(TMP_Dropdown dropdown)
	{
		// The dropdown index is cast straight to TileType. This matches because Start added the
		// options in Enum.GetValues order, which holds while the enum values run 0, 1, 2 and so
		// on.
		selectedTileType = (TileType)dropdown.value;

		// destroy any other preview objs
		foreach (Transform child in tileTypePreview)
		{
			Destroy(child.gameObject);
		}

		Tile tilePreview = Instantiate(runnerGameTrack.GetTilePrefab(selectedTileType));
		tilePreview.LevelEditorPreviewInit(Color.white, -1);
		tilePreview.gameObject.SetActive(true);
		tilePreview.transform.SetParent(tileTypePreview);
		tilePreview.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Loads into a new RunnerLevelData built from the chosen entry, rebuilds the grid, refreshes
	/// the fields and returns the tile root to its starting position.
	/// </summary>
	public void LevelSelectDropdownChanged(TMP_Dropdown dropdown)
	{
		dropdownIndex = dropdown.value;
		_levelData = new RunnerLevelData(levelsDB.levels[dropdownIndex]);
		RebuildLevel();
		UpdateUI();
		levelTileRoot.localPosition = levelRootStartPos;
	}

	public void SaveLevel()
	{
		levelsDB.Savelevel(_levelData);
		PopulateLevelSelect();
	}

	/// <summary>
	/// Setting databaseID to -1 before saving is the only difference from SaveLevel.
	/// </summary>
	public void SaveLevelAsNew()
	{
		_levelData.databaseID = -1;
		SaveLevel();
	}

	/// <summary>
	/// Unlike the dropdown path, this only rebuilds the grid; the fields and the tile root position
	/// are left as they were.
	/// </summary>
	public void LoadLevel(int id)
	{
		_levelData = new RunnerLevelData(levelsDB.GetlevelByID(id));
		RebuildLevel();
	}

	public void ToggleLevelBrowser()
	{
	}

	public RunnerLevelData[] GetLevelsFromDB()
	{
		return levelsDB.levels.ToArray();
	}

	#region UTIL

	/// <summary>
	/// Maps grid (x, y) to screen (y - x, (x + y) / 2): each cell step moves one unit across and
	/// half a unit vertically, so (0, 1) becomes (1, 0.5).
	/// </summary>
	private Vector2 CartesianToIso(Vector2 cartesian)
	{
		return new Vector2(cartesian.y - cartesian.x, (cartesian.x + cartesian.y) / 2);
	}

	/// <summary>
	/// Inverse of CartesianToIso: screen (3, 0.5) gives back (-1, 2).
	/// </summary>
	private Vector2 IsoToCartesian(Vector2 iso)
	{
		Vector2 cart = new Vector2();
		cart.y = (iso.x + (iso.y * 2)) / 2;
		cart.x = (-iso.x) + cart.y;

		return cart;
	}

	/// <summary>
	/// Copies the overlapping top-left block. Shrinking 5x4 to 4x4 drops row 4; growing to 6x4
	/// leaves row 5 at default(T).
	/// </summary>
	public static T[,] ResizeArray<T>(T[,] original, int rows, int cols)
	{
		var newArray = new T[rows, cols];
		int minRows = Mathf.Min(rows, original.GetLength(0));
		int minCols = Mathf.Min(cols, original.GetLength(1));
		for (int i = 0; i < minRows; i++)
			for (int j = 0; j < minCols; j++)
				newArray[i, j] = original[i, j];
		return newArray;
	}

	private void zSortTile(Tile tile)
	{
		Vector3 pos = tile.transform.position;
		// Depth is taken from the tile's top point rather than its pivot.
		pos.z = zSortWorldPoint(tile.GetTopPoint());
		tile.transform.position = pos;
	}

	private void zSortTransform(Transform subject)
	{
		Vector3 pos = subject.transform.position;
		pos.z = zSortWorldPoint(pos);
		subject.position = pos;
	}

	/// <summary>
	/// Passes the point's height, a band from 14 units below the level root up to the root, and the
	/// depth range 0 to 1 to MathUtils.Map. The band moves with the root as it is panned.
	/// </summary>
	private float zSortWorldPoint(Vector3 pointIn)
	{
		Vector3 root = levelRoot.position;
		float maxY = root.y;
		float minY = root.y - 14;

		float maxDepth = 1f;
		float minDepth = 0f;

		return MathUtils.Map(pointIn.y, minY, maxY, minDepth, maxDepth);
	}

	#endregion
}
