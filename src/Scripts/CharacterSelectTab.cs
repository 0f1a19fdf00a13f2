/*
 * Shows heroes as a paged grid of profile buttons with left and right scroll buttons, each cell
 * showing the hero's cost in red when world resources do not cover it. Subclasses supply the hero
 * list and, through the virtual hooks, decide which heroes can be picked, what a pick does and
 * what it costs. The list is rebuilt on Start, on tab selection and after each pick.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterSelectTab : BuildingTab
{
    public string Description;

    public Rect HeroArea;
    private int m_firstHero;

    private ButtonInfo m_scrollLeft, m_scrollRight;

    protected List<Creature> m_activeHeroes;

    protected void Start()
    {
        // get the list of characters in the town
        UpdateCharacterList();

        m_firstHero = 0;

        m_scrollLeft = GameUI.CreateButtonInfo("Scroll Left", IconTypes.ScrollLeft);
        m_scrollRight = GameUI.CreateButtonInfo("Scroll Right", IconTypes.ScrollRight);

        m_scrollLeft.Options = GameUI.ButtonOptions.ForceBackground;
        m_scrollRight.Options = GameUI.ButtonOptions.ForceBackground;
    }

    /// <summary>
    /// The base list is empty; subclasses override this to fill m_activeHeroes.
    /// </summary>
    protected virtual void UpdateCharacterList()
    {
        m_activeHeroes = new List<Creature>();
    }

    protected virtual bool CanSelectCharacter(Character hero)
    {
        return false;
    }
    protected virtual void CharacterSelected(Character hero)
    {
    }
    protected virtual TownResources GetCost(Character hero)
    {
        return new TownResources();
    }

    public override void TabSelected()
    {
        base.TabSelected();

        UpdateCharacterList();
    }

    void OnGUI()
    {
        GameUI.Setup();

        // title
        GUI.Box(TitleRect, string.Empty);
        GameUI.Label(TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + 2, Title, TextAlignment.Center);

        // basic area
        GUI.TextArea(TabRegion, Description);
        
        // area to hold hero list
        GUI.Box(HeroArea, string.Empty);
        // A cell is the profile image plus padding, with hrHeight added to the height for the cost
        // row underneath; columns and rows are truncated to whole cells, e.g. a 300-wide area with
        // 60-wide cells gives 5 columns.
        int hrHeight = 22;
        int width = (int)(GameUI.ProfileImageWidth + GameUI.ProfilePadding);
        int height = (int)(GameUI.ProfileImageHeight + GameUI.ProfilePadding + hrHeight);
        int cols = (int)(HeroArea.width / width);
        int rows = (int)(HeroArea.height / height);
        // The grid is centred across TabRegion's width and then shifted by HeroArea.x, while its
        // top is pinned to HeroArea's top plus padding.
        Rect effectiveArea = GameUI.CenterRect(
            cols * width,
            rows * height,
            TabRegion.width,
            HeroArea.height
        );
        effectiveArea.x += HeroArea.x;
        effectiveArea.y = HeroArea.y + GameUI.ProfilePadding;

        int rowTotal = rows * cols;

        // Pages hold rows * cols heroes; e.g. with 4 per page and 9 heroes, first=4 enables right
        // (8 < 9), while first=8 does not (12 < 9 is false).
        bool left = m_firstHero > 0;
        bool right = m_firstHero + rowTotal < m_activeHeroes.Count;

        // Both scroll buttons use different x and y positions depending on IsTown, with 320 taken
        // as the right edge.
        if (GameUI.Button(IsTown ? GameUI.ButtonSpacing : 6, IsTown ? (effectiveArea.y + 12) : (effectiveArea.y + 64),
            m_scrollLeft,
            left ? GameUI.ButtonOptions.Normal : GameUI.ButtonOptions.Disabled
			))
        {
            m_firstHero -= rowTotal;
        }
		if (GameUI.Button(IsTown ? (320 - GameUI.ButtonWidth - GameUI.ButtonSpacing) : (320 - GameUI.ButtonWidth - 6), IsTown ? (effectiveArea.y + 12) : (effectiveArea.y + 64),
			m_scrollRight,
			right ? GameUI.ButtonOptions.Normal : GameUI.ButtonOptions.Disabled
		))
        {
            m_firstHero += rowTotal;
        }

        GameUI.BeginGroup(effectiveArea);
        for (int row = 0; row < rows; ++row)
        {
            float top = row * height;
            for (int col = 0; col < cols; ++col)
            {
                int i = col + cols * row + m_firstHero;
                Character hero = i < m_activeHeroes.Count ? (m_activeHeroes[i] as Character) : null;

                GameUI.ProfileButtonMode mode = hero != null ? GameUI.ProfileButtonMode.Normal : GameUI.ProfileButtonMode.None;
                // Cells past the end of the list are drawn empty and are never clickable.
                bool enabled = hero != null && CanSelectCharacter(hero);

                float left0 = col * width;
                if (GameUI.DrawProfile(hero, left0, top, mode, enabled))
                {
                    // After a pick the list is rebuilt and the group is closed before returning,
                    // which keeps BeginGroup and EndGroup paired.
                    CharacterSelected(hero);

                    UpdateCharacterList();
                    GameUI.EndGroup();
                    return;
                }

                if (hero != null)
                {
                    TownResources cost = GetCost(hero);

                    // Resources and cost are compared with TownResources' >= operator; the result
                    // only picks the text colour.
                    bool paidFor = Game.World.Resources >= cost;

                    if (paidFor)
                    {
                        GUI.contentColor = Color.white;
                    }
                    else
                    {
                        GUI.contentColor = Color.red;
                    }

                    float left1 = left0 + GameUI.ProfileWidth;
                    float top1 = top + GameUI.ProfileHeight + 1;
                    GameUI.ShowWorldResources(cost, left1, top1);
                    // Resets the colour so later GUI drawing is not tinted red.
                    GUI.contentColor = Color.white;
                }
            }
        }
        GameUI.EndGroup();
    }
}
