using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The general interface that the player is shown whenever they recruit a new character, level up or alter their skills.
/// It can work in several different modes depending on the situation.
/// </summary>
public class PlayerRecruitUI : UIDialog
{
    public Rect OverviewArea, StatsArea, DialogArea, ProfileArea, ButtonArea, SkillListArea, SkillTextArea;

    public Character BaseCharacter; //The base character that this recruit-dialog pertains to
    public bool PreventClassChange; //Prevent the user from changing classes
    public bool CanRefuse; //Can the user refuse the offer?
    public TownResources Cost; // The cost associated with recruiting the character

    public Action<PlayerRecruitUI> OnGuiCallback; //Receives a call after drawing is complete but before input is processed. Useful for sneaking in an extra window in-between the buttons

    public List<Character> CharacterChoices; //The actual characters to be displayed
    public string RecruitMessagePrefix = string.Empty; 

    public int SelectedCharacterIndex = -1; //The index corresponding to the selected character
    public float StatsPadding = 4; //Padding within the stats-area on the left side
    public float StatsRightColumn = 60; //The position of the numeric line-up
    public float StatsDiffOffset = 24; //The distance between the coloumns
    public float StatsLineSize = 14; //The line-height size
    public float StatsLineSpacing = 1; //Space between each line
    public float StatsWidth = 120; //Width of the stats area

    public float TabX = 80; //Tab button positions
    public float TabY = 120;
    private PlayerRecruitTabs m_currentTab;

    private List<PlayerSkillList> m_skillLists;
    public HeaderColumn[] SkillColumns;

    /// <summary>
    /// The character that is currently up to be picked
    /// </summary>
    public Character SelectedCharacter
    {
        // Valid only after Start has filled CharacterChoices and set a default index. An index set
        // from outside must stay within the list, or this throws.
        get { return CharacterChoices[SelectedCharacterIndex]; }
    }

    /// <summary>
    /// CharacterChoices and m_skillLists are parallel lists, so entry i of one belongs to entry i
    /// of the other. OnGUI indexes both with SelectedCharacterIndex, so add to them together.
    /// </summary>
    private void Start()
    {
        CharacterChoices = new List<Character>();
        m_skillLists = new List<PlayerSkillList>();

        //Check if we are a level 1 human without a class, if so then use default choices
        if (!PreventClassChange && BaseCharacter.Level == 1 &&
            BaseCharacter.Portrait.Parts.Race == "Human" &&
            BaseCharacter.Class == ClassManager.Instance.BlankClass)
        {
            RecruitMessagePrefix = "Choose a class for " + BaseCharacter.Name + "\n";
            var baseClasses = new[]
                {
                    ClassManager.Instance.FindClass("Fighter"),
                    ClassManager.Instance.FindClass("Rogue"),
                    ClassManager.Instance.FindClass("Mage"),
                    ClassManager.Instance.FindClass("Priest"),
                };

            // The bound of 4 must match the length of baseClasses. Adding a class means changing
            // both.
            for (int i = 0; i < 4; i++)
            {
                var character = Character.CreatePlayer(baseClasses[i], BaseCharacter.Level, BaseCharacter.Skills,
                                                      BaseCharacter.Portrait,
                                                      null);
                // Every candidate starts from BaseCharacter's attributes. UpdateStats runs after
                // they are assigned so the derived stats reflect them.
                character.BaseAttributes = BaseCharacter.BaseAttributes.Clone();
                character.UpdateStats();
                character.Name = BaseCharacter.Name;
                CharacterChoices.Add(character);
                m_skillLists.Add(new PlayerSkillList(character, SkillColumns));

                character.UpdateStats();
                character.Heal();
            }
        }
        else
        {
            CharacterChoices.Add(BaseCharacter);
            m_skillLists.Add(new PlayerSkillList(BaseCharacter, SkillColumns));
        }

        // A SelectedCharacterIndex preset by the caller is kept. Only the -1 "none chosen" value
        // falls back to the first choice.
        if (SelectedCharacterIndex == -1)
        {
            SelectedCharacterIndex = 0;
        }
    }

    private void DrawStats(Rect statsArea)
    {
        // Coordinates inside the group are relative to the box minus its border. Each row advances
        // StatsLineSize + StatsLineSpacing. With the defaults, HP sits at y=4 and MP at 19, then a
        // 4 gap puts the attributes at 38, 53, ... 113.
        GameUI.BeginGroup(GUI.skin.box.border.Remove(statsArea));

        float y = StatsPadding;
        float xLeft = StatsPadding;
        float xRight = StatsRightColumn;

        Rect area = GameUI.Label(xLeft, y, "HP");
        Rect numArea = GameUI.Label(xRight, y, SelectedCharacter.Stats.MaxHP.ToString());

        // The tooltip covers the union of label and value, so hovering either one shows it.
        ToolTipUI.SetToolTip(RectEx.Union(area, numArea), PlayerInventoryHud.GetHpToolTip());
        y += StatsLineSpacing + StatsLineSize;

        area = GameUI.Label(xLeft, y, "MP");
        numArea = GameUI.Label(xRight, y, SelectedCharacter.Stats.MaxMP.ToString());
        ToolTipUI.SetToolTip(RectEx.Union(area, numArea), PlayerInventoryHud.GetMpToolTip());
        y += StatsLineSpacing + StatsLineSize;

        y += 4;

        // Casts 0..5 to Attribute, so the first six enum values are the ones listed.
        for (int i = 0; i < 6; i++)
        {
            Attribute att = (Attribute)i;
            area = GameUI.Label(xLeft, y, PlayerInventoryHud.GetAttributeNameShort(att));
            numArea = GameUI.Label(xRight, y, SelectedCharacter.Attributes.GetAttribute(att).ToString());
            ToolTipUI.SetToolTip(RectEx.Union(area, numArea), PlayerInventoryHud.GetAttributeToolTip(att));
            y += StatsLineSpacing + StatsLineSize;
        }

        GameUI.EndGroup();
    }

    private void DrawProfile()
    {
        //Draws the character profile-pictures

        GUI.Box(ProfileArea, string.Empty);
        Rect groupSize = GUI.skin.box.border.Remove(ProfileArea);
        // Choices fill a 2-column grid of half-size cells: column is i % 2, row is i / 2. For
        // example, i=3 lands at column 1, row 1. Four choices fill the area, and a fifth would
        // start a row below it.
        if (CharacterChoices.Count > 1)
        {
            float halfWidth = groupSize.width / 2;
            float halfHeight = groupSize.height / 2;
            for (int i = 0; i < CharacterChoices.Count(); i++)
            {
                Rect centeredRect = GameUI.CenterRect(GameUI.ProfileWidth, GameUI.ProfileHeight, halfWidth, halfHeight);
                centeredRect.x += groupSize.x + halfWidth * (i % 2);
                centeredRect.y += groupSize.y + halfHeight * (i / 2);

                var mode = GameUI.ProfileButtonMode.Normal;
                if (SelectedCharacterIndex != i)
                {
                    mode |= GameUI.ProfileButtonMode.DarkenedFG;
                }

                // Selection by clicking a portrait is only possible when there are several
                // choices.
                if (GameUI.DrawProfile(CharacterChoices[i], centeredRect.x, centeredRect.y, mode))
                {
                    SelectedCharacterIndex = i;
                }
            }
        }
        else
        {
            // A single choice is centred in the whole ProfileArea rather than the border-inset
            // area. It draws BaseCharacter, which is then the only entry in CharacterChoices.
            Rect centeredRect = GameUI.CenterRect(GameUI.ProfileWidth + StatsPadding, GameUI.ProfileHeight +
                                                 StatsPadding, ProfileArea.width, ProfileArea.height);
            centeredRect.x += ProfileArea.x;
            centeredRect.y += ProfileArea.y;
            GameUI.DrawProfile(BaseCharacter, centeredRect.x, centeredRect.y);
        }
    }

    private void OnGUI()
    {
        GameUI.Setup();
        RectOffset guiBorder = GUI.skin.box.border;

        GUI.Box(OverviewArea, string.Empty);
        GUI.Box(DialogArea, string.Empty);

        var overviewTextBorder = guiBorder.Remove(OverviewArea);
        var dialogTextBorder = guiBorder.Remove(DialogArea);

        GameUI.Label(overviewTextBorder.x + GameUI.ButtonSpacing, overviewTextBorder.y + 2,
                     SelectedCharacter.Name + " is a level " +
                     SelectedCharacter.Level + " " + SelectedCharacter.ClassName);

        if (m_currentTab == PlayerRecruitTabs.Stats)
        {
            // Draw the custom text above the character and class choices segment
            GameUI.Label(DialogArea.center.x, dialogTextBorder.y + 2, RecruitMessagePrefix, TextAlignment.Center);

            // Draw the character portraits and let the player pick a class
            DrawProfile();
        }

        // When the world's resources don't cover Cost, the gold label turns red. hasCost is also
        // passed to the Ok button.
        bool hasCost = Cost <= Game.World.Resources;

        if (hasCost)
        {
            GUI.contentColor = Color.white;
        }
        else
        {
            GUI.contentColor = Color.red;
        }

        if (Cost.Gold > 0)
        {
            GameUI.Label(overviewTextBorder.xMax - GameUI.ButtonSpacing, overviewTextBorder.yMax - 16,
                         Cost.Gold + " G", TextAlignment.Right);
        }

        // Resets the colour so nothing drawn later in this pass is tinted red.
        GUI.contentColor = Color.white;

        // Draw the border around the bottom buttons
        GUI.Box(ButtonArea, string.Empty);

        //Draw application tabs, pretty much just buttons that control the "app"
        float tabWidth = 48; //Tab button dimensions
        float tabHeight = 16;
        float tabX = TabX;

        // Assumes PlayerRecruitTabs has exactly two values, 0 and 1. The button text is the enum
        // name.
        for (int i = 0; i < 2; i++)
        {
            var newTab = (PlayerRecruitTabs)i;
            Rect tabRect = new Rect(tabX, TabY, tabWidth, tabHeight);
            if (GameUI.TextButton(tabRect, newTab.ToString(), newTab != m_currentTab))
            {
                m_currentTab = newTab;
                // Switching tabs ends this GUI pass early. The content, Ok/Cancel and
                // OnGuiCallback are skipped until the next pass.
                return;
            }

            tabX += GameUI.ButtonSpacing + tabWidth;
        }

        //Draw the stuff in the middle depending on currently selected app
        if (m_currentTab == PlayerRecruitTabs.Stats)
        {
            GUI.Box(StatsArea, string.Empty);
            DrawStats(StatsArea);
        }
        else if (m_currentTab == PlayerRecruitTabs.Skills)
        {
            // Uses the same index as CharacterChoices, relying on the parallel lists built in
            // Start.
            m_skillLists[SelectedCharacterIndex].Show(SkillListArea, SkillTextArea);
        }

        Rect textBorder = GUI.skin.box.border.Remove(ButtonArea);

        // Draw the ok button
        if (GameUI.Button(textBorder.xMax - GameUI.ButtonSpacing - GameUI.ButtonWidth,
                          textBorder.yMax - GameUI.ButtonSpacing - GameUI.ButtonHeight,
                          GameUI.OkButton, hasCost))
        {
            // Fire the event to signal that player interaction is complete
            if (OnDone != null)
            {
                // OnDone fires before Destroy. Unity defers the actual destruction, so the rest of
                // this OnGUI, including OnGuiCallback, still runs.
                OnDone();
            }

            // Close the window after the Ok button is clicked
            Destroy(gameObject);
        }
            // Draw the cancel button
        else if (CanRefuse && GameUI.Button(textBorder.xMax - (GameUI.ButtonSpacing + GameUI.ButtonWidth) * 2,
                                            textBorder.yMax - GameUI.ButtonSpacing - GameUI.ButtonHeight,
                                            GameUI.CancelButton))
        {
            // Fire the event to signal that player interaction is complete
            if (OnCancel != null)
            {
                // Cancel is only offered when CanRefuse is set, and only tested when Ok was not
                // clicked this pass.
                OnCancel();
            }

            // Close the window after the Cancel button is clicked
            Destroy(gameObject);
        }

        if (OnGuiCallback != null)
        {
            OnGuiCallback(this);
        }
    }
}
