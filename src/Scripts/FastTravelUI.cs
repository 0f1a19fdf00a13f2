using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stable dialog that shows where a party can travel to and how much it costs.
/// </summary>
public class FastTravelUI : BuildingDialogUI
{
	public Action OnMoved;
	public Rect InfoRect;
	public Rect PartyRect;
	public Rect TownRect;

	public AnimatedTextureAtlas WorldTiles;

	public Vector2 WorldResourcePosition;

	public float ScrollRightOffset;
	public float ScrollLeftOffset;
	private ButtonInfo m_scrollLeft;
	private ButtonInfo m_scrollRight;

	private List<WorldParty> m_parties;
	public WorldParty SelectedParty
	{
		// m_parties is indexed directly, so this needs at least one party found in the town.
		get { return m_parties[m_selectedParty]; }
	}
	private int m_selectedParty = 0;

	private int m_firstTown = 0;
	private List<ButtonInfo> m_townButtons;
	private List<Town> m_towns;

	private void Start()
	{
		m_scrollLeft = GameUI.CreateButtonInfo("Scroll Left", IconTypes.ScrollLeft);
		m_scrollRight = GameUI.CreateButtonInfo("Scroll Right", IconTypes.ScrollRight);
		m_parties = Game.World.FindPartiesInTown(TownUI.Town);
		SetTownButtons();
	}

	private void SetTownButtons()
	{
		m_townButtons = new List<ButtonInfo>();
		m_towns = new List<Town>();
		foreach (Town town in Game.World.Towns)
		{
			if (town == TownUI.Town)
				continue;
			if (!town.Owned)
				continue;
			m_towns.Add(town);
			AnimatedTextureAtlas atlas = FlowController.Instance.WorldTextures;
			TextureAnimationEntry entry = atlas.Animations[town.Type.IconAnimations[town.Icon]];
			m_townButtons.Add(GameUI.CreateButtonInfo(string.Empty, town.Name, WorldTiles, entry.Frames[0], KeyCommand.None));
		}
	}

	private int CalculateCost(Town fromTown, Town toTown)
	{
		int dist = PointEx.Distance(fromTown.Position, toTown.Position);
		// Stables are matched by building type name. Null building slots are skipped.
		Building stableA = fromTown.Buildings.Find(b => b != null && b.Type.Name == "Stables"); // The stable in the general town we are at
		Building stableB = toTown.Buildings.Find(b => b != null && b.Type.Name == "Stables"); // The stable in the town the user clicked
		int costPerTic = 50; // the base cost, for now its 50
		int reduction = 0; // How much to reduce the cost in as a percentage

		// Buildings can be owned in any means. So we check the stables level for a reduction
		if (stableA != null)
			reduction += 10 * (1 + stableA.Level);
		if (stableB != null)
			reduction += 10 * (1 + stableB.Level);

		// Integer maths, rounded down. Stable levels 1 and 0 give a reduction of 10*2 + 10*1 = 30.
		// That makes (5000 - 1500) / 100 = 35 gold per tic, and a distance of 4 costs 140.
		int ticCost = (100 * costPerTic - reduction * costPerTic) / 100;
		return dist * ticCost;
	}

	private void OnGUI()
	{
		GameUI.Setup();
		GameUI.ShowWorldResources(Game.World.Resources, WorldResourcePosition.x, WorldResourcePosition.y);

		// Show an area for the parties the user can select (the ones stationed in this building)
		GUI.Box(PartyRect, string.Empty);
		Rect partyBoxInterior = GUI.skin.box.border.Remove(PartyRect);
		for (int i = 0; i < m_parties.Count; i++)
		{
			float x = partyBoxInterior.x + GameUI.ButtonSpacing + i * (GameUI.ProfileWidth + GameUI.ButtonSpacing);
			float y = partyBoxInterior.y;
			WorldParty party = m_parties[i];
			GameUI.ProfileButtonMode mode = GameUI.ProfileButtonMode.Normal;
			if (i != m_selectedParty)
				mode = GameUI.ProfileButtonMode.NormalDark;
			if (GameUI.DrawProfile(party.Party.Leader as Character,
					x, y,
					mode | GameUI.ProfileButtonMode.NoText, true,
					party.BackgroundImage))
			{
				m_selectedParty = i;
				// Returning ends this frame's drawing. The new selection shows up on the next
				// frame.
				return;
			}
		}

		// now the towns we can travel to
		GUI.Box(TownRect, string.Empty);
		Rect townBoxInterior = GUI.skin.box.border.Remove(TownRect);
		float w = GameUI.ButtonWidth + GameUI.ButtonSpacing * 3; // To account for the price underneath
		float h = GameUI.ButtonHeight + GameUI.ButtonSpacing + 10; // To account for the price underneath
		// Whole cells per row times whole rows. A 200x100 interior with 50x40 cells gives 4 * 2 =
		// 8 towns per page.
		int townsPerPage = (int)(townBoxInterior.width / w) * (int)(townBoxInterior.height / h);
		if (GameUI.Button(TownRect.x + ScrollLeftOffset, TownRect.y + (TownRect.height - GameUI.ButtonHeight) / 2, m_scrollLeft, m_firstTown > 0 ? GameUI.ButtonOptions.Normal : GameUI.ButtonOptions.Disabled))
		{
			m_firstTown -= townsPerPage;
		}
		int lastTownDrawn = m_firstTown;
		float townx = townBoxInterior.x;
		float towny = townBoxInterior.y + 4;
		for (int i = m_firstTown; i < m_towns.Count; ++i)
		{
			// Create a button for the town and a price
			Rect buttonRect = new Rect(townx + GameUI.ButtonSpacing, towny, GameUI.ButtonWidth, GameUI.ButtonHeight);
			int cost = CalculateCost(TownUI.Town, m_towns[i]);
			bool canAfford = cost <= Game.World.Resources.Gold;

			// If the user can afford to travel and clicks, do it
			if (GameUI.Button(buttonRect, m_townButtons[i], canAfford ? GameUI.ButtonOptions.Normal : GameUI.ButtonOptions.Disabled))
			{
				// The party's movement points are zeroed and its path cleared, so it does nothing
				// more this turn after the jump.
				Game.World.Resources.Gold -= cost;
				Game.World.MoveTo(m_parties[m_selectedParty], m_towns[i].Position);
				m_parties[m_selectedParty].MovementPoints = 0;
				m_parties[m_selectedParty].Path = null;
				if (OnMoved != null)
					OnMoved();
				Destroy(gameObject);
			}
			// The colour is saved and restored so the red only tints this price label.
			Color c = GUI.color;
			if (!canAfford)
				GUI.color = Color.red;
			GameUI.CenteredLabel(buttonRect.center.x, buttonRect.yMax + 4, cost.ToString());
			GUI.color = c;

			// lastTownDrawn decides whether the right scroll button is enabled.
			lastTownDrawn = i;

			townx += w;
			// Wrap to the next row when another cell would not fit. Stop when another row would
			// not fit.
			if (townx + w > townBoxInterior.xMax)
			{
				towny += h;
				townx = townBoxInterior.x;
				if (towny + h > townBoxInterior.yMax)
					break;
			}
		}
		if (GameUI.Button(TownRect.x + TownRect.width + ScrollRightOffset, TownRect.y + (TownRect.height - GameUI.ButtonHeight) / 2, m_scrollRight, lastTownDrawn < m_towns.Count - 1 ? GameUI.ButtonOptions.Normal : GameUI.ButtonOptions.Disabled))
		{
			m_firstTown += townsPerPage;
		}

		// the final ok/cancel buttons for the dialog
		if (GameUI.Button(320.0f - GameUI.ButtonWidth - GameUI.ButtonSpacing, 240f - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.OkButton))
		{
			if (OnDone != null)
				OnDone();
			Destroy(gameObject);
		}
	}
}
