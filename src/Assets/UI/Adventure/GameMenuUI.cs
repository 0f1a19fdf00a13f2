/*
 * Shows the in-game settings menu and routes to keyboard setup, save, load, bug report and quit.
 * OnGUI is a small state machine on m_mode: Default draws the menu, while Save and Load open the
 * slot chooser once and move to the matching Select state. The Select states draw nothing until
 * the chooser's cancel callback returns to Default. Start builds the button list with Ok last,
 * which DefaultMenu handles apart from the rest, and sets whether save and load are allowed for
 * the current mission.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameMenuUI : UIDialog
{
    public UIDialog KeyboardConfig;
    public UIDialog SaveSlotDialog;
    public Rect MenuRect;
    private ButtonInfo[] Buttons;
    public bool SaveLoadEnabled;
    public Rect SaveLoadBG;
    public Action OnLoad;
    public Action OnSave;
    private MenuMode m_mode;
    private List<string> m_saveGameInfo;

    private void Start()
    {
        // Ok must stay the last entry: DefaultMenu lays out every other button in a row and draws
        // the last one on its own at the bottom-right.
        this.Buttons = new ButtonInfo[] { GameUI.CreateButtonInfo("Keyboard", "Keyboard", IconTypes.Keyboard, KeyCommand.None), GameUI.CreateButtonInfo("Load", "Load Game", IconTypes.Load, KeyCommand.None), GameUI.CreateButtonInfo("Save", "Save Game", IconTypes.Save, KeyCommand.None), GameUI.CreateButtonInfo("Bug", "Send Bug Report", IconTypes.Bug, KeyCommand.None), GameUI.CreateButtonInfo("Quit", "Exit the Game", IconTypes.Quit, KeyCommand.None), GameUI.CreateButtonInfo("Ok", string.Empty, IconTypes.Ok, KeyCommand.Ok) };
        GameObject obj2 = GameObject.Find("AdventureManager");
        if (null != obj2)
        {
            // Save and load are off during ClearMini missions and when no AdventureManager object
            // exists.
            MissionManager component = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
            this.SaveLoadEnabled = component.CurrentMission != MissionType.ClearMini;
        }
        else
        {
            this.SaveLoadEnabled = false;
        }
    }

    private void OnGUI()
    {
        GameUI.Setup();
        switch (this.m_mode)
        {
            case MenuMode.Default:
                this.DefaultMenu();
                break;

            case MenuMode.Load:
                this.LoadGame();
                // Moving to LoadSelect straight away keeps the chooser from being opened again on
                // the next OnGUI pass.
                this.m_mode = MenuMode.LoadSelect;
                break;

            case MenuMode.Save:
                this.SaveGame();
                this.m_mode = MenuMode.SaveSelect;
                break;
        }
    }

    private void LoadGame()
    {
        ChooseLoadSaveSlotUI mui1 = UIManager.ShowDialog(this.SaveSlotDialog) as ChooseLoadSaveSlotUI;
        mui1.IsLoading = true;
        // Loading may pick an autosave slot; the chooser reports which kind was picked through the
        // autosave flag.
        mui1.AllowAutoSave = true;
        mui1.OnCancel = delegate {
            this.m_mode = MenuMode.Default;
        };
        mui1.OnSlotChosen = delegate (int slot, bool autosave) {
            if (this.OnLoad != null)
            {
                this.OnLoad();
            }
            // The menu is closed and destroyed only when an OnDone handler is set; the load runs
            // either way.
            if (this.OnDone != null)
            {
                this.OnDone();
                UnityEngine.Object.Destroy(base.gameObject);
            }
            if (autosave)
            {
                SaveLoadXml.LoadAutoSaveGame(slot);
            }
            else
            {
                SaveLoadXml.LoadGame(slot);
            }
        };
    }

    private void SaveGame()
    {
        ChooseLoadSaveSlotUI mui1 = UIManager.ShowDialog(this.SaveSlotDialog) as ChooseLoadSaveSlotUI;
        mui1.IsLoading = false;
        mui1.AllowAutoSave = false;
        mui1.OnCancel = delegate {
            this.m_mode = MenuMode.Default;
        };
        mui1.OnSlotChosen = delegate (int slot, bool autosave) {
            if (this.OnSave != null)
            {
                this.OnSave();
            }
            if (this.OnDone != null)
            {
                this.OnDone();
                UnityEngine.Object.Destroy(base.gameObject);
            }
            // Records the chosen slot in FlowController, then saves to that recorded slot.
            FlowController.Instance.SaveSlot = slot;
            SaveLoadXml.SaveGame(FlowController.Instance.SaveSlot);
            MessageLog.AddMessage("Game Saved");
        };
    }

    private void DefaultMenu()
    {
        GUI.Box(this.MenuRect, string.Empty);
        Rect rect = GUI.skin.box.border.Remove(this.MenuRect);
        GameUI.BeginGroup(rect);
        GameUI.Label(rect.width * 0.5f, GameUI.ButtonSpacing, "Settings", TextAlignment.Center);
        float y = 22f;
        float num2 = 18f;
        GameUI.Label(8f, y, "Music");
        // Each slider writes its value to PlayerPrefs on every GUI pass, so the settings persist
        // without a separate apply step.
        FlowController.MusicVolume = GUI.HorizontalSlider(new Rect(64f, y + 2f, rect.width - 80f, 16f), FlowController.MusicVolume, 0f, 1f);
        PlayerPrefs.SetFloat("MusicVolume", FlowController.MusicVolume);
        y += num2;
        GameUI.Label(8f, y, "Effects");
        FlowController.SoundVolume = GUI.HorizontalSlider(new Rect(64f, y + 2f, rect.width - 80f, 16f), FlowController.SoundVolume, 0f, 1f);
        PlayerPrefs.SetFloat("SoundVolume", FlowController.SoundVolume);
        y += num2;
        // An extra half-row gap separates the audio sliders from the speed and gamma sliders.
        y += num2 * 0.5f;
        GameUI.Label(8f, y, "Speed");
        FlowController.MovementSpeed = GUI.HorizontalSlider(new Rect(64f, y + 2f, rect.width - 80f, 16f), FlowController.MovementSpeed, 0.5f, 4f);
        PlayerPrefs.SetFloat("MovementSpeed", FlowController.MovementSpeed);
        y += num2;
        GameUI.Label(8f, y, "Gamma");
        FlowController.Brightness = GUI.HorizontalSlider(new Rect(64f, y + 2f, rect.width - 80f, 16f), FlowController.Brightness, 0f, 0.5f);
        PlayerPrefs.SetFloat("Brightness", FlowController.Brightness);
        y += num2;
        // Gamma is applied at once as grey ambient light, and only in Adventure mode: 0.25 gives
        // ambient (0.25, 0.25, 0.25).
        if (Game.CurrentMode == GameMode.Adventure)
        {
            float brightness = FlowController.Brightness;
            RenderSettings.ambientLight = new Color(brightness, brightness, brightness, 1f);
        }
        bool state = TutorialManager.Instance.CheckState("TutorialDisabled");
        state = GUI.Toggle(new Rect(8f, y, rect.width - 80f, 16f), state, "     Disable Tutorial");
        TutorialManager.SetState("TutorialDisabled", state);
        // Disabling the tutorial both stores the flag and turns off the TutorialManager component.
        TutorialManager.Instance.enabled = !state;
        // Shared top coordinate for the button row, one button height plus spacing above the inner
        // bottom edge.
        float x = rect.height - GameUI.ButtonSpacing - GameUI.ButtonHeight;
        // Starting offset for the row holding every button but the last. An inner width of 400,
        // button width 60, spacing 4 and five row buttons give (400 - 64*5)/2 = 40.
        float num5 = (rect.width - ((GameUI.ButtonWidth + GameUI.ButtonSpacing) * (this.Buttons.Length - 1))) / 2f;
        for (int i = 0; i < (this.Buttons.Length - 1); i++)
        {
            GameUI.ButtonOptions disabled = GameUI.ButtonOptions.Normal;
            if ("Save" == this.Buttons[i].Name || "Load" == this.Buttons[i].Name)
            {
                // Save and Load stay visible but are drawn disabled when SaveLoadEnabled is false.
                disabled = this.SaveLoadEnabled ? disabled : GameUI.ButtonOptions.Disabled;
            }
            if (GameUI.Button(num5, x, this.Buttons[i], disabled))
            {
                switch (this.Buttons[i].Name)
                {
                    case "Keyboard":
                        UIManager.ShowDialog(this.KeyboardConfig);
                        // The group is closed before the early return, so BeginGroup and EndGroup
                        // stay paired.
                        GameUI.EndGroup();
                        return;

                    case "Save":
                        this.m_mode = MenuMode.Save;
                        break;

                    case "Load":
                        this.m_mode = MenuMode.Load;
                        break;

                    case "Quit":
                        GameUI.ShowDialogYesNo("Quit Game?", "Do you wish to quit?\n\nUnsaved progress will be lost", choice =>
                        {
                            // The confirmation dialog reports the pressed button by name, and only
                            // Ok quits.
                            if (choice == "Ok")
                            {
                                Application.Quit();
                            }
                        });
                        break;

                    case "Bug":
                        this.PrepareBugReport();
                        break;
                }
            }
            num5 += GameUI.ButtonHeight + GameUI.ButtonSpacing;
        }
        // The Cancel key closes the menu the same way Ok does, but only when an OnDone handler
        // exists.
        if ((GameUI.Button(rect.width - GameUI.ButtonWidth - GameUI.ButtonSpacing, rect.height - GameUI.ButtonHeight - GameUI.ButtonSpacing, this.Buttons[this.Buttons.Length - 1], GameUI.ButtonOptions.Normal) || GameUI.KeyPressed(KeyCommand.Cancel)) && (this.OnDone != null))
        {
            this.OnDone();
            UnityEngine.Object.Destroy(base.gameObject);
        }
        GameUI.EndGroup();
    }

    /// <summary>
    /// Builds a query string with the app version, plus the world Id and size when a world exists,
    /// plus the dungeon style name and seed in Adventure mode, then opens it with
    /// Application.OpenURL.
    /// </summary>
    private void PrepareBugReport()
    {
        string str = "http://bugs.example/bugs.php?";
        str = str + "version=" + GoogleAnalytics.Instance.AppVersion;
        if (null != Game.World)
        {
            str = str + "&world=" + Game.World.GenerationSettings.Id;
            str = str + "&worldSize=" + Game.World.GenerationSettings.WorldSize;
        }
        if (Game.CurrentMode == GameMode.Adventure)
        {
            Dungeon component = GameObject.Find("Dungeon").GetComponent<Dungeon>();
            str = str + "&dungeonType=" + component.Style.name;
            str = str + "&dungeonId=" + component.Seed;
        }
        Application.OpenURL(str);
    }

    /// <summary>
    /// Save and Load are one-shot states that open the chooser; SaveSelect and LoadSelect wait for
    /// its callbacks.
    /// </summary>
    private enum MenuMode
    {
        Default,
        Save,
        SaveSelect,
        Load,
        LoadSelect
    }
}
