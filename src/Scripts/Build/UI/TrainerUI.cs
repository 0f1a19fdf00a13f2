/*
 * Shows a trainer's skills on the player's HUD in a sortable table and hands the choice of learner
 * to PlayerHud. Activating a skill puts the HUD in Target mode and installs callbacks: a pick
 * teaches the skill at m_selectedItem and charges its gold cost, while a cancel only leaves Target
 * mode. While the HUD is in Target mode OnGUI draws just a prompt; otherwise it draws the
 * description, icon, list and an OK button that calls the HUD's OnDone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrainerUI : MonoBehaviour
{
    public System.Action    OnDone;
    public WorldObject      WorldObject;
    public AnimatedTextureAtlas  WorldObjectTexture;
    public WorldTrainerType TrainerType;
    public HeaderColumn[]   SkillColumns;
    public Rect             IconRect;
    public Rect             DialogRect;
    public Rect             InventoryRect;

    private enum SortMode {
        Descending,
        Ascending,
    };

    PlayerHud       m_hud;
    HeaderColumn    m_sortColumn;
    SortMode        m_sortMode = SortMode.Ascending;
    int             m_firstItem;
    int             m_selectedItem = -1;

    private void Start()
    {
        // A PlayerHud is expected on the same object; selection and closing both go through it.
        m_hud = GetComponent<PlayerHud>();

        m_firstItem = 0;
        m_selectedItem = -1;
        // The default sort is the first column, so SkillColumns must not be empty.
        m_sortColumn = SkillColumns[0];
    }

    private void OnGUI()
    {
        GameUI.Setup();

        // Sort the items.
        if (m_sortColumn != null) {
            // The trainer type's own Skills list is reordered in place on every draw, and
            // m_selectedItem indexes that order.
            SortItems(TrainerType.Skills, m_sortColumn, m_sortMode);
        }

        if (m_hud.Mode == PlayerHudMode.Target) {
            GameUI.CenteredLabel(160, 120, "Who will learn?");
        }
        else {
            GUI.TextArea(DialogRect, TrainerType.InteractiveDescription);

            // Draws frame 0 of the world object's first icon animation at double scale.
            GameUI.DrawTextureScale(WorldObjectTexture, WorldObjectTexture.Animations[WorldObject.Type.IconAnimations[0]].Frames[0], IconRect.x, IconRect.y, 2);

            GameUIEx.DrawList(GameUIEx.ListOptions.Default, InventoryRect, SkillColumns, ColumnFormatter, null, TrainerType.Skills, ref m_firstItem, m_selectedItem, header => {
                if (m_sortColumn == header) {
                    // A repeat click on the sorted header flips the order; a new column keeps the
                    // current order.
                    m_sortMode = m_sortMode == SortMode.Ascending ? SortMode.Descending : SortMode.Ascending;
                }
                m_sortColumn = header;
            }, item => m_selectedItem = item, CanSelect, LearnSkill);

            if (GameUI.Button((GameUI.ScreenWidth - GameUI.ButtonWidth) * 0.5f, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing * 3, GameUI.OkButton)) {
                // Closing is left to the HUD's OnDone.
                m_hud.OnDone();
            }
        }
    }

    #region Implementation

    private void SortItems(List<TrainerSkill> items, HeaderColumn column, SortMode mode)
    {
        Comparison<TrainerSkill> comparison = (x,y) => {
            if (mode == SortMode.Ascending) {
                return column.Name == "Cost" ? x.Cost.CompareTo(y.Cost) : string.Compare(ColumnFormatter(column, x), ColumnFormatter(column, y));
            }
            else {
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
        // The HUD gets PlayerSelector as its filter and PlayerSelected or PlayerSelectCanceled as
        // its outcomes; all three read m_selectedItem, which stays set until a member is picked.
        m_hud.Mode = PlayerHudMode.Target;
        m_hud.OnPlayerSelected = (Creature c) => PlayerSelected(c);
        m_hud.CanPlayerSelect = (Creature c) => PlayerSelector(c);
        m_hud.OnSelectionCancel = PlayerSelectCanceled;
    }

    /// <summary>
    /// Callback function to use when a player has been selected to learn
    /// the skill.
    /// </summary>
    /// <param name="c">C.</param>
    private void PlayerSelected(Creature c)
    {
        TrainerSkill skill = TrainerType.Skills[m_selectedItem];
        c.TeachSkill(skill.Skill, false);
        Game.World.Resources.Gold -= skill.Cost;

        // Leaving Target mode and clearing the selection brings back the skill list.
        m_hud.Mode = PlayerHudMode.Disable;
        m_selectedItem = -1;
    }

    /// <summary>
    /// Delegate for determining if a player can learn the selected skill
    /// </summary>
    /// <returns><c>true</c>, if the player can learn the selected skill, <c>false</c> otherwise.</returns>
    /// <param name="c">C.</param>
    private bool PlayerSelector(Creature c)
    {
        return c.CanTeachSkill(TrainerType.Skills[m_selectedItem].Skill);
    }

    /// <summary>
    /// Callback function for when a player has canceled selecting a player
    /// to learn the skill.
    /// </summary>
    private void PlayerSelectCanceled()
    {
        // Cancelling keeps m_selectedItem, so the same skill stays selected in the list.
        m_hud.Mode = PlayerHudMode.Disable;
    }

    private string ColumnFormatter(HeaderColumn column, TrainerSkill skill)
    {
        if (column.Name == "Cost") {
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
        // A skill needs enough gold and at least one active member of the HUD's party who can
        // learn it.
        if (skill.Cost <= Game.World.Resources.Gold) {
            foreach (Character c in m_hud.Party.ActiveMembers) {
                if (CanLearn(c, skill.Skill)) {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion
}
