/*
 * Runs a world event dialog in two phases chosen by m_choice: while it is null the event's choices
 * are listed, and once set the response and reward are shown with an OK button. ChoiceMade
 * prepares the text and any loot, and ApplyChoice commits costs, rewards, fame, karma, items and
 * actions. A choice with an empty Response is applied at once, skipping the reply phase.
 * OnChoiceMade and OnChoiceApplied receive the event type and the choice's index, and the dialog
 * destroys itself after applying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldEventUI : UIDialog
{
    public WorldEventType               EventType;

    public Rect                         TitleRect;
    public Rect                         TextRect;
    public Rect                         TextReplyRect;
    public Rect                         OptionsRect;
    public Rect                         NoOptionsRect;

    public string                       Title;
    public string                       Text;
    public HeaderColumn[]               OptionColumns;
    public Action<WorldEventType, int>  OnChoiceMade;
    public Action<WorldEventType, int>  OnChoiceApplied;

    int                                 m_firstItem;
    int                                 m_selectedItem = -1;
    List<Item>                          m_items = null;
    WorldEventChoice                    m_choice = null;
    protected List<WorldEventChoice>    m_choices;

    protected virtual void Start()
    {
        // Copied into a list for the list drawer; subclasses may rewrite Text and Title after
        // this.
        m_choices = new List<WorldEventChoice>(EventType.Choices);
        Text = EventType.Details;
        Title = EventType.Description;
    }

    protected virtual string Formatter(HeaderColumn header, WorldEventChoice choice)
    {
        string text = choice.Text;
        // Only a nonzero gold or crystal cost is appended, as the trimmed treasure description in
        // brackets.
        if (choice.Cost.Gold != 0 || choice.Cost.Crystal != 0) {
            text += " (" + GameUIEx.GetTreasureDescription(choice.Cost, null, 0).Trim() + ")";
        }
        return text;
    }

    protected virtual void ChoiceMade(WorldEventChoice choice)
    {
        // Generate some items.
        if (choice.ItemQuality > 0) {
            m_items = new List<Item>();
            // Quality grows with fame: ItemQuality 2 and FameLv 7 give 2 + (int)2.1 = 4, with a
            // second argument of 1.0 + 0.4 = 1.4.
            Item loot = ItemGenerator.GenerateRandomItem(choice.ItemQuality + (int)(Game.FameLv * 0.3), 1.0f + choice.ItemQuality * 0.2f);
            m_items.Add(loot);
        }

        m_choice = choice;
		// Loot is generated before applying, so the reward text lists the same items that
		// ApplyChoice later adds.
		Text = m_choice.Response + "\n\n" + GameUIEx.GetTreasureDescription(Game.Difficulty.AdjustResources(choice.Reward), m_items, 0).Trim();
    }

    protected virtual void ApplyChoice(WorldEventChoice choice)
    {
		// The reward is adjusted for difficulty the same way as in the text ChoiceMade shows.
		Game.World.Resources -= choice.Cost;
        Game.World.Resources += Game.Difficulty.AdjustResources(choice.Reward);
        Game.AddFame(choice.Fame);
        Game.Karma += choice.Karma;
        // m_items is only set by choices whose ItemQuality is above 0.
        if (m_items != null) {
            Game.Inventory.AddRange(m_items);
        }

        foreach (WorldEventAction a in choice.Actions) {
            a.Apply();
        }
    }

    #region UI callbacks

    void OnGUI()
    {
        GameUI.Setup();

        GUI.Box(TitleRect, string.Empty);
        GameUI.Label(TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + 2, Title, TextAlignment.Center);

        if (m_choice == null) {
			GUI.TextArea(TextRect, Text);

            GUI.Box(OptionsRect, string.Empty);
            GameUIEx.DrawList(GameUIEx.ListOptions.Default, OptionsRect, OptionColumns, Formatter, null, m_choices, ref m_firstItem, m_selectedItem, null,
                              item =>  m_selectedItem = item,
                              (choice) => {
                                  // Free choices are always selectable; costed ones need resources
                                  // covering Cost.
                                  if (choice.Cost.Gold != 0 || choice.Cost.Crystal != 0) {
                                      return choice.Cost <= Game.World.Resources;
                                  }
                                  return true;
                              },
                              (choice) => {
                                  ChoiceMade(choice);
                                  if (OnChoiceMade != null) {
                                      // The index is the choice's position in m_choices, which
                                      // keeps the order of EventType.Choices.
                                      OnChoiceMade(EventType, m_choices.IndexOf(m_choice));
                                  }
                         
                                  // A choice with no response text skips the reply phase and is
                                  // applied and closed right away.
                                  if (choice.Response == string.Empty) {
                                      ApplyChoice(m_choice);
                                      if (OnChoiceApplied != null) {
                                          OnChoiceApplied(EventType, m_choices.IndexOf(m_choice));
                                      }
                                      Destroy(gameObject);
                                  }
                              });
        }
        else {
            GUI.TextArea(TextReplyRect, Text);
            GUI.Box(NoOptionsRect, string.Empty);
            // The OK button is centred with OptionsRect's width, measured from NoOptionsRect's
            // left edge.
            if(GameUI.Button(NoOptionsRect.x + (OptionsRect.width - GameUI.ButtonWidth) * 0.5f, NoOptionsRect.y + GameUI.ButtonSpacing, GameUI.OkButton)) {
                ApplyChoice(m_choice);
                if (OnChoiceApplied != null) {
                    OnChoiceApplied(EventType, m_choices.IndexOf(m_choice));
                }
                Destroy(gameObject);
            }
        }
    }

    #endregion
}
