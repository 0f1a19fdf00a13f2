/*
 * Shows a battle menu of the executor's active skills, filtered by a category tab or by the
 * executor's favourites, with hotkeys and a preview of MP after the cost. Start builds the tabs,
 * restores the tab stored on the executor, and calls SelectSkills to fill m_items. Each tab click
 * in OnGUI reruns SelectSkills and resets selection and scrolling. SelectSkills writes the tab
 * name back to Executor.LastSkillCategory, so the menu reopens on the same tab. Clicking a row in
 * the "Favourite" column adds or removes that skill from Executor.FavoriteSkills instead of using
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleSkillUI : BattleMenuUI<Skill>
{
    public SkillType SkillMode;
    public Rect SkillDescriptionRect;
    public Rect TabRect;
    private int m_currentTab = 0;
    private ButtonInfo[] m_tabs;

    protected void Start()
    {
        base.Start();
        m_tabs = new ButtonInfo[]
        {
            GameUI.CreateButtonInfo("All", GameUI.Icons, "skill_all", KeyCommand.None),
            GameUI.CreateButtonInfo("Combat", GameUI.Icons, "skill_combat", KeyCommand.None),
            GameUI.CreateButtonInfo("Heal", GameUI.Icons, "skill_heal", KeyCommand.None),
            GameUI.CreateButtonInfo("Buffs", GameUI.Icons, "skill_buff", KeyCommand.None),
            GameUI.CreateButtonInfo("Air", GameUI.Icons, "skill_air", KeyCommand.None),
            GameUI.CreateButtonInfo("Earth", GameUI.Icons, "skill_earth", KeyCommand.None),
            GameUI.CreateButtonInfo("Fire", GameUI.Icons, "skill_fire", KeyCommand.None),
            GameUI.CreateButtonInfo("Water", GameUI.Icons, "skill_water", KeyCommand.None),
            GameUI.CreateButtonInfo("Light", GameUI.Icons, "skill_light", KeyCommand.None),
            GameUI.CreateButtonInfo("Dark", GameUI.Icons, "skill_dark", KeyCommand.None),
            GameUI.CreateButtonInfo("Favourite", GameUI.Icons, "star", KeyCommand.None),
        };

        foreach (var tab in m_tabs)
        {
            // Name is copied from ToolInfo because SelectSkills, GetCurrentCategory and the stored
            // last category all compare against Name using strings such as "Heal" and "Favourite".
            tab.Name = tab.ToolInfo;
        }

        // If the stored category matches no tab, for example on first use, ix is -1 and tab 0
        // ("All") stays selected.
        int ix = Array.FindIndex(m_tabs, (t) => t.Name == Executor.LastSkillCategory);
        if (ix != -1)
        {
            m_currentTab = ix;
        }

        SelectSkills();
    }

    private void SelectSkills()
    {
        if (m_tabs[m_currentTab].Name == "Favourite")
        {
            // The Favourite tab ignores categories, but it still applies the SkillMode mask and
            // drops passive and status skills, keeping the order of the favourites list.
            m_items = Executor.FavoriteSkills.Skills
                .Where(skill => (skill.Type & SkillMode) != 0 && !(skill is PassiveSkill) && !skill.IsStatus)
                .ToList();
        }
        else
        {
            SkillCategory curCategory = GetCurrentCategory();
            // A skill appears in every tab whose category bits overlap its own, so one skill can
            // show under both "Combat" and "Fire".
            m_items = Executor.Skills
                .Where(skill => (skill.Type & SkillMode) != 0 && (skill.Category & curCategory) != 0 && !(skill is PassiveSkill) && !skill.IsStatus)
                .ToList();
        }

        Executor.LastSkillCategory = m_tabs[m_currentTab].Name;
    }

    protected override bool CanSelect(Skill skill)
    {
        return skill.CanExecute(Executor);
    }

    protected override void OnColumnSelected(HeaderColumn column)
    {
    }

    protected override string FormatColumn(HeaderColumn column, Skill skill)
    {
        switch (column.Name)
        {
            case "Index":
                char key = GetKey(skill);
                // A key of 0 means the skill has no hotkey, so the Index cell stays blank.
                return key != 0 ? key.ToString() : string.Empty;
            case "Skill":
                return skill.Name;
            case "Cost":
                return skill.GetMpCost(Executor).ToString();
            case "Favourite":
                return string.Empty;
            default:
                return string.Empty;
        }
    }

    private SkillCategory GetCurrentCategory()
    {
        switch (m_tabs[m_currentTab].Name)
        {
            // Default shares the "All" branch, so any name without its own case yields
            // SkillCategory.Any.
            default:
            case "All": return SkillCategory.Any;
            case "Heal": return SkillCategory.Heal;
            case "Buffs": return SkillCategory.Buff;
            case "Combat": return SkillCategory.Combat;
            case "Air": return SkillCategory.Air;
            case "Earth": return SkillCategory.Earth;
            case "Fire": return SkillCategory.Fire;
            case "Water": return SkillCategory.Water;
            case "Light": return SkillCategory.Light;
            case "Dark": return SkillCategory.Dark;
        }
    }

    private void ToggleFavorites(Skill skill)
    {
        // Calling this twice on the same skill leaves the favourites list as it was.
        bool isFavorite = Executor.FavoriteSkills.Skills.Contains(skill);

        if (isFavorite)
        {
            Executor.FavoriteSkills.Skills.Remove(skill);
        }
        else
        {
            Executor.FavoriteSkills.Skills.Add(skill);
        }
    }

    protected override void SelectItem(int item)
    {
        int selectedColumn = GameUIEx.GetHeaderIndex(SelectionWindow, Columns, GameUI.MousePosition);
        // An index outside the header range, such as a click beside the columns, gives no column,
        // and the click is treated as a plain selection.
        HeaderColumn column = (selectedColumn >= 0 && selectedColumn < Columns.Length) ? Columns[selectedColumn] : null;

        if (column != null && column.Name == "Favourite")
        {
            ToggleFavorites(m_items[item]);
        }

        // The row is still selected after a favourite toggle, so the description and MP preview
        // follow the click.
        base.SelectItem(item);
    }

    protected override TextureAtlasEntry GetIcon(HeaderColumn column, Skill skill)
    {
        if (column.Name == "Favourite")
        {
            if (Executor.FavoriteSkills.Skills.Contains(skill))
            {
                return GameUI.FindIcon(IconTypes.Star);
            }
        }

        return null;
    }

    protected override void ItemUsed(Skill skill)
    {
        int selectedColumn = GameUIEx.GetHeaderIndex(SelectionWindow, Columns, GameUI.MousePosition);

        // A use made on the Favourite column only toggles the star and never casts the skill.
        if (selectedColumn >= 0 && selectedColumn < Columns.Length && Columns[selectedColumn].Name == "Favourite")
        {
            ToggleFavorites(skill);
        }
        else
        {
            base.ItemUsed(skill);
        }
    }

    protected override void OnGUI()
    {
        // A lower depth draws this GUI above GUI elements with a higher depth.
        GUI.depth = -5;
        base.OnGUI();

        GUI.Box(TabRect, string.Empty);

        float x = TabRect.x;
        float y = TabRect.y - 4;

        for (int i = 0; i < m_tabs.Length; ++i)
        {
            if (GameUI.Button(x, y, m_tabs[i], (i != m_currentTab)))
            {
                m_currentTab = i;
                SelectSkills();
                m_selectedItem = -1;
                m_firstItem = 0;
                // Returning here skips the rest of this frame, so the old SelectedItem is never
                // used to index the new, possibly shorter, m_items.
                return;
            }
            else
            {
                x += 12 + GameUI.ButtonSpacing;
            }
        }

        // Process keyboard input
        if (Event.current.isKey && Event.current.type == EventType.KeyDown && Event.current.character != 0)
        {
            // The loop does not stop at a match, so every skill sharing the pressed key is tried.
            foreach (Skill skill in m_items)
            {
                char key = GetKey(skill);
                if (key != 0 && char.ToUpperInvariant(Event.current.character) == key)
                {
                    Event.current.Use();
                    Event.current.type = EventType.Ignore; // Use doesn't always work.

                    if (skill.CanExecute(Executor))
                    {
                        base.ItemUsed(skill);
                    }
                }
            }
        }

        if (SelectedItem != -1)
        {
            int party_index = Executor.Party.Members.IndexOf(Executor);
            int row = party_index / 2;
            // Members form a two-column grid. Index 0 gives X = OffsetX in row 0. Index 3 gives X
            // = 320 - BattleProfileWidth - OffsetX in row 1.
            float X = (party_index % 2) * (320 - GameUI.BattleProfileWidth) + GameUI.BattleProfileOffsetX * (1 - (party_index % 2) * 2);
            float Y = GameUI.BattleProfileHeight * row + GameUI.BattleProfileOffsetY;

            // MP is lowered only while the profile is drawn, so it shows what would remain after
            // casting. It is then restored, because this runs on every GUI event.
            int mp = Executor.Stats.MP;
            Executor.Stats.MP -= m_items[SelectedItem].GetMpCost(Executor);
            GameUI.DrawBattleProfile(Executor, X, Y, true, true, false);
            Executor.Stats.MP = mp;
        }

        GUI.TextArea(SkillDescriptionRect, SelectedItem == -1 ? string.Empty : m_items[SelectedItem].GetFullDescription(Executor));
    }

}
