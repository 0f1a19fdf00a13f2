/*
 * Shows the player's quests as a collapsible tree list, with an info pane for the selected quest
 * and an Ok button. On start, a tree of entries is built from the quest manager's quests.
 * Multi-stage quests contribute their stages up to the current one, and multi-phase quests
 * contribute every phase. That tree is then flattened into the visible list, skipping hidden-info
 * entries and the children of collapsed entries. Using an entry with children toggles it and
 * rebuilds the flat list. Using a leaf in world mode can center the world view on the quest's end
 * and close the dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the UI for Quests, displaying all acquired quests and their status.
/// </summary>
public class QuestManagerUI : UIDialog
{
    private ButtonInfo[] Buttons;

    /// <summary>
    /// QuestEntries holds the tree roots; Quests is the flattened visible list that the list
    /// drawing and m_selectedQuest index into.
    /// </summary>
    private List<QuestEntry> QuestEntries;
    private List<QuestEntry> Quests;
    private class QuestEntry
    {
        public Quest Quest;
        public int Level;
        public bool Expanded;
        public List<QuestEntry> Children;
    }

    private int m_firstQuest;
    private int m_selectedQuest;

    public Rect TitleRect;
    public Rect ListRect;
    public Rect InfoRect;
    public Rect ButtonRect;

    public HeaderColumn[] QuestColumns;

    private QuestEntry CreateQuestEntry(QuestEntry p, Quest q)
    {
        // Level is tree depth: roots get 0 and each child one more than its parent, which drives
        // the indentation in the Quest column.
        QuestEntry entry = new QuestEntry 
        { Quest=q, Level=p == null ? 0 : p.Level + 1, Children=new List<QuestEntry>() };

        if (q is MultiStageQuest)
        {
            MultiStageQuest multi = q as MultiStageQuest;
            // Stages up to and including CurrentStage are added, so a quest at stage 2 gets three
            // children (stages 0, 1 and 2) and later stages stay out of the tree.
            for (int i = 0; i <= multi.CurrentStage; i++)
            {
                entry.Children.Add(CreateQuestEntry(entry, multi.Stages[i]));
            }
        }
        else if (q is MultiPhaseQuest)
        {
            MultiPhaseQuest multi = q as MultiPhaseQuest;
            foreach (var child in multi.Phases)
            {
                entry.Children.Add(CreateQuestEntry(entry, child));
            }
        }

        return entry;
    }

    private void CreateQuestList()
    {
        QuestEntries = new List<QuestEntry>();

        // create the top-level quest entries
        foreach (var quest in QuestManager.Instance.Quests)
            QuestEntries.Add(CreateQuestEntry(null, quest));
    }

    private void AddQuestEntry(List<QuestEntry> quests, QuestEntry entry)
    {
        // A hidden-info entry is dropped together with its whole subtree, even when expanded.
        if (entry.Quest.Type.HideInfo)
            return;

        quests.Add(entry);

        // Depth-first order puts each child directly after its parent, so indentation reads
        // correctly in the flat list.
        if (entry.Children.Count > 0 && entry.Expanded)
        {
            foreach (var child in entry.Children)
                AddQuestEntry(quests, child);
        }
    }

    private void UpdateQuestList()
    {
        Quests = new List<QuestEntry>();

        foreach (var quest in QuestEntries)
            AddQuestEntry(Quests, quest);
    }

    private void Start()
    {
        Buttons = new[]{
            GameUI.CreateButtonInfo("Ok", string.Empty, IconTypes.Ok, KeyCommand.Ok),
        };
        // -1 means no selection, in which case the info pane is drawn as an empty box.
        m_selectedQuest = -1;

        CreateQuestList();
        UpdateQuestList();
    }

    private string QuestColumnFormatter(HeaderColumn column, QuestEntry quest)
    {
        if (column.Name == "Quest")
        {
            // build up the spaces for indentation
            string buffer = string.Empty;
            // Three spaces per level, so a level-2 entry gets six spaces before its description.
            for (int i = 0; i < quest.Level; i++)
                buffer += "   ";

            return buffer + quest.Quest.Description;
        }
        else if (column.Name == "Open")
        {
            // Leaves show nothing, expanded entries "-" and collapsed ones "+".
            if (quest.Children.Count == 0)
                return string.Empty;
            else if (quest.Expanded)
                return "-";
            else
                return "+";
        }

        return string.Empty;
    }

    private void OnGUI()
    {
        GameUI.Setup();

        GUI.Box(TitleRect, string.Empty);
        GameUI.Label(TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + 2, "Quests", TextAlignment.Center);

        GameUIEx.DrawList(GameUIEx.ListOptions.AutoHideScrollBar, ListRect, QuestColumns,
            QuestColumnFormatter, null, Quests, ref m_firstQuest, m_selectedQuest, null,
            questIndex => m_selectedQuest = questIndex,
            quest => !quest.Quest.Completed,
            (used) =>
            {
                if (used.Children.Count > 0)
                {
                    // if we have children, open up
                    used.Expanded = !used.Expanded;
                    UpdateQuestList();
                    // Rebuilding shifts indices, so the selection is found again by looking up the
                    // used entry in the new list.
                    m_selectedQuest = Quests.IndexOf(used);
                }
                else if (Game.CurrentMode == GameMode.World)
                {
                    if (used.Quest.Type.HideInfo)
                        return;

                    // A leaf can be jumped to when its location isn't hidden, or when both its
                    // start and end tiles are already visible.
                    bool tile = (!used.Quest.Type.HideLocation) ||
                        (Game.World.IsTileVisible(used.Quest.Start) && Game.World.IsTileVisible(used.Quest.End));

                    if (tile)
                    {
                        WorldUI.Instance.SetView(used.Quest.End);
                        CloseDialog();
                    }
                }
            });

        if (m_selectedQuest != -1)
            GUI.TextArea(InfoRect, Quests[m_selectedQuest].Quest.Info);
        else
            GUI.Box(InfoRect, string.Empty);

        GameUIEx.ButtonStrip(ButtonRect, Buttons, btn =>
        {
            if (btn.Name == "Ok")
            {
                CloseDialog();
            }
        });
    }

    private void CloseDialog()
    {
        if (OnDone != null)
        {
            OnDone();
            Destroy(gameObject);
        }
        Destroy(gameObject);
    }
}
