/*
 * Drives the new-world dialog, which has two views switched by m_mode: the default view picks
 * world size and a difficulty preset, and the customize view edits a private custom preset one
 * slider at a time. The difficulty index runs from 0 up to the preset count, and that extra last
 * value means the custom preset held in m_customSettings. Start must run before OnGUI, since it
 * loads the presets, finds the default preset's index and creates the custom preset. Creating a
 * world stores a random seed, the size and the chosen difficulty in global game state, then
 * destroys the dialog and loads the intro scene.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameCreationUI : UIDialog
{
    public Rect WorldSettingsBGRect;
    public float WorldSettingsTextX;
    public Rect WorldSizeSliderRect;
    public float WorldDifficultyTextX;
    public Rect WorldDifficultySliderRect;
    /// <summary>
    /// Presets from DifficultyPreset.GetPresets; their count also serves as the index that means
    /// Custom.
    /// </summary>
    private DifficultyPreset[] m_difficultySettings;
    /// <summary>
    /// Index into m_difficultySettings, or m_difficultySettings.Length when the custom preset is
    /// selected.
    /// </summary>
    private int m_gameDifficulty;
    private GameWorldSize m_gameWorldSize = GameWorldSize.Small;
    private ButtonInfo m_newWorldButton;
    /// <summary>
    /// Tables that the custom preset's integer fields index into, each with a matching name array
    /// used for the labels.
    /// </summary>
    public DifficultySettings Settings;
    public float CustomizeLabelX;
    public float CustomizeLabelY;
    public float CustomizeSpacing;
    public Rect CustomizeSliderRect;
    /// <summary>
    /// Working preset edited by the customize view; it starts as a fresh instance from Start and is
    /// replaced by a clone when Customize is pressed while a preset is selected.
    /// </summary>
    private DifficultyPreset m_customSettings;
    private Modes m_mode;

    private void Start()
    {
        this.m_difficultySettings = DifficultyPreset.GetPresets();
        this.m_gameDifficulty = Array.IndexOf<DifficultyPreset>(this.m_difficultySettings, DifficultyPreset.GetDefaultPreset());
        this.m_newWorldButton = GameUI.CreateButtonInfo("Create World", IconTypes.World);
        this.m_customSettings = ScriptableObject.CreateInstance<DifficultyPreset>();
    }

    /// <summary>
    /// Any value outside the listed sizes falls back to the Normal text.
    /// </summary>
    private string GetWorldSizeDescription(GameWorldSize size)
    {
        switch (size)
        {
            case GameWorldSize.Tiny:
                return "Short and simple. A few hours to complete.";

            case GameWorldSize.Small:
                return "A decent size, lots to see.";

            case GameWorldSize.Normal:
                return "Standard sized world.";

            case GameWorldSize.Large:
                return "Provide dozens of hours of exploration.";

            case GameWorldSize.Huge:
                return "Huge. You have been warned.";

            case GameWorldSize.Enormous:
                return "This world is kind of silly large.";
        }
        return "Standard sized world.";
    }

    private string GetModeName()
    {
        Modes mode = this.m_mode;
        return ((mode != Modes.CustomizeDifficulty) ? "World Generation" : "Customize Difficulty");
    }

    private void OnGUI()
    {
        GameUI.Setup();
        GUI.Box(this.WorldSettingsBGRect, string.Empty);
        // Inner area of the background box once the box style's border is removed; the title and
        // the bottom buttons are placed relative to it.
        Rect rect = GUI.skin.box.border.Remove(this.WorldSettingsBGRect);
        GameUI.Label(rect.x + (rect.width * 0.5f), rect.y + 4f, this.GetModeName(), TextAlignment.Center);
        switch (this.m_mode)
        {
            case Modes.Default:
                GameUI.Label(this.WorldSettingsTextX, this.WorldSizeSliderRect.y, "Size: " + this.m_gameWorldSize);
                // With a thumb size of 1, the scrollbar spans 0 to rightValue minus 1, so passing
                // Enormous + 1 lets the thumb reach Enormous; the float is truncated back to an
                // enum value.
                this.m_gameWorldSize = (GameWorldSize) GUI.HorizontalScrollbar(this.WorldSizeSliderRect, (float) this.m_gameWorldSize, 1f, 0f, (float) (GameWorldSize.Enormous + 1));
                GameUI.Label(this.WorldSettingsTextX, this.WorldSizeSliderRect.yMax, this.GetWorldSizeDescription(this.m_gameWorldSize));
                GameUI.Label(this.WorldDifficultyTextX, this.WorldDifficultySliderRect.y, "Difficulty:\n      " + this.GetDifficultyName(this.m_gameDifficulty));
                // Same thumb rule, so the value tops out at the preset count: with four presets
                // the scrollbar gives 0 to 4, and 4 shows as Custom.
                this.m_gameDifficulty = (int) GUI.HorizontalScrollbar(this.WorldDifficultySliderRect, (float) this.m_gameDifficulty, 1f, 0f, (float) (this.m_difficultySettings.Length + 1));
                GameUI.Label(this.WorldDifficultyTextX, this.WorldDifficultySliderRect.yMax + 4f, this.GetDifficultyDescription(this.m_gameDifficulty));
                if (GameUI.TextButton(new Rect(this.WorldDifficultySliderRect.x + ((this.WorldDifficultySliderRect.width - 80f) * 0.5f), this.WorldDifficultySliderRect.yMax + 24f, 80f, 20f), "Customize", true))
                {
                    this.m_mode = Modes.CustomizeDifficulty;
                    // Only a preset selection is copied into the custom preset; when Custom is
                    // already selected, the earlier customized values are kept.
                    if (this.m_gameDifficulty != this.m_difficultySettings.Length)
                    {
                        this.m_customSettings = this.m_difficultySettings[this.m_gameDifficulty].Clone();
                        this.m_customSettings.Name = "Custom";
                        this.m_customSettings.Description = string.Empty;
                    }
                    // Switches the selection to Custom, so the values edited in the customize view
                    // are the ones used when the world is created.
                    this.m_gameDifficulty = this.m_difficultySettings.Length;
                }
                if (GameUI.Button(rect.xMax - (GameUI.ButtonWidth + GameUI.ButtonSpacing), rect.yMax - (GameUI.ButtonHeight + GameUI.ButtonSpacing), this.m_newWorldButton))
                {
                    DifficultyPreset preset;
                    // Each new world gets a random Id alongside the chosen size.
                    FlowController.Instance.WorldSettings = new GameWorldSettings { Id = global::MyRandom.Range(0x0, 0x7fffffff), WorldSize = this.m_gameWorldSize };
                    if (this.m_gameDifficulty == this.m_difficultySettings.Length)
                    {
                        preset = this.m_customSettings;
                    }
                    else
                    {
                        preset = this.m_difficultySettings[this.m_gameDifficulty];
                    }
                    Game.DifficultyPresets = preset.Clone();
                    Game.Difficulty = preset.CreateDifficulty();
                    // OnDone runs before Destroy. Unity defers destruction to the end of the
                    // frame, so the mode change and scene load below still run.
                    if (this.OnDone != null)
                    {
                        this.OnDone();
                    }
                    UnityEngine.Object.Destroy(base.gameObject);
                    Game.SetMode(GameMode.Intro);
                    Application.LoadLevel("Intro");
                }
                if (GameUI.Button(rect.xMax - ((GameUI.ButtonWidth + GameUI.ButtonSpacing) * 2f), rect.yMax - (GameUI.ButtonHeight + GameUI.ButtonSpacing), GameUI.CancelButton))
                {
                    // Cancelling clears any pending load request and resets the save slot to -1
                    // before the dialog closes.
                    FlowController.Instance.LoadGame = false;
                    FlowController.Instance.SaveSlot = -1;
                    if (this.OnCancel != null)
                    {
                        this.OnCancel();
                    }
                    UnityEngine.Object.Destroy(base.gameObject);
                }
                break;

            case Modes.CustomizeDifficulty:
            {
                float customizeLabelY = this.CustomizeLabelY;
                float customizeLabelX = this.CustomizeLabelX;
                Rect customizeSliderRect = this.CustomizeSliderRect;
                // Tooltip area for one row: it runs from the label's x to the slider's right edge,
                // is CustomizeSpacing tall, and moves down with each row.
                Rect rect3 = new Rect(customizeLabelX, customizeLabelY, this.CustomizeSliderRect.xMax - customizeLabelX, this.CustomizeSpacing);
                // Each custom field is an index into its Settings table. Thumb size 1 keeps it
                // between 0 and the table length minus 1, and the same index selects the row's
                // name and tooltip value.
                this.m_customSettings.StartingResources = (int) GUI.HorizontalScrollbar(customizeSliderRect, (float) this.m_customSettings.StartingResources, 1f, 0f, (float) this.Settings.StartingResources.Length);
                GameUI.Label(customizeLabelX, customizeLabelY, "Resources: " + this.Settings.StartingResourceName[this.m_customSettings.StartingResources]);
                ToolTipUI.SetToolTip(rect3, "Amount of starting resources:\n" + GameUIEx.GetTreasureDescription(this.Settings.StartingResources[this.m_customSettings.StartingResources], null, 0));
                // The label, slider and tooltip area advance together by CustomizeSpacing, so each
                // row stays aligned.
                rect3.y += this.CustomizeSpacing;
                customizeSliderRect.y += this.CustomizeSpacing;
                customizeLabelY += this.CustomizeSpacing;
                this.m_customSettings.XpRate = (int) GUI.HorizontalScrollbar(customizeSliderRect, (float) this.m_customSettings.XpRate, 1f, 0f, (float) this.Settings.XpRates.Length);
                GameUI.Label(customizeLabelX, customizeLabelY, "XP Rate: " + this.Settings.XpRateNames[this.m_customSettings.XpRate]);
                // Rates are stored as percentages: a rate of 150 reads as "Adjusts XP by 50%", and
                // 80 reads as -20%.
                ToolTipUI.SetToolTip(rect3, "Adjusts XP by " + (this.Settings.XpRates[this.m_customSettings.XpRate] - 100) + "%");
                rect3.y += this.CustomizeSpacing;
                customizeSliderRect.y += this.CustomizeSpacing;
                customizeLabelY += this.CustomizeSpacing;
                this.m_customSettings.ItemQuality = (int) GUI.HorizontalScrollbar(customizeSliderRect, (float) this.m_customSettings.ItemQuality, 1f, 0f, (float) this.Settings.ItemQualities.Length);
                GameUI.Label(customizeLabelX, customizeLabelY, "Item Quality: " + this.Settings.ItemQualityNames[this.m_customSettings.ItemQuality]);
                // Qualities are multipliers: 1.25 becomes 125, then 25%. The int cast truncates,
                // so 1.255 also gives 25%.
                ToolTipUI.SetToolTip(rect3, "Item quality is adjusted by " + (((int) (this.Settings.ItemQualities[this.m_customSettings.ItemQuality] * 100.0)) - 100) + "%");
                rect3.y += this.CustomizeSpacing;
                customizeSliderRect.y += this.CustomizeSpacing;
                customizeLabelY += this.CustomizeSpacing;
                this.m_customSettings.GoldRate = (int) GUI.HorizontalScrollbar(customizeSliderRect, (float) this.m_customSettings.GoldRate, 1f, 0f, (float) this.Settings.GoldRates.Length);
                // Crystal rate has no slider of its own; it follows the treasure slider.
                this.m_customSettings.CrystalRate = this.m_customSettings.GoldRate;
                GameUI.Label(customizeLabelX, customizeLabelY, "Treasure Rate: " + this.Settings.GoldRateNames[this.m_customSettings.GoldRate]);
                ToolTipUI.SetToolTip(rect3, "Treasure is adjusted by " + (this.Settings.GoldRates[this.m_customSettings.GoldRate] - 100) + "%");
                rect3.y += this.CustomizeSpacing;
                customizeSliderRect.y += this.CustomizeSpacing;
                customizeLabelY += this.CustomizeSpacing;
                this.m_customSettings.DungeonDistanceFactor = (int) GUI.HorizontalScrollbar(customizeSliderRect, (float) this.m_customSettings.DungeonDistanceFactor, 1f, 0f, (float) this.Settings.DungeonDistanceFactors.Length);
                GameUI.Label(customizeLabelX, customizeLabelY, "Dungeons: " + this.Settings.DungeonDistanceFactorNames[this.m_customSettings.DungeonDistanceFactor]);
                ToolTipUI.SetToolTip(rect3, "Dungeon level increases every " + this.Settings.DungeonDistanceFactors[this.m_customSettings.DungeonDistanceFactor] + " tiles");
                rect3.y += this.CustomizeSpacing;
                customizeSliderRect.y += this.CustomizeSpacing;
                customizeLabelY += this.CustomizeSpacing;
                this.m_customSettings.MonsterScale = (int) GUI.HorizontalScrollbar(customizeSliderRect, (float) this.m_customSettings.MonsterScale, 1f, 0f, (float) this.Settings.MonsterScaleSettings.Length);
                GameUI.Label(customizeLabelX, customizeLabelY, "Monsters: " + this.Settings.MonsterScaleSettingNames[this.m_customSettings.MonsterScale]);
                // Same multiplier-to-percent conversion as item quality, applied to the monster
                // stats scale.
                ToolTipUI.SetToolTip(rect3, "Monster stats are adjusted " + (((int) (100.0 * this.Settings.MonsterScaleSettings[this.m_customSettings.MonsterScale].MonsterStatsScale)) - 100) + "%");
                rect3.y += this.CustomizeSpacing;
                customizeSliderRect.y += this.CustomizeSpacing;
                customizeLabelY += this.CustomizeSpacing;
                this.m_customSettings.MonsterLevelScale = (int) GUI.HorizontalScrollbar(customizeSliderRect, (float) this.m_customSettings.MonsterLevelScale, 1f, 0f, (float) this.Settings.MonsterLevelScaleSettings.Length);
                GameUI.Label(customizeLabelX, customizeLabelY, "Monster Level: " + this.Settings.MonsterLevelScaleSettingNames[this.m_customSettings.MonsterLevelScale]);
                ToolTipUI.SetToolTip(rect3, "Subtly affects higher level monster strength");
                rect3.y += this.CustomizeSpacing;
                customizeSliderRect.y += this.CustomizeSpacing;
                customizeLabelY += this.CustomizeSpacing;
                // OK only returns to the default view. The custom values stay in m_customSettings
                // and are used if Custom is still selected when the world is created.
                if (GameUI.Button(rect.xMax - (GameUI.ButtonWidth + GameUI.ButtonSpacing), rect.yMax - (GameUI.ButtonHeight + GameUI.ButtonSpacing), GameUI.OkButton))
                {
                    this.m_mode = Modes.Default;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Any index at or past the preset count is treated as the custom entry.
    /// </summary>
    private string GetDifficultyName(int difficulty)
    {
        if (difficulty < this.m_difficultySettings.Length)
        {
            return this.m_difficultySettings[difficulty].Name;
        }
        return "Custom";
    }

    /// <summary>
    /// Uses the same index rule as GetDifficultyName.
    /// </summary>
    private string GetDifficultyDescription(int difficulty)
    {
        if (difficulty < this.m_difficultySettings.Length)
        {
            return this.m_difficultySettings[difficulty].Description;
        }
        return "Custom difficulty settings.";
    }

    /// <summary>
    /// Selects which view OnGUI draws; GetModeName gives the title for each.
    /// </summary>
    private enum Modes
    {
        Default,
        CustomizeDifficulty
    }
}
