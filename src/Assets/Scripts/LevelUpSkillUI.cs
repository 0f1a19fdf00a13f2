/*
 * Skill picker built on BattleMenuUI<Skill>. LevelUpDialogUI sets Character, fills the items
 * through SetSkills and handles OnUsed. Rows are selectable only while the character can be taught
 * the skill. Skills mode draws the base menu and the selected skill's full description. View mode
 * hands the character to PlayerInventoryHud. The two tab buttons switch modes and set or clear the
 * HUD selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelUpSkillUI : BattleMenuUI<Skill>
{
    enum LevelUpMode
    {
        Skills,
        View
    }

    public SkillType SkillMode;
    public Rect SkillDescriptionRect;
    public Rect ButtonArea;
    public Character Character;
    private LevelUpMode m_mode;

    public LevelUpSkillUI()
    {
    }

    protected void Start()
    {
        base.Start();
    }

    public void SetSkills(List<Skill> skills)
    {
        // Copies the list, so later changes to the caller's list do not alter the menu.
        m_items = new List<Skill>(skills);
    }

    protected override bool CanSelect(Skill skill)
    {
        return Character.CanTeachSkill(skill);
    }

    protected override void OnColumnSelected(HeaderColumn column)
    {
    }

    /// <summary>
    /// Only the "Skill" column shows text; any other column is blank.
    /// </summary>
    protected override string FormatColumn(HeaderColumn column, Skill skill)
    {
        switch (column.Name)
        {
            case "Skill":
                return skill.Name;
            default:
                return string.Empty;
        }
    }

    protected override TextureAtlasEntry GetIcon(HeaderColumn column, Skill skill)
    {
        return null;
    }

    protected override void OnGUI()
    {
        GameUI.Setup();

        if (m_mode == LevelUpMode.Skills)
        {
            base.OnGUI();
            // SelectedItem -1 means nothing is selected, so the description box stays empty.
            GUI.TextArea(SkillDescriptionRect, SelectedItem == -1 ? string.Empty : m_items[SelectedItem].GetFullDescription(Character));
        }
        else if (m_mode == LevelUpMode.View)
        {
            GetComponent<PlayerInventoryHud>().SelectedCharacter = Character;
        }

        GUI.Box(ButtonArea, string.Empty);
        Rect innerButton = GUI.skin.box.border.Remove(ButtonArea);
        // Leaving View clears the HUD's character so it no longer shows over the skill list.
        if (GameUI.TextButton(new Rect(innerButton.x + innerButton.width * 0.25f - 24, innerButton.y + (innerButton.height - 16) * 0.5f, 48, 16), "Skills", m_mode != LevelUpMode.Skills))
        {
            GetComponent<PlayerInventoryHud>().SelectedCharacter = null;
            m_mode = LevelUpMode.Skills;
        }
        if (GameUI.TextButton(new Rect(innerButton.x + innerButton.width * 0.75f - 24, innerButton.y + (innerButton.height - 16) * 0.5f, 48, 16), "View", m_mode != LevelUpMode.View))
        {
            GetComponent<PlayerInventoryHud>().SelectedCharacter = Character;
            m_mode = LevelUpMode.View;
        }
    }
}
