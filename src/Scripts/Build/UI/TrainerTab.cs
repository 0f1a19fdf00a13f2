/*
 * Lets the interacting party buy skills from a trainer shown in a sortable table, then pick which
 * member learns the chosen skill. OnGUI re-sorts Skills on every draw by m_sortColumn and
 * m_sortMode, which header clicks change. Activating a skill sets m_selectingCharacter, switching
 * OnGUI to a grid of party profiles; clicking a profile teaches the skill at m_selectedItem and
 * deducts its gold cost. m_selectedItem indexes the sorted Skills list and goes back to -1 after a
 * purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrainerTab : BuildingTab
{
    public HeaderColumn[]   SkillColumns;
    public List<TrainerSkill>   Skills;
    public string           Description;
    public Rect             IconRect;
    public Rect             DialogRect;
    public Rect             SkillDescriptionRect;
    public Rect             InventoryRect;

    private enum SortMode {
        Descending,
        Ascending,
    };

    bool            m_selectingCharacter = false;
    HeaderColumn    m_sortColumn;
    SortMode        m_sortMode = SortMode.Ascending;
    int             m_firstItem;
    int             m_selectedItem = -1;

    private void Start()
    {
        m_firstItem = 0;
        m_selectedItem = -1;
        m_selectingCharacter = false;
        // The list starts sorted by the first column, so SkillColumns needs at least one entry.
        m_sortColumn = SkillColumns[0];
    }

    private void OnGUI()
    {
        GameUI.Setup();

        // Sort the items.
        if (m_sortColumn != null) {
            // Skills is sorted in place on every draw, so m_selectedItem refers to a position in
            // the sorted order.
            SortItems(Skills, m_sortColumn, m_sortMode);
        }

        if (m_selectingCharacter) {
            // Draw nothing but the party profiles if selecting character
            GameUI.BeginGroup(TabRegion);
            GameUI.CenteredLabel(TabRegion.width / 2, 24, "Who will learn?");
            // Centres a block two profiles wide: x starts one profile width plus half the padding
            // left of the middle.
            float x = TabRegion.width / 2 - GameUI.ProfileWidth - GameUI.ProfilePadding / 2;
            float y = 40;
            Character c = SelectPartyMember(x, y);
            if (c != null) {
                PlayerSelected(c);
            }
            GameUI.EndGroup();
        }
        else {
            GUI.Box(TitleRect, string.Empty);
            // An empty Title falls back to the world object's type name.
            GameUI.Label(TitleRect.x + GameUI.ButtonSpacing, TitleRect.y + 2, Title == string.Empty ? WorldObject.Type.Name : Title);
            GameUI.ShowWorldGold(Game.World.Resources, TitleRect.xMax - GameUI.ButtonSpacing, 1);

            GameUIEx.DrawList(GameUIEx.ListOptions.Default, InventoryRect, SkillColumns, ColumnFormatter, null, Skills, ref m_firstItem, m_selectedItem, header => {
                if (m_sortColumn == header) {
                    // Clicking the sorted header again flips the order; clicking another header
                    // switches column and keeps the order, so Cost ascending, then Cost, gives
                    // Cost descending, then Name gives Name descending.
                    m_sortMode = m_sortMode == SortMode.Ascending ? SortMode.Descending : SortMode.Ascending;
                }
                m_sortColumn = header;
            }, item => m_selectedItem = item, CanSelect, LearnSkill);

            // -1 means nothing is selected, so an empty box replaces the description.
            if (m_selectedItem == -1) {
                GUI.Box(DialogRect, string.Empty);
            }
            else {
                GUI.TextArea(DialogRect, Skills[m_selectedItem].Skill.Description);
            }
        }
    }

    #region Implementation

    private Character SelectPartyMember(float partyX, float partyY)
    {
        for (int p = 0; p < InteractingParty.NumMembers; p++) {
            // Slots past Members.Count are drawn with a null character, so all NumMembers slots
            // appear.
            Character c = p < InteractingParty.Members.Count ? InteractingParty.Members[p] as Character : null;
            // Profiles fill a two-column grid row by row: for p = 3 the row is 3 / 2 = 1 and the
            // column is 3 % 2 = 1.
            float profileY = partyY + ((p / 2) * (GameUI.ProfileWidth + GameUI.ProfilePadding));
            float profileX = partyX + ((p % 2) * (GameUI.ProfileWidth + GameUI.ProfilePadding));
            var buttonMode = GameUI.ProfileButtonMode.Both;
            // Members able to learn the selected skill are highlighted; empty slots never are.
            var highlight = c != null && CanLearn(c, Skills[m_selectedItem].Skill);
            if (GameUI.DrawProfile(c, profileX, profileY, buttonMode, highlight)) {
                return c;
            }
            profileX += GameUI.ProfileWidth + GameUI.ProfilePadding;
        }
        return null;
    }

    private void SortItems(List<TrainerSkill> items, HeaderColumn column, SortMode mode)
    {
        Comparison<TrainerSkill> comparison = (x,y) => {
            if (mode == SortMode.Ascending) {
                // The Cost column compares numbers, so 9 sorts before 10; every other column
                // compares its formatted text.
                return column.Name == "Cost" ? x.Cost.CompareTo(y.Cost) : string.Compare(ColumnFormatter(column, x), ColumnFormatter(column, y));
            }
            else {
                // Descending swaps the operands rather than negating the result.
                return column.Name == "Cost" ? y.Cost.CompareTo(x.Cost) : string.Compare(ColumnFormatter(column, y), ColumnFormatter(column, x));
            }
        };
        items.Sort(comparison);
    }

    /// <summary>
    /// Callback function for when a skill is selected.
    /// </summary>
    /// <param name="skill">Skill.</param>
    private void LearnSkill(TrainerSkill skill)
    {
        // Only switches OnGUI to the profile grid; the skill is read again from m_selectedItem
        // when a member is picked.
        m_selectingCharacter = true;
    }

    /// <summary>
    /// Callback function to use when a player has been selected to learn
    /// the skill.
    /// </summary>
    /// <param name="c">C.</param>
    private void PlayerSelected(Creature c)
    {
        TrainerSkill skill = Skills[m_selectedItem];
        // Teaches the skill at m_selectedItem and deducts its gold cost from the world's
        // resources.
        c.TeachSkill(skill.Skill, false);
        Game.World.Resources.Gold -= skill.Cost;

        // Clearing the selection and the flag returns OnGUI to the skill list.
        m_selectedItem = -1;
        m_selectingCharacter = false;
    }

    /// <summary>
    /// Delegate for determining if a player can learn the selected skill
    /// </summary>
    /// <returns><c>true</c>, if the player can learn the selected skill, <c>false</c> otherwise.</returns>
    /// <param name="c">C.</param>
    private bool PlayerSelector(Creature c)
    {
        return c.CanTeachSkill(Skills[m_selectedItem].Skill);
    }

    /// <summary>
    /// Callback function for when a player has canceled selecting a player
    /// to learn the skill.
    /// </summary>
    private void PlayerSelectCanceled()
    {
        m_selectingCharacter = false;
    }

    private string ColumnFormatter(HeaderColumn column, TrainerSkill skill)
    {
        if (column.Name == "Cost") {
            // Every column other than Cost shows, and sorts by, the skill name.
            return skill.Cost.ToString();
        }
        return skill.Skill.Name;
    }

    private bool CanLearn(Creature c, Skill skill)
    {
        return c.CanTeachSkill(skill);
    }

    private bool CanSelect(TrainerSkill skill)
    {
        // A skill is selectable when the gold covers its cost and at least one active party member
        // can learn it; with no active members no skill is selectable.
        if (skill.Cost <= Game.World.Resources.Gold) {
            foreach (Character c in InteractingParty.ActiveMembers) {
                if (CanLearn(c, skill.Skill)) {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion
}
