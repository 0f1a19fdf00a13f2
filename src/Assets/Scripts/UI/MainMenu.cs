/*
 * Runs the title screen. Each OnGUI pass in Main mode highlights the button under the pointer. On
 * mouse release it switches the menu mode, loads a save or loads the Credits scene. The menu mode
 * decides which button sprites are visible. New Game and Load Game each open a slot dialog for one
 * frame, then move to a waiting mode. A load stores the slot, the auto-save flag and the load flag
 * on FlowController, then loads the Game scene. Saves with a version below 17 first pass through a
 * wizard selection dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MainMenu : MonoBehaviour {
	public AudioClip Music;
	public UIDialog WizardSelectDialog;
	public UIDialog SaveSlotDialog;
	public UIDialog GameCreationDialog;
	public Rect NewGameRect;
	public Rect LoadGameRect;
	public Rect ContinueGameRect;
	public Rect CreditsRect;

	public bool DebugHitBoxes;

	/// <summary>
	/// Highlighted sprites shown while the pointer is over the matching rectangle; the plain
	/// sprites below are shown otherwise.
	/// </summary>
	private Transform m_newGameSelected;
	private Transform m_loadGameSelected;
	private Transform m_continueGameSelected;
	private Transform m_creditsSelected;

	private Transform m_newGame;
	private Transform m_loadGame;
	private Transform m_continueGame;
	private Transform m_credits;

	enum UIMode {
		Main,
		NewGame,
		NewGameSelect,
		LoadGame,
		LoadGameSelect,
		SelectWizard
	}

	/// <summary>
	/// Set in Start only when a last slot is recorded and its save file still exists; it gates the
	/// Continue button.
	/// </summary>
	private bool HasPreviousGame;
	private int LastSaveSlot;
	private bool LastSaveAuto;

	private List<String> m_saveGameInfo;
	public bool DebugHideText;

	/// <summary>
	/// Setting the mode also updates sprite visibility. Main restores the plain buttons, showing
	/// Continue only when there is a previous game. Every other mode hides all eight sprites while
	/// a dialog is open.
	/// </summary>
	private UIMode MainMenuMode {
		get {
			return m_mode;
		}
		set {
			m_mode = value;

			switch(m_mode) {
			case UIMode.Main:
				HideButton(m_newGameSelected);
				HideButton(m_loadGameSelected);
				HideButton(m_continueGameSelected);
				HideButton(m_creditsSelected);

				ShowButton(m_newGame);
				ShowButton(m_credits);
				ShowButton(m_loadGame);

				if (HasPreviousGame) {
					ShowButton(m_continueGame);
				} else {
					HideButton(m_continueGame);
				}

				break;

			default:
			case UIMode.NewGame:
			case UIMode.NewGameSelect:
			case UIMode.LoadGame:
			case UIMode.LoadGameSelect:
			case UIMode.SelectWizard:
				HideButton(m_newGameSelected);
				HideButton(m_loadGameSelected);
				HideButton(m_continueGameSelected);

				
				HideButton(m_newGame);
				HideButton(m_continueGame);
				HideButton(m_loadGame);
				
				HideButton(m_credits);
				HideButton(m_creditsSelected);

				break;
			}

		}
	}

	private ButtonInfo m_settingsButton;
	UIMode m_mode;

	// Use this for initialization
	void Start () {
		m_newGameSelected = transform.FindChild("mainmenu_new_selected");
		m_continueGameSelected = transform.FindChild("continue_selected");
		m_loadGameSelected = transform.FindChild("loadgame_selected");
		m_creditsSelected = transform.FindChild("credits_selected");

		m_newGame = transform.FindChild("mainmenu_new");
		m_continueGame = transform.FindChild("continue");
		m_loadGame = transform.FindChild("loadgame");
		m_credits = transform.FindChild("credits");

		m_settingsButton = GameUI.CreateButtonInfo("Game Settings", IconTypes.Settings);

		LastSaveSlot = -1;
		HasPreviousGame = false;
		// A missing LastSaveAuto key means a manual save; any nonzero stored value means an auto
		// save.
		if (PlayerPrefs.HasKey("LastSaveSlot")) {
			LastSaveSlot = PlayerPrefs.GetInt("LastSaveSlot");
			HasPreviousGame = true;
			LastSaveAuto = false;

			if (PlayerPrefs.HasKey("LastSaveAuto")) {
				LastSaveAuto = PlayerPrefs.GetInt("LastSaveAuto") != 0 ? true : false;
			}


			// The recorded slot may name a file that no longer exists, so the file is checked in
			// the save folder and Continue is dropped if it is absent.
			string filename = LastSaveAuto ? SaveLoadXml.GetAutoSaveGameFile(LastSaveSlot) : SaveLoadXml.GetSaveGameFile(LastSaveSlot);
			filename = Path.Combine(SaveLoadXml.GetSaveFolder(), filename);
			if (!File.Exists(filename)) {
				HasPreviousGame = false;
			}
		}

		Game.SetMode(GameMode.MainMenu);

		// Assigned through the property so the button sprites get their first visibility.
		MainMenuMode = UIMode.Main;
			
		FlowController.Instance.PlayMusic(Music);

		RenderSettings.fog = false;
		RenderSettings.ambientLight = Color.white;
	}

	/// <summary>
	/// Visibility works by moving the sprite's local z to -5000 (hidden) or 100 (shown), keeping x
	/// and y.
	/// </summary>
	void HideButton(Transform t) {
		Vector3 vec = new Vector3(t.localPosition.x, t.localPosition.y, -5000);
		t.localPosition = vec;
	}
	
	void ShowButton(Transform t) {
		Vector3 vec = new Vector3(t.localPosition.x, t.localPosition.y, 100);
		t.localPosition = vec;
	}


	void OnGUI() {
		GameUI.Setup();

		if (MainMenuMode == UIMode.Main) {
			MainMenuGUI();

			// The settings button is placed one button size plus spacing in from the point (320,
			// 240). Disabling this component stops its OnGUI while the game menu is open, and save
			// and load are switched off in that menu.
			if (!DebugHideText && GameUI.Button(320-GameUI.ButtonWidth-GameUI.ButtonSpacing, 240-GameUI.ButtonHeight-GameUI.ButtonSpacing, m_settingsButton)) {
				enabled = false;
				GameMenuUI gmui = UIManager.ShowDialog(UIManager.Instance.GameMenu) as GameMenuUI;
				gmui.SaveLoadEnabled = false;
				gmui.OnDone = () => {
				};
			}
		} else if (MainMenuMode == UIMode.NewGame) {
			// The dialog is opened once and the mode moves on at once; otherwise every OnGUI call
			// would open another dialog.
			NewGameGUI();
			MainMenuMode = UIMode.NewGameSelect;
		} else if (MainMenuMode == UIMode.LoadGame) {
			LoadGameGUI();
			MainMenuMode = UIMode.LoadGameSelect;
		}

		if (!DebugHideText) {
			string versionText = GoogleAnalytics.Instance.AppVersion;
			
			GameUI.Label(316, 0, versionText, TextAlignment.Right);

			GameUI.Label(4, 228, "Copyright 2013-2014 Bluefield Games Inc.");
		}
	}

	void NewGameGUI() {
		ChooseLoadSaveSlotUI choose = UIManager.ShowDialog(SaveSlotDialog) as ChooseLoadSaveSlotUI;
		choose.IsLoading = false;
		choose.AllowAutoSave = false;
		choose.Title = "Choose Game Slot";
		// The chosen slot is stored with LoadGame false, then the creation dialog opens.
		// Cancelling either dialog returns to the main buttons.
		choose.OnSlotChosen = (slot, autoSave) => {
			FlowController.Instance.LoadGame = false;
			FlowController.Instance.SaveSlot = slot;
			UIDialog name = UIManager.ShowDialog(GameCreationDialog);
			name.OnCancel = () => {
				MainMenuMode = UIMode.Main;
			};
		};

		choose.OnCancel = () => {
			MainMenuMode = UIMode.Main;
		};
	}

	/// <summary>
	/// Any value not listed falls through to the Normal text.
	/// </summary>
	string GetWorldSizeDescription(GameWorldSize size) {
		switch(size) {
		case GameWorldSize.Tiny:
			return "Short and simple. A few hours to complete.";
		case GameWorldSize.Small:
			return "A decent size, lots to see.";
		default:
		case GameWorldSize.Normal:
			return "Standard sized world.";
		case GameWorldSize.Large:
			return "Provide dozens of hours of exploration.";
		case GameWorldSize.Huge:
			return "Huge. You have been warned.";
		case GameWorldSize.Enormous:
			return "This world is kind of silly large.";
		}
	}
	/// <summary>
	/// Reads the save version from the slot's info, auto or manual. Versions below 17 first show
	/// the wizard dialog and load only when it reports done; the SelectWizard mode keeps the menu
	/// buttons hidden meanwhile.
	/// </summary>
	void LoadGame(int slot, bool autoSave) {
		int version;
		if (autoSave) {
			version = SaveLoadXml.GetVersionFromInfo(SaveLoadXml.GetAutoSaveGameInfo(slot));
		} else {
			version = SaveLoadXml.GetVersionFromInfo(SaveLoadXml.GetSaveGameInfo(slot));
		}

		if (version < 17) {
			WizardSelectUI wizard = UIManager.ShowDialog(WizardSelectDialog) as WizardSelectUI;
			wizard.OnDone = () => {
				LoadGameNow(slot, autoSave);
			};

			MainMenuMode = UIMode.SelectWizard;
		} else {
			LoadGameNow(slot, autoSave);
		}
	}

	/// <summary>
	/// Sets the load request on FlowController, then leaves the menu by loading the Game scene.
	/// </summary>
	void LoadGameNow(int slot, bool autoSave) {
		FlowController.Instance.LoadGame = true;
		FlowController.Instance.SaveSlot = slot;
		FlowController.Instance.AutoSave = autoSave;
		Application.LoadLevel("Game");
	}

	void LoadGameGUI() {
		ChooseLoadSaveSlotUI choose = UIManager.ShowDialog(SaveSlotDialog) as ChooseLoadSaveSlotUI;
		choose.IsLoading = true;
		choose.AllowAutoSave = true;
		choose.OnSlotChosen = (slot, autoSave) => {
			LoadGame(slot, autoSave);
		};

		choose.OnCancel = () => {
			MainMenuMode = UIMode.Main;
		};
	}

	/// <summary>
	/// Runs each pass in Main mode. For each button, hovering shows the highlighted sprite and
	/// hides the plain one, and a left mouse release triggers it. Continue is handled only when a
	/// previous game exists. Credits loads its scene without the click sound.
	/// </summary>
	void MainMenuGUI() {
		if (NewGameRect.Contains(GameUI.MousePosition)) {
			ShowButton(m_newGameSelected);
			HideButton(m_newGame);
			if (GameUI.GetMouseButtonUp(0)) {
				MainMenuMode = UIMode.NewGame;
				GameUI.Click();
			}
			
		} else {
			ShowButton(m_newGame);
			HideButton(m_newGameSelected);
		}

		if (HasPreviousGame) {
			if (ContinueGameRect.Contains(GameUI.MousePosition)) {
				ShowButton(m_continueGameSelected);
				HideButton(m_continueGame);
				if (GameUI.GetMouseButtonUp(0)) {
					GameUI.Click();
					LoadGame(LastSaveSlot, LastSaveAuto);
				}
			} else {
				ShowButton(m_continueGame);
				HideButton(m_continueGameSelected);
			}
		}

		if (LoadGameRect.Contains(GameUI.MousePosition)) {
			ShowButton(m_loadGameSelected);
			HideButton(m_loadGame);
			if (GameUI.GetMouseButtonUp(0)) {
				GameUI.Click();
				MainMenuMode = UIMode.LoadGame;
			}
		} else {
			ShowButton(m_loadGame);
			HideButton(m_loadGameSelected);
		}

		if (CreditsRect.Contains(GameUI.MousePosition)) {
			ShowButton(m_creditsSelected);
			HideButton(m_credits);
			if (GameUI.GetMouseButtonUp(0)) {
				Application.LoadLevel("Credits");
			}
		} else {
			ShowButton(m_credits);
			HideButton(m_creditsSelected);
		}

		// Draws the four hit rectangles as quarter-opacity boxes.
		if (DebugHitBoxes) {
			GUI.color = new Color(1, 1, 1, 0.25f);
			GUI.Box(NewGameRect, String.Empty);
			GUI.Box(LoadGameRect, String.Empty);
			GUI.Box(ContinueGameRect, String.Empty);
			GUI.Box(CreditsRect, String.Empty);
		}
	}
}
