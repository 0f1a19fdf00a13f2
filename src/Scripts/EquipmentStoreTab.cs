using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This store tab works identically to the store inventory tab, except instead of the inventory for items bought switching to the backpack
/// it switches to the equipment of the selected hero.
/// </summary>
public class EquipmentStoreTab : StoreBuildingTab
{
	public Rect EquipRect; // The size and location of the box the character will be shown in
	public Rect HeroArea; // The size and location of the character to be displayed on the left

	public Rect EquipStatsRect; // The size & location of the character's equipment stats will be shown in if they are able to equip the item

	public Vector2 CurrentEquipmentPos; // The location of the character's equipped item if the item being bought is equippable
	public Vector2 EquipmentIconPos; // The location of the displayed icon for the item about to be bought for a character

	public Vector2 ScrollLeftPos; // The location of the scroll left icon
	public Vector2 ScrollRightPos;// The location of the scroll right icon

	private ButtonInfo m_equipButton; // An icon to show for the button for viewing equipment instead of the store
	private bool m_equipMode; // If the equipment screen is being accessed, the store will not be shown and everything else will
	private ButtonInfo m_scrollLeft; // The icon to show for the button for shifting the heroes that can be switched too
	private ButtonInfo m_scrollRight;// The icon to show for the button for shifting the heroes that can be switched too

	private int m_activeHero; // The hero/character currently being viewed
	private List<Character> m_heroes; // All of the heroes that are able to equip the item

	private void Start()
	{
		base.Start();
		m_equipButton = GameUI.CreateButtonInfo( "Equip", IconTypes.Equipment );

		m_scrollLeft = GameUI.CreateButtonInfo( "Scroll Left", string.Empty, IconTypes.ScrollLeft );
		m_scrollRight = GameUI.CreateButtonInfo( "Scroll Right", string.Empty, IconTypes.ScrollRight );

		m_heroes = new List<Character>();
		// Only living party members and heroes of owned towns can be picked. The list is built
		// once and is not refreshed while the tab is open.
		foreach ( WorldParty party in Game.World.Parties )
			m_heroes.AddRange( party.Party.LivingMembers.Cast<Character>() );
		foreach ( Town town in Game.World.Towns )
		{
			if ( !town.Owned )
				continue;
			m_heroes.AddRange( town.Heroes );
		}
		// town.Heroes can hold empty (null) slots. Dropping them here means m_heroes[m_activeHero]
		// never gives a null character.
		m_heroes.RemoveAll( h => h == null );
	}

	// The icon to draw for the item
	private void DrawItemIcon( float x, float y, EquippableItem item )
	{
		TextureAtlasEntry entry = GameUI.Icons.FindEntry( item.GetIconType() );
		if (entry != null)
			GameUI.DrawTexture(GameUI.Icons, entry, x, y, TextAlignment.Center);
	}

	private void OnGUI()
	{
		// If we are in equipment mode, we don't want to show any of the other items
		if (m_equipMode)
		{
			// Equipment mode skips base.OnGUI. Only the title, the buy/sell buttons and the store
			// list are redrawn, next to the hero panel.
			ShowTitle();
			ShowBuySellButtons();
			ShowStoreInventory(); // Show all the possible stuff to buy
			// Show the box for where all the equipment for the character can be shown
			GUI.Box(EquipRect, string.Empty);

			// If we cant show any heroes then theres nothing to enter equipment mode
			if (m_heroes.Count == 0)
			{
				// With no heroes, m_heroes cannot be indexed below. Only the toggle is drawn so
				// the player can still leave equipment mode. The return skips the DrawEquipButton
				// at the end, so it is not drawn twice.
				DrawEquipButton();
				return;
			}

			// Get what item we want to buy
			EquippableItem item = null;
			// -1 means nothing is selected. The "as" cast gives null for items that are not
			// equippable, and the stats panel then gets a null item.
			if (m_selectedStoreItem != -1)
				item = StoreInventory[m_selectedStoreItem] as EquippableItem;
			// Get the current character to display
			Character character = m_heroes[m_activeHero];

			// Determine if they can equip the item
			bool canEquip = false;
			// canEquip stays false without an equippable item. The profile is darkened, but
			// "Cannot Equip" needs an item, so the stats panel is still drawn.
			if (item != null)
				canEquip = item.CanEquip(character, item.GetSlot());

			// Get the condition for the character to show different things
			GameUI.ProfileButtonMode mode = canEquip ? GameUI.ProfileButtonMode.Normal : GameUI.ProfileButtonMode.Darkened;
			GameUI.DrawProfile( character,
								HeroArea.x + HeroArea.width * 0.5f - GameUI.ProfileWidth * 0.5f,
								HeroArea.y + HeroArea.height * 0.5f - GameUI.ProfileHeight * 0.5f,
								mode );
			// Show who the character is
			GameUI.Label(
				HeroArea.x + HeroArea.width * 0.5f,
				HeroArea.yMax,
				character.Name,
				TextAlignment.Center
				);

			// If we cant equip the item, show a message explaining it
			if (!canEquip && item != null)
				GameUI.CenteredLabel(
					EquipStatsRect.center.x,
					EquipStatsRect.center.y,
					"Cannot Equip"
					);
			else
			{
				// Show what the equipment stats that this character would look like when equipping the item
				PlayerInventoryHud.DrawEquipmentStats(
					character,
					EquipStatsRect,
					item
					);

				// Show what the character is already equipping, if they are equipping something
				if (item != null)
				{
					// The slot comes from the item, so the current equipment can only be shown
					// when an item is selected.
					EquippableItem current = character.Equipment.GetItem(item.GetSlot());
					if (current != null)
					{
						DrawItemIcon(
							CurrentEquipmentPos.x,
							CurrentEquipmentPos.y,
							current
							);
						GameUI.Label(
							CurrentEquipmentPos.x + 10,
							CurrentEquipmentPos.y,
							GameUIEx.FormatItemName(current, false)
							);
					}
				}
			}

			// Show the icons for to shift which character to equip
			bool enableScroll = true;
			// Count is added before the modulo so the index never goes negative. With 3 heroes,
			// index 0 becomes (0 - 1 + 3) % 3 = 2.
			if (GameUI.Button(
				ScrollLeftPos.x,
				ScrollLeftPos.y,
				m_scrollLeft,
				enableScroll ? GameUI.ButtonOptions.Normal : GameUI.ButtonOptions.Disabled
				))
				m_activeHero = (m_activeHero - 1 + m_heroes.Count) % m_heroes.Count;

			bool enableScroll2 = true;
			// With 3 heroes, index 2 becomes (2 + 1) % 3 = 0.
			if (GameUI.Button(
				ScrollRightPos.x,
				ScrollRightPos.y,
				m_scrollRight,
				enableScroll2 ? GameUI.ButtonOptions.Normal : GameUI.ButtonOptions.Disabled
				))
				m_activeHero = (m_activeHero + 1) % m_heroes.Count;
		}
		else
			// Not in equipment mode, so show everything as normal
			base.OnGUI();

		DrawEquipButton();
	}

	// The button for switching between the store and the equipment screen
	private void DrawEquipButton()
	{
		float w = GameUI.ButtonWidth; // The width of the button
		bool enableEquip = !IsTown; // Equipping is not offered in a town
		if (GameUI.Button(320 - w - GameUI.ButtonSpacing, GameUI.ButtonSpacing * 4 + GameUI.ButtonHeight * 3, m_equipButton, enableEquip ? GameUI.ButtonOptions.Normal : GameUI.ButtonOptions.Disabled))
		{
			m_equipMode = !m_equipMode;
			m_selectedInventoryItem = -1;
		}
	}

	/// <summary>
	/// The item goes onto the active hero only in equipment mode, only for an equippable item, and
	/// only if that hero can wear it. Every other case falls back to base.ItemBought.
	/// </summary>
	protected override void ItemBought( Item bought )
	{
		// If we aren't in equip mode, don't worry about it
		if (!m_equipMode)
		{
			base.ItemBought(bought);
			return;
		}

		// If we bought something that doesn't equip to a character or we are displaying no characters, how would we equip the item anywhere?
		EquippableItem equippable = bought as EquippableItem;
		if (equippable == null || m_heroes.Count == 0)
		{
			base.ItemBought(bought);
			return;
		}

		// If we cant equip it, dont
		Character activeHero = m_heroes[m_activeHero];
		if (!equippable.CanEquip(activeHero, equippable.GetSlot()))
		{
			base.ItemBought(bought);
			return;
		}

		// Equip the item to the character
		EquippableItem current = activeHero.Equipment.GetItem(equippable.GetSlot());
		activeHero.Equipment.SetItem(equippable.GetSlot(), equippable);
		activeHero.UpdateStats();
		if (current != null)
			Game.Inventory.Add(current);
	}
}
