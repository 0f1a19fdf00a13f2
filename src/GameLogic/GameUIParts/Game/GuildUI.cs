/*
 * Runs a town guild dialog with three panels: one party's member slots, a scrollable grid of the
 * town's idle heroes, and a row of recruits from the town hall. Start must run before OnGUI
 * because it fills Town, the party list and Recruits. Each OnGUI pass draws every panel, and
 * clicks move the dialog between Default, ModifyParty and DismissHero. A click stores a party slot
 * index or a town hero index. When both are stored, the end of OnGUI swaps that party member with
 * that town hero. Pressing OK drops parties left with no members, calls OnDone and destroys the
 * dialog.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuildUI : BuildingDialogUI
{
	/// <summary>
	/// Holds the same list object as the town hall's Recruits, so a recruit removed here is also
	/// gone from the town hall.
	/// </summary>
	public List<Character> Recruits;
	public PlayerRecruitUI RecruitDialog;

	// Party Grid Position
	public float PartyX;
	public float PartyY;

	// Recruit info
	private enum UIMode
	{
		Default,
		ModifyParty,
		DismissHero
	}

	public Rect RecruitRect;

	// Hero Grid Position
	public float HeroX;
	public float HeroY;
	public int NumHeroRows = 3;
	public int NumHeroColumns = 4;

	public Rect DismissRect;

	public ButtonInfo PreviousPartyButton;
	public ButtonInfo NextPartyButton;
	
	// Current UI state
	private UIMode m_mode;
	/// <summary>
	/// Index into m_parties; 0 selects the null slot, which shows the "Create Party" button instead
	/// of a party.
	/// </summary>
	private int m_currentParty;
	/// <summary>
	/// Index 0 holds null, and the parties present in the town follow it; created parties are
	/// appended and disbanded ones are removed.
	/// </summary>
	private List<WorldParty> m_parties;
	private Town Town;
	/// <summary>
	/// Both selection indices use -1 for "nothing selected". m_selectedHeroIndex is an absolute
	/// index into Town.Heroes and may point past its end at an empty grid cell.
	/// </summary>
	private int m_selectedPartyIndex;
	private int m_selectedHeroIndex;

	// First row displayed on the right.
	private int m_firstHeroRow;

	// Getter/setters
	private WorldParty Party
	{
		// Returns null while the null slot at index 0 is current.
		get
		{
			return m_parties[m_currentParty];
		}
	}

	private void Start()
	{
		m_mode = UIMode.Default;
		// Both selections start cleared.
		m_selectedPartyIndex = m_selectedHeroIndex = -1;
		m_firstHeroRow = 0;

		Town = Building.GetTown();
		m_parties = new List<WorldParty>();
		m_parties.Add(null);/* A null party is ok */
		m_parties.AddRange(Game.World.FindPartiesInTown(Town));
		// Example: two parties in town give [null, p1, p2], and p1 is shown first; with none, only
		// the null slot remains and 0 is kept.
		m_currentParty = 0;
		if (m_parties.Count > 1)
		{
			m_currentParty = 1;
		}

		// Find recruits.
		Recruits = (Town.Buildings.Find(b => b is BuildingTownHall) as BuildingTownHall).Recruits;
	}

	public bool HasParty
	{
		get
		{
			return m_parties.Count > 1 && Party != null;
		}
	}

	public bool IsPartyEditable
	{
		get
		{
			return HasParty;
		}
	}

	// Draw the party.
	private void DrawPartyGrid()
	{
		// Draws NumMembers slots in two columns, with slot i at row i / 2 and column i % 2 (slot 3
		// is row 1, column 1). Slots at or past Members.Count are drawn as empty profiles.
		for (int i = 0; i < Party.Party.NumMembers; ++i)
		{
			Character hero = (i < Party.Party.Members.Count) ?
				Party.Party.Members[i] as Character :
				null;

			float y = PartyY + (i / 2) * (GameUI.ProfileWidth + GameUI.ProfilePadding);
			float x = PartyX + (i % 2) * (GameUI.ProfileWidth + GameUI.ProfilePadding);

			if (m_mode == UIMode.Default)
			{
				// In Default, clicking a slot selects it and starts ModifyParty.
				if (GameUI.DrawProfile(hero, x, y, IsPartyEditable ? GameUI.ProfileButtonMode.Both : GameUI.ProfileButtonMode.None))
				{
					m_mode = UIMode.ModifyParty;
					m_selectedPartyIndex = i;
				}
			}
			else if (m_mode == UIMode.ModifyParty)
			{
				if (hero == null)
				{
					// Empty slots read "Add" while no party slot is selected (only a town hero
					// is), and "Move" when one party slot is already picked.
					GameUI.EmptyHeroText = m_selectedPartyIndex == -1 ?
						"Add" :
						"Move";
				}

				if (GameUI.DrawProfile(hero, x, y, IsPartyEditable ? GameUI.ProfileButtonMode.Both : GameUI.ProfileButtonMode.None))
				{
					// A second party click swaps the two members inside the party and ends the
					// edit. The first click only records the slot.
					if (m_selectedPartyIndex != -1)
					{
						// Previous one was selected.
						// Swap the two.
						Creature temp = Party.Party.Members[m_selectedPartyIndex];
						Party.Party.Members[m_selectedPartyIndex] = Party.Party.Members[i];
						Party.Party.Members[i] = temp;
						m_selectedPartyIndex = m_selectedHeroIndex = -1;
						m_mode = UIMode.Default;
					}
					else
					{
						// Not selected. Select it.
						m_selectedPartyIndex = i;
					}
				}
			}

			x += GameUI.ProfileWidth + GameUI.ProfilePadding;
		}
	}

	private void DrawHeroGrid()
	{
		// Draw the hero grid
		int index = m_firstHeroRow * NumHeroColumns;

		for (int j = 0; j < NumHeroRows; ++j)
		{
			float y = HeroY + j * (GameUI.ProfileHeight + GameUI.ProfilePadding);
			for (int i = 0; i < NumHeroColumns; ++i)
			{
				float x = HeroX + i * (GameUI.ProfileWidth + GameUI.ProfilePadding);

				// Get hero at this position.
				Character hero = null;
				if (index < Town.Heroes.Count())
				{
					hero = Town.Heroes[index];
				}

				// Draw it.
				if (m_mode == UIMode.Default)
				{
					if (GameUI.DrawProfile(hero, x, y))
					{
						m_mode = UIMode.ModifyParty;
						m_selectedHeroIndex = index;
					}
				}
				else if (m_mode == UIMode.ModifyParty || m_mode == UIMode.DismissHero)
				{
					if (hero == null && m_mode == UIMode.ModifyParty)
					{
						GameUI.EmptyHeroText = m_selectedPartyIndex == -1 ?
							"Move" :
							"Remove";
					}

					if (GameUI.DrawProfile(hero, x, y, GameUI.ProfileButtonMode.Both))
					{
						// Hero-to-hero swap. The list is padded with nulls up to the clicked
						// index, so a hero can be moved into an empty cell beyond the current end.
						if (m_selectedHeroIndex != -1)
						{
							// Previous one was selected.
							// Swap the two.
							Character temp = Town.Heroes[m_selectedHeroIndex];
							while (index >= Town.Heroes.Count)
							{
								Town.Heroes.Add(null);
							}

							Town.Heroes[m_selectedHeroIndex] = Town.Heroes[index];
							Town.Heroes[index] = temp;
							m_selectedPartyIndex = m_selectedHeroIndex = -1;
							m_mode = UIMode.Default;
						}
						else if (m_mode == UIMode.DismissHero)
						{
							// Dismiss this hero.
							if (index < Town.Heroes.Count)
							{
								// Dismissal writes null rather than removing the entry, so the
								// other heroes keep their grid positions and the hole can later be
								// reused by a recruit.
								Town.Heroes[index] = null;
							}
							m_mode = UIMode.Default;
						}
						else
						{
							// Not selected.
							m_selectedHeroIndex = index;
						}
					}
				}

				index++;
			}
		}

		// Draw the scrolling buttons.
		float sx = HeroX + NumHeroColumns * (GameUI.ProfileWidth + GameUI.ProfilePadding) / 2f;
		sx -= GameUI.ButtonWidth - GameUI.ButtonSpacing / 2f;
		float sy = HeroY + NumHeroRows * (GameUI.ProfileHeight + GameUI.ProfilePadding);
		if (GameUI.Button(sx, sy, GameUI.ScrollUpButton, m_firstHeroRow != 0))
		{
			m_firstHeroRow--;
		}

		sx += GameUI.ButtonWidth + GameUI.ButtonSpacing;
		// Example: with rows starting at 0, a 4×3 grid shows 12 cells, so 13 heroes enables
		// scrolling down (0 + 12 < 13).
		bool canMoveDown = ((m_firstHeroRow * NumHeroColumns) + (NumHeroColumns * NumHeroRows)) < Town.Heroes.Count;
		if (GameUI.Button(sx, sy, GameUI.ScrollDownButton, canMoveDown))
		{
			m_firstHeroRow++;
		}
	}

	/// <summary>
	/// Multiplies v, v-1, …, 1, so a value of 0 or below returns 1.
	/// </summary>
	private int Factorial(int v)
	{
		int val= 1;
		for (int j = 0; j < v; ++j)
		{
			val *= v - j;
		}
		return val;
	}

	// Draw recruit candidates.
	private void DrawRecruits()
	{
		// Centres the recruits horizontally inside the box's inner area and leaves 24 pixels below
		// them for the price label.
		GUI.Box(RecruitRect, string.Empty);
		Rect inner = GUI.skin.box.border.Remove(RecruitRect);

		// Show recruits.
		float y = 2f + inner.y + (inner.height - GameUI.ProfileHeight - 24f) * 0.5f;
		float width = Recruits.Count * (GameUI.ProfileWidth + GameUI.ProfilePadding) - GameUI.ProfilePadding;
		float x = inner.x + (inner.width - width) * 0.5f;
		for (int i = 0; i < Recruits.Count; ++i)
		{
			// Price is 500 gold per total level, so a recruit with TotalLevel 3 costs 1500 G and
			// is tinted red when gold is short.
			int cost = Recruits[i].TotalLevel * 500;
			bool canAfford = Game.World.Resources.Gold >= cost;
			GUI.contentColor = canAfford ? Color.white : Color.red;
			// A click only acts when the recruit is affordable.
			if (GameUI.DrawProfile(Recruits[i], x, y, GameUI.ProfileButtonMode.Normal, canAfford) && canAfford)
			{
				// Recruit this person.
				PlayerRecruitUI dialog = UIManager.ShowDialog(RecruitDialog) as PlayerRecruitUI;
				dialog.BaseCharacter = Recruits[i];
				dialog.Cost = new TownResources() { Gold = cost };
				dialog.CanRefuse = true;
				// Runs after the recruit dialog confirms, so gold is deducted only then. The new
				// hero fills the first null hole in Town.Heroes, or is appended if there is none.
				dialog.OnDone = () =>
				{
					Game.World.Resources.Gold -= cost;
					dialog.SelectedCharacter.SetStartingEquipment();
					int index = Town.Heroes.IndexOf(null);
					if (index != -1)
					{
						Town.Heroes[index] = dialog.SelectedCharacter;
					}
					else
					{
						Town.Heroes.Add(dialog.SelectedCharacter);
					}

					// i is the loop variable captured by this callback. The break below stops the
					// loop, so i still indexes this recruit when the callback runs.
					Recruits.RemoveAt(i);
					Game.HeroRecruited();
				};
				// Stops drawing the remaining recruits for this pass once a dialog has been
				// opened.
				break;
			}

			GUI.contentColor = canAfford ? Color.white : Color.red;
			GameUI.Label(x + GameUI.ProfileWidth / 2f, y + GameUI.ProfileHeight + GameUI.ProfilePadding / 2f, cost + " G", TextAlignment.Center );
			GUI.contentColor = Color.white;

			x += GameUI.ProfileWidth + GameUI.ProfilePadding;
		}
	}

	// GUI for guild.
	private void OnGUI()
	{
		GameUI.Setup();

		GUI.Box(new Rect(0f, 0f, 320f, 240f), string.Empty);

		Rect r = new Rect(PartyX, PartyY,
			2f * GameUI.ProfileWidth + GameUI.ProfilePadding,
			3f * GameUI.ProfileHeight + 2f * GameUI.ProfilePadding);
		// With the null slot current, a party of size 6 can be created at the town while the world
		// holds fewer than 6 parties. The new party is appended and becomes current.
		if (Party == null)
		{
			if (Game.World.Parties.Count < 6)
			{
				if (GUI.Button(r, "Create Party"))
				{
					m_parties.Add(Game.World.AssembleParty(new Party(6), Town.Position));
					m_currentParty = m_parties.Count - 1;
				}
			}
			else
			{
				GameUI.TextButton(r, "Max Party\nCount Reached", false);
			}
		}
		else
		{
			DrawPartyGrid();
		}

		float disbandButtonHeight = 20f;
		// Disbanding returns the party to the town. The view then falls back to the first real
		// party, or to the null slot if none is left.
		if (Party != null && GameUI.TextButton(new Rect(r.x, r.yMax + GameUI.ProfilePadding, r.width, disbandButtonHeight), "Disband", null != Party))
		{
			WorldParty worldParty = Party;
			m_parties.Remove(worldParty);
			Game.World.DisassembleParty(worldParty, Town);
			m_currentParty = m_parties.Count > 1 ? 1 : 0;
		}

		// Dismiss can only be toggled from Default or DismissHero, so it can't be entered while a
		// party edit is pending.
		if (GameUI.TextButton(DismissRect, m_mode == UIMode.DismissHero ? "Done" : "Dismiss", m_mode == UIMode.Default || m_mode == UIMode.DismissHero))
		{
			if (m_mode != UIMode.DismissHero)
			{
				m_mode = UIMode.DismissHero;
			}
			else
			{
				m_mode = UIMode.Default;
			}
		}

		if (GameUI.Button(r.x, r.yMax + GameUI.ProfilePadding * 2f + disbandButtonHeight, PreviousPartyButton, m_parties.Count > 1))
		{
			// Cycles with wrap-around, including the null slot; for example, with 3 entries, going
			// back from 0 gives (0 - 1 + 3) % 3 = 2.
			m_currentParty = (m_currentParty - 1 + m_parties.Count) % m_parties.Count;
		}
		else if (GameUI.Button(r.xMax - 12f, r.yMax + GameUI.ProfilePadding * 2f + disbandButtonHeight, NextPartyButton, m_parties.Count > 1))
		{
			m_currentParty = (m_currentParty + 1) % m_parties.Count;
		}

		DrawHeroGrid();
		DrawRecruits();

		if (m_mode == UIMode.Default)
		{
			// No changes to be made.
		}
		else if (m_mode == UIMode.ModifyParty && m_selectedHeroIndex != -1 && m_selectedPartyIndex != -1)
		{
			{
				// One selected from the party inventory, swap with us.
				Character partyHero = Party.Party.Members[m_selectedPartyIndex] as Character;
				while (m_selectedHeroIndex >= Town.Heroes.Count())
				{
					Town.Heroes.Add(null);
				}

				Character guildHero = Town.Heroes[m_selectedHeroIndex];

				// Remove from the party
				Party.Party.RemoveFromParty(partyHero);
				Party.Party.AddToParty(guildHero, m_selectedPartyIndex);
				Town.Heroes[m_selectedHeroIndex] = partyHero;

				m_selectedPartyIndex = m_selectedHeroIndex = -1;
				m_mode = UIMode.Default;
			}
		}

		if (GameUI.Button(320f - GameUI.ButtonWidth - GUI.skin.box.border.right,
			240f - GameUI.ButtonHeight - GUI.skin.box.border.bottom, GameUI.OkButton))
		{
			// Remove any zero member parties.
			foreach (WorldParty p in m_parties)
			{
				if (p != null && p.Party.IsEmpty)
				{
					Game.World.DisassembleParty(p, Town);
				}
			}

			if (OnDone != null)
			{
				OnDone();
			}

			MonoBehaviour.Destroy(gameObject);
		}
	}
}
