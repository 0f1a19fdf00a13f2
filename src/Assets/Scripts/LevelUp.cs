/*
 * Level-up screen for one character. PlayerStatList<T> wraps GameUIEx.DrawList and sends clicks in
 * the "-" and "+" columns to decrement and increment callbacks. PlayerAttributeList and
 * PlayerStateList fill it with attribute rows and derived-stat rows. LevelUpDialogUI hooks the
 * attribute list to callbacks that trade each row's Mod against StatPoints and previews current
 * against projected stats. Its Ok is enabled only once every point is spent. Ok applies the
 * changes through Character.LevelUp and offers a skill choice when the new level has teachable
 * skills. DoneLevelUp then opens another level-up dialog if the XP still covers the next level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerStatList<T>
{
    /// <summary>
    /// Public so that subclass formatters can read live values from the character.
    /// </summary>
    public Character m_player;
    private int m_firstItem;
    private HeaderColumn[] m_columns;
    /// <summary>
    /// Index of the row last chosen through the selection callback; -1 means none.
    /// </summary>
    private int m_selectedItem = -1;

    public Action<T> OnIncrementAttribute;
    public Action<T> OnDecrementAttribute;
    /// <summary>
    /// Must be assigned before Show; both subclasses set it in their constructors.
    /// </summary>
    public Func<HeaderColumn, T, string> ColumnFormatter;
    public Func<HeaderColumn, T, TextureAtlasEntry> IconFormatter;
    /// <summary>
    /// The rows to draw; subclasses fill it, and callbacks receive elements from it.
    /// </summary>
    public List<T> Attributes;

    public PlayerStatList(Character player, HeaderColumn[] columns)
    {
        m_player = player;
        m_columns = columns;
    }

    public void Show(Rect rect)
    {
        // A null IconFormatter is swapped for one that returns no icon, so DrawList always gets a
        // delegate.
        GameUIEx.DrawList<T>(
            GameUIEx.ListOptions.NoScrollBar | GameUIEx.ListOptions.ClickRepeat,
            rect,
            m_columns,
            ColumnFormatter,
            IconFormatter == null ? (hc, ca) => { return null; } : IconFormatter
,
            Attributes,
            ref m_firstItem,
            m_selectedItem,
            null,
            (int attr) =>
            {
                // Stores the row, then finds which header column is under the mouse: "-"
                // decrements, "+" increments, and any other column (or -1, outside all columns)
                // only selects.
                m_selectedItem = attr;
                int headerIndex = GameUIEx.GetHeaderIndex(rect, m_columns, GameUI.MousePosition);
                if (headerIndex != -1)
                {
                    if (m_columns[headerIndex].Name == "-")
                    {
                        if (null != OnDecrementAttribute)
                            OnDecrementAttribute(Attributes[m_selectedItem]);
                    }
                    else if (m_columns[headerIndex].Name == "+")
                    {
                        if (null != OnIncrementAttribute)
                            OnIncrementAttribute(Attributes[m_selectedItem]);
                    }
                }
            },
            (T attr) => { return true; },
            (T attr) =>
            {
                // Uses the same column dispatch, but acts on Attributes[m_selectedItem], the row
                // stored by the selection callback, rather than the argument.
                int headerIndex = GameUIEx.GetHeaderIndex(rect, m_columns, GameUI.MousePosition);
                if (headerIndex != -1)
                {
                    if (m_columns[headerIndex].Name == "-")
                    {
                        if (null != OnDecrementAttribute)
                            OnDecrementAttribute(Attributes[m_selectedItem]);
                    }
                    else if (m_columns[headerIndex].Name == "+")
                    {
                        if (null != OnIncrementAttribute)
                            OnIncrementAttribute(Attributes[m_selectedItem]);
                    }
                }
            });
    }
}

/// <summary>
/// One attribute row: its current base value and the pending change chosen on this screen.
/// </summary>
public class ModifiedAttribute
{
    public Attribute Attribute;
    public int Base;
    public int Mod;
}

public class PlayerAttributeList : PlayerStatList<ModifiedAttribute>
{
    public PlayerAttributeList(Character player, HeaderColumn[] columns) : base(player, columns)
    {
        Attributes = new List<ModifiedAttribute>();
        // Casting 0..5 takes the first six Attribute values in enum order; Mod starts at 0.
        for (int i = 0; i < 6; ++i)
        {
            Attributes.Add(new ModifiedAttribute()
            {
                Attribute = (Attribute)i,
                Base = player.BaseAttributes.GetAttribute((Attribute)i)
            });
        }

        ColumnFormatter = AttributeFormatter;
    }

    
    /// <summary>
    /// "Base" shows the base value, "Change" is blank at 0 and otherwise signed (Mod 2 gives "+2",
    /// -1 gives "-1"), and any other column shows the short attribute name.
    /// </summary>
    private string AttributeFormatter(HeaderColumn column, ModifiedAttribute attr)
    {
        switch (column.Name)
        {
            case "Base":
                return attr.Base.ToString();
            case "Change":
                return attr.Mod == 0 ? string.Empty : attr.Mod.ToString( "+#;-#;0,3");
            default:
                return PlayerInventoryHud.GetAttributeNameShort(attr.Attribute);
        }
    }
}

/// <summary>
/// One derived-stat row, keyed by the string in Name.
/// </summary>
public class ModifiedState
{
    public string Name;
    public int Base;
    public int Mod;

    /// <summary>
    /// Reads the live stat from the character for the names below; any other name gives 0.
    /// </summary>
    public int GetValue(Character player)
    {
        switch(Name)
        {
            case "HP":
                return player.Stats.MaxHP;
            case "MP":
                return player.Stats.MaxMP;
            case "ATK":
                return player.Stats.Attack;
            case "DEF":
                return player.Stats.Defense;
            case "EVD":
                return player.Stats.Dodge;
        }
        return 0;
    }
}

public class PlayerStateList : PlayerStatList<ModifiedState>
{
    public PlayerStateList(Character player, HeaderColumn[] columns) : base(player, columns)
    {
        Attributes = new List<ModifiedState>();

        // Base is a snapshot taken here, but the "Base" column below shows GetValue, which reads
        // the character each time.
        Attributes.Add(new ModifiedState() { Name = "HP", Base = player.Stats.MaxHP });
        Attributes.Add(new ModifiedState() { Name = "MP", Base = player.Stats.MaxMP });
        Attributes.Add(new ModifiedState() { Name = "ATK", Base = player.Stats.Attack });
        Attributes.Add(new ModifiedState() { Name = "DEF", Base = player.Stats.Defense });
        Attributes.Add(new ModifiedState() { Name = "EVD", Base = player.Stats.Dodge });

        ColumnFormatter = AttributeFormatter;
    }
    
    private string AttributeFormatter(HeaderColumn column, ModifiedState attr)
    {
        switch (column.Name)
        {
            case "Base":
                return attr.GetValue(m_player).ToString();
            case "Change":
                return attr.Mod == 0 ? string.Empty : attr.Mod.ToString( "+#;-#;0,3");
            default:
                return attr.Name;
        }
    }
}

public class LevelUpDialogUI : UIDialog
{
    /// <summary>
    /// Stats lets points be spent; View hands the character to PlayerInventoryHud instead.
    /// </summary>
    enum LevelUpMode
    {
        Stats,
        View
    }
    public UIDialog SkillSelectDialog;
    public float StatsPadding = 4;
    public float StatsRightColumn = 60;
    public float StatsDiffOffset = 24;
    public float StatsLineSize = 8;
    public float StatsLineSpacing = 1;
    public float StatsWidth = 120;
    public Rect OverviewArea;
    public Rect StatsArea;
    public Rect DialogArea;
    public Rect ButtonArea;
    public Func<Rect, bool> OnCustomOptions;
    public HeaderColumn[] AttributeColumns;
    /// <summary>
    /// Points still to spend; Start overwrites any inspector value with the class's StatPoints.
    /// </summary>
    public int StatPoints = 0;

    private PlayerAttributeList m_attributes;
    public Character Character;
    private LevelUpMode m_mode;

    public string[] Options
    {
        get;
        set;
    }

    public bool[] OptionsEnabled
    {
        get;
        set;
    }

    public IconTypes[] Icons
    {
        get;
        set;
    }

    /// <summary>
    /// Character must be assigned before this runs. Clearing the HUD selection matches the dialog's
    /// starting Stats mode.
    /// </summary>
    void Start()
    {
        m_attributes = new PlayerAttributeList(Character, AttributeColumns);
        m_attributes.OnDecrementAttribute = DecrementAttribute;
        m_attributes.OnIncrementAttribute = IncrementAttribute;
        m_attributes.IconFormatter = AttributeIcons;
        StatPoints = Character.Class.StatPoints;
        
        GetComponent<PlayerInventoryHud>().SelectedCharacter = null;
    }

    private bool ShowStatDiff(int slot, float y, string name, int newValue, int oldValue)
    {
        Rect area = GUI.skin.box.border.Remove(StatsArea);

        int diff = newValue - oldValue;
        if (diff != 0)
        {
            float x = StatsPadding + slot % 2 * area.width / 2;
            float x2 = x + area.width / 2 - StatsPadding;

            GUI.color = Color.white;
            GameUI.Label(x, y, name);

            PlayerInventoryHud.SetStatColor(oldValue, newValue);
            GameUI.Label(x2, y, diff.ToString("+#;-#;0,3"), TextAlignment.Right);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Only points spent here can be taken back: Mod never drops below 0, so an attribute never
    /// falls below its base. Mod 2 with 0 points becomes Mod 1 with 1 point.
    /// </summary>
    private void DecrementAttribute(ModifiedAttribute attr)
    {
        if (attr.Mod > 0)
        {
            attr.Mod--;
            StatPoints++;
        }
    }

    /// <summary>
    /// Spends one point; with StatPoints 0 nothing changes.
    /// </summary>
    private void IncrementAttribute(ModifiedAttribute attr)
    {
        if (StatPoints > 0)
        {
            attr.Mod++;
            StatPoints--;
        }
    }

    /// <summary>
    /// Shows the enabled icons under the same conditions that IncrementAttribute and
    /// DecrementAttribute test, so a disabled icon means the click does nothing.
    /// </summary>
    TextureAtlasEntry AttributeIcons(HeaderColumn column, ModifiedAttribute attr)
    {
        if (column.Name == "+")
        {
            if (StatPoints > 0)
                return GameUI.FindIcon(IconTypes.Plus);
            else
                return GameUI.FindIcon(IconTypes.PlusDisabled);
        }
        if (column.Name == "-")
        {
            if (attr.Mod > 0)
                return GameUI.FindIcon(IconTypes.Minus);
            else
                return GameUI.FindIcon(IconTypes.MinusDisabled);
        }
        return null;
    }

    /// <summary>
    /// The left column shows the current stats: base stats with the wizard power applied, then the
    /// current attributes, then clamping. The right column shows how far the projected stats differ
    /// from these. The projection uses base stats plus the class LevelUpBonus with the power
    /// applied and clamped, then the base attributes plus pending mods, clamped and applied, then
    /// clamps again.
    /// </summary>
    private void DrawStatsDiff(Character player, Rect statsRect)
    {
        GUI.Box(statsRect, string.Empty);
        GameUI.BeginGroup(GUI.skin.box.border.Remove(statsRect));
        float left = StatsPadding;
        float left2 = StatsRightColumn;
        float width = StatsDiffOffset;
        float height = 24;
        float h = StatsLineSize;
        float dy = StatsLineSpacing;
        float statsY = StatsPadding;
        
        // left side stats
        CreatureState baseStats = player.BaseStats.Clone();
        // Same power-then-attributes-then-clamp order as the projection below, so both sides are
        // comparable.
        baseStats = Game.CurrentWizard.ApplyPower(baseStats);
        baseStats = Creature.ApplyAttributesToStats(baseStats, player.BaseAttributes);
        baseStats = Creature.ClampStats(baseStats);

        GUI.color = Color.white;
        Rect rect = GameUI.Label(left, statsY, "HP   ");
        Rect rect1 = GameUI.Label(left + width, statsY, string.Format("{0,3}", baseStats.MaxHP));
        ToolTipUI.SetToolTip(RectEx.Union(rect, rect1), PlayerInventoryHud.GetHpToolTip());
        statsY += h + dy;

        GUI.color = Color.white;
        rect = GameUI.Label(left, statsY, "MP   ");
        rect1 = GameUI.Label(left + width, statsY, string.Format("{0,3}", baseStats.MaxMP));
        ToolTipUI.SetToolTip(RectEx.Union(rect, rect1), PlayerInventoryHud.GetMpToolTip());
        statsY += h + dy;

        GUI.color = Color.white;
        rect = GameUI.Label(left, statsY, "ATK  ");
        rect1 = GameUI.Label(left + width, statsY, string.Format("{0,3}", baseStats.Attack));
        ToolTipUI.SetToolTip(RectEx.Union(rect, rect1), PlayerInventoryHud.GetAttackToolTip());
        statsY += h + dy;

        GUI.color = Color.white;
        rect = GameUI.Label(left, statsY, "DEF  ");
        rect1 = GameUI.Label(left + width, statsY, string.Format("{0,3}", baseStats.Defense));
        ToolTipUI.SetToolTip(RectEx.Union(rect, rect1), PlayerInventoryHud.GetDefenseToolTip());
        statsY += h + dy;

        GUI.color = Color.white;
        rect = GameUI.Label(new Rect(left, statsY, StatsWidth, height), "EVD  ");
        rect1 = GameUI.Label(new Rect(left + width, statsY, StatsWidth, height), string.Format("{0,3}", baseStats.Dodge));
        ToolTipUI.SetToolTip(RectEx.Union(rect, rect1), PlayerInventoryHud.GetDodgeToolTip());
        statsY += h + dy;

        // right side stats
        CreatureAttributes attrs = new CreatureAttributes();
        // Holds only the pending changes; each row writes its Mod into its own attribute.
        foreach (ModifiedAttribute ma in m_attributes.Attributes)
            attrs.SetAttribute(ma.Attribute, ma.Mod);

        CreatureState newStats = player.BaseStats + player.Class.LevelUpBonus;
        newStats = Game.CurrentWizard.ApplyPower(newStats);
        newStats = Creature.ClampStats(newStats);

        CreatureAttributes newAttributes = player.BaseAttributes + attrs;
        newAttributes = Creature.ClampAttributes(newAttributes);

        newStats = Creature.ApplyAttributesToStats(newStats, newAttributes);
        newStats = Creature.ClampStats(newStats);

        statsY = StatsPadding;
        // Only non-zero differences are drawn, e.g. MaxHP 40 to 46 shows "+6" in the colour
        // SetStatColor picks.
        if (newStats.MaxHP - baseStats.MaxHP != 0)
        {
            GUI.color = Color.white;
            PlayerInventoryHud.SetStatColor(baseStats.MaxHP, newStats.MaxHP);
            GameUI.Label(new Rect(left2, statsY, StatsWidth, height), (newStats.MaxHP - baseStats.MaxHP).ToString("+#;-#;0,3"));
        }
        // statsY advances even for hidden rows, so each difference stays level with its left-side
        // label.
        statsY += h + dy;

        if (newStats.MaxMP - baseStats.MaxMP != 0)
        {
            GUI.color = Color.white;
            PlayerInventoryHud.SetStatColor(baseStats.MaxMP, newStats.MaxMP);
            GameUI.Label(new Rect(left2, statsY, StatsWidth, height), (newStats.MaxMP - baseStats.MaxMP).ToString("+#;-#;0,3"));
        }
        statsY += h + dy;
        
        if (newStats.Attack - baseStats.Attack != 0)
        {
            GUI.color = Color.white;
            PlayerInventoryHud.SetStatColor(baseStats.Attack, newStats.Attack);
            GameUI.Label(new Rect(left2, statsY, StatsWidth, height), (newStats.Attack - baseStats.Attack).ToString("+#;-#;0,3"));
        }
        statsY += h + dy;

        if (newStats.Defense - baseStats.Defense != 0)
        {
            GUI.color = Color.white;
            PlayerInventoryHud.SetStatColor(baseStats.Defense, newStats.Defense);
            GameUI.Label(new Rect(left2, statsY, StatsWidth, height), (newStats.Defense - baseStats.Defense).ToString("+#;-#;0,3"));
        }
        statsY += h + dy;

        if (newStats.Dodge - baseStats.Dodge != 0)
        {
            GUI.color = Color.white;
            PlayerInventoryHud.SetStatColor(baseStats.Dodge, newStats.Dodge);
            GameUI.Label(new Rect(left2, statsY, StatsWidth, height), (newStats.Dodge - baseStats.Dodge).ToString("+#;-#;0,3"));
        }
        statsY += h + dy;

        GUI.color = Color.white;
        GameUI.EndGroup();
    }

    void OnGUI()
    {
        GameUI.Setup();
    
        Rect innerOverview = GUI.skin.box.border.Remove(OverviewArea);

        if (m_mode == LevelUpMode.Stats)
        {
            GUI.Box(OverviewArea, string.Empty);

            // Shows Level + 1 because LevelUp has not been applied yet at this point.
            GameUI.Label(
                innerOverview.x + GameUI.ButtonSpacing,
                innerOverview.y + 2,
                Character.Name + " is now a level " + (Character.Level + 1) + " " + Character.ClassName);

            DrawStatsDiff(Character, DialogArea);

            // The tooltip delegate maps the row index straight to Attribute, matching the 0..5
            // order in which PlayerAttributeList adds its rows.
            GameUIEx.DrawListToolTip = (int iAttr) => 
            {
                Attribute attrEnum = (Attribute)iAttr;
                return PlayerInventoryHud.GetAttributeToolTip(attrEnum);
            };
            m_attributes.Show(StatsArea);

            float pointsX = StatsArea.x + StatsArea.width * 0.5f;
            Rect innerStatsArea = GUI.skin.box.border.Remove(StatsArea);
            GameUI.Label(pointsX, innerStatsArea.yMax - 18, "Points: " + StatPoints, TextAlignment.Center);
        }
        else if (m_mode == LevelUpMode.View)
        {
            // Set every frame while in View mode so the HUD keeps showing this character.
            GetComponent<PlayerInventoryHud>().SelectedCharacter = Character;
        }

        GUI.Box(ButtonArea, string.Empty);
        Rect innerButton = GUI.skin.box.border.Remove(ButtonArea);
        if (GameUI.TextButton(new Rect(innerButton.x + innerButton.width * 0.25f - 24, innerButton.y + (innerButton.height - 16) * 0.5f, 48, 16), "Stats", m_mode != LevelUpMode.Stats))
        {
            GetComponent<PlayerInventoryHud>().SelectedCharacter = null;
            m_mode = LevelUpMode.Stats;
        }
        if (GameUI.TextButton(new Rect(innerButton.x + innerButton.width * 0.75f - 24, innerButton.y + (innerButton.height - 16) * 0.5f, 48, 16), "View", m_mode != LevelUpMode.View))
        {
            GetComponent<PlayerInventoryHud>().SelectedCharacter = Character;
            m_mode = LevelUpMode.View;
        }

        // Enabled only when StatPoints is 0, so every point must be spent before confirming.
        if (GameUI.Button(innerButton.x + (innerButton.width - GameUI.ButtonWidth) * 0.5f, innerButton.y + (innerButton.height - GameUI.ButtonHeight) * 0.5f, GameUI.OkButton, StatPoints == 0))
        {
            // Rebuilds the pending changes the same way DrawStatsDiff does and applies them in one
            // LevelUp call.
            CreatureAttributes attrs = new CreatureAttributes();
            foreach (ModifiedAttribute ma in m_attributes.Attributes)
                attrs.SetAttribute(ma.Attribute, ma.Mod);
            Character.LevelUp(attrs);

            bool skillDialog = false;

            // Looks up the skill set for the level just reached, since LevelUp has already run.
            ClassSkillSet skillSet = Character.Class.ClassSkillSet.Find(s => s.Level == Character.Level);
            if (skillSet != null)
            {
                // Drops skills that cannot be taught, maps the rest to the skill actually taught,
                // and filters again because the mapped skill may itself fail CanTeachSkill.
                List<Skill> availableSkills = new List<Skill>(skillSet.Skills);
                availableSkills.RemoveAll(skill => !Character.CanTeachSkill(skill));
                availableSkills = availableSkills.ConvertAll(Character.GetTaughtSkill);
                availableSkills.RemoveAll(skill => !Character.CanTeachSkill(skill));
                if (availableSkills.Count > 0)
                {
                    skillDialog = true;
                    
                    // The skill dialog finishes the level-up: picking a skill teaches it, destroys
                    // that dialog and calls DoneLevelUp, which destroys this one.
                    LevelUpSkillUI skillUI = UIManager.ShowDialog(SkillSelectDialog) as LevelUpSkillUI;
                    skillUI.Character = Character;
                    skillUI.SetSkills(availableSkills);
                    skillUI.OnUsed += skill =>
                    {
                        Character.TeachSkill(skill, false);
                        Destroy(skillUI.gameObject);
                        DoneLevelUp();
                    };
                }
            }
                
            // With no skills to offer, the level-up completes at once.
            if (!skillDialog)
                DoneLevelUp();
        }
    }

    /// <summary>
    /// Calls OnDone, then checks whether the XP still covers another level. For example, with XP
    /// 250 and NextLevelXP 200 after leveling, it opens a new dialog from this one as template for
    /// the next level before destroying itself.
    /// </summary>
    private void DoneLevelUp()
    {
        if (null != OnDone)
            OnDone();
        if (Character.XP >= Character.NextLevelXP)
        {
            LevelUpDialogUI levelUpUI = UIManager.ShowDialog(this) as LevelUpDialogUI;
            levelUpUI.Character = Character;
        }
        Destroy(gameObject);
    }
}
