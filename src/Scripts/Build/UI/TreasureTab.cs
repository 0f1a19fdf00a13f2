using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Sells treasure maps, one choice per price in Costs. Buying one creates a multi-stage treasure
/// hunt quest.
/// </summary>
public class TreasureTab : BuildingTab
{
    InteractiveWorldObject  m_worldObject;
    WorldObjectType         m_type;

    // Inspector properties
    public QuestType        TreasureHuntQuest;
    public QuestType        GoToQuest;
    public string           Description;        // One long string, seperated by \n
    public int[]            Costs;
    public Rect             TextRect;
    public Rect             OptionsRect;
    public HeaderColumn[]   OptionColumns;

    // Private members
    int                 m_selectedItem = -1;
    List<int>           m_choices;
    int                 m_firstItem;

    void Start()
    {
        TabbedWorldUI p = transform.parent.GetComponent<TabbedWorldUI>();
        m_worldObject = p.WorldObject;

        // Initialize choices.
        m_choices = new List<int>(Costs);
    }

    /// <summary>
    /// Creates a treasure hunt.
    /// </summary>
    /// <param name="startPos">Start position.</param>
    /// <param name="quality">Quality of the hunt.</param>
    public void CreateTreasureHunt(Point startPos, int quality)
    {
        // The treasure hunt is a multi-stage quest made of go to quests,
        // each one leading further from the start position.

        Quest quest = QuestType.CreateQuest(TreasureHuntQuest, m_worldObject.Position, m_worldObject.Position);
        MultiStageQuest multi = quest as MultiStageQuest;

        // Quality 1 gives 3 stages and quality 2 gives 5.
        int quests = 1 + quality * 2;
        // Stage distance is 4 plus a random value between quality and 3 * quality. For quality 2
        // that is from MyRandom.Range(2, 6).
        int moves = 4 + MyRandom.Range(quality, 3 * quality);
        Point pos = startPos;
        for (int q = 0; q < quests; q++) {
            // The last argument is true for every stage except the final one.
            Point dest = Game.World.FindEmptyTile(pos, moves, q + 1 < quests);
            // Each stage's destination is searched for from the previous destination, so the hunt
            // leads further on step by step.
            Quest goto_quest = QuestType.CreateQuest(GoToQuest, startPos, dest);
            pos = dest;
            multi.Stages.Add(goto_quest);
        }

        QuestManager.CreateQuest(quest);
    }

    #region UI callbacks

    void OnGUI()
    {
        GameUI.Setup();

        GUI.Box(TitleRect, string.Empty);
        GameUI.Label(TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + 2, Title, TextAlignment.Center);

        GUI.TextArea(TextRect, Description);

        GUI.Box(OptionsRect, string.Empty);
        GameUIEx.DrawList(GameUIEx.ListOptions.Default, OptionsRect, OptionColumns, (column, choice) => "Buy a map for " + choice + " Gold", null, m_choices, ref m_firstItem, m_selectedItem, null,
            item =>  m_selectedItem = item,
            choice => choice <= Game.World.Resources.Gold,
            choice => {
                // Gold is deducted before the hunt is built.
                Game.World.Resources.Gold -= choice;

                // Create a treasure hunt.
                int index = m_choices.IndexOf(choice) + 1;
                index *= index;
                index = MyRandom.Range(1, index);

                // Create a treasure hunt task.
                CreateTreasureHunt(m_worldObject.Position, index);

                // Close the UI
                transform.parent.GetComponent<TabbedWorldUI>().CloseUI();
            });
    }

    #endregion
}
