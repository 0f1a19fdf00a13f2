/*
 * Shows the battle menu of usable inventory items whose skill type shares a bit with ItemFilter,
 * and uses an item when its shortcut key is pressed and CanSelect allows it. If AllowAutoHeal is
 * set, two buttons spend HP or MP restoring items on hurt active party members, pass after pass.
 * After each pass the list is rebuilt and the selection reset, because used items leave
 * Game.Inventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class BattleItemUI : BattleMenuUI<Item>
{
	/// <summary>
	/// Bit mask: an item is listed only when its skill's Type and this mask share at least one set
	/// bit.
	/// </summary>
	public SkillType	ItemFilter = SkillType.Combat;
	public bool			AllowAutoHeal;

	protected void Start()
	{
		// Initialize base
		base.Start();

		// Select item
		SelectItems();
	}

	/// <summary>
	/// Rebuilds m_items from Game.Inventory; Start calls it once and each auto-heal pass calls it
	/// again, since consumed items are removed from the inventory.
	/// </summary>
	private void SelectItems()
	{
		// Show all usable items
		m_items = new List<Item>();

		// Select items that match
		IEnumerable<Item> items = from i in Game.Inventory where ( i is UsableItem && ( 0 != ( ( (UsableItem)i ).Skill.Type & ItemFilter ) ) ) select i;

		m_items = items.ToList<Item>();
	}

	/// <summary>
	/// A training skill that targets Self also needs the Executor to be a valid target; any other
	/// usable item only needs CanExecute(null).
	/// </summary>
	protected override bool CanSelect( Item item )
	{
		UsableItem useableItem = item as UsableItem;
		if ( null != useableItem )
		{
			// Check training skills
			if ( ( useableItem.Skill is TrainingSkill ) )
			{
				TrainingSkill tSkill = useableItem.Skill as TrainingSkill;
				if ( SkillTargetingMode.Self == tSkill.Targeting )
				{
					return ( useableItem.Skill.CanExecute( null ) && tSkill.CanTarget( Executor ) );
				}
			}

			// Regular skills can work if they can target
			return useableItem.Skill.CanExecute( null );
		}

		// Other items fail
		return true;
	}

	protected override void OnColumnSelected( HeaderColumn column )
	{
	}

	/// <summary>
	/// Tries the names in array order and returns the first inventory item whose BaseName matches,
	/// so a Magic Vial is picked before a Magic Potion; returns null when none is held.
	/// </summary>
	UsableItem GetMpHealingItem()
	{
		// pick types
		string[] healingItems = new string[] { "Magic Vial", "Magic Potion", "Magic Elixir" };

		for ( int i = 0; i < healingItems.Length; ++i )
		{
			Item item = Game.Inventory.Items.Find( ( Item it ) => { return healingItems[ i ] == it.BaseName; } );
			if ( null != item )
			{
				return item as UsableItem;
			}
		}

		// None found.
		return null;
	}

	/// <summary>
	/// Same search as GetMpHealingItem, over the HP healing names.
	/// </summary>
	UsableItem GetHealingItem()
	{
		// pick types
		string[] healingItems = new string[] { "Healing Vial", "Healing Potion", "Healing Elixir" };

		for ( int i = 0; i < healingItems.Length; ++i )
		{
			Item item = Game.Inventory.Items.Find( ( Item it ) => { return healingItems[ i ] == it.BaseName; } );
			if ( null != item )
			{
				return item as UsableItem;
			}
		}

		// None found.
		return null;
	}

	protected override string GetToolTip( int iItem )
	{
		// iItem indexes m_items, so it must be below m_items.Count.
		Item item = m_items[ iItem ];

		return item.GetToolTip();
	}

	protected override void OnGUI()
	{
		// In Unity's immediate GUI, a lower depth is drawn on top of a higher one.
		GUI.depth = -5;

		// Regular UI
		base.OnGUI();

		// Draw item keys
		if ( Event.current.isKey && ( Event.current.type == EventType.KeyDown ) && '\0' != Event.current.character )
		{
			// The typed character is upper-cased before it is compared with each item's key, so
			// lower and upper case both trigger the shortcut.
			foreach( Item item in m_items )
			{
				char key = GetKey( item );

				// Matches event?
				if ( '\0' != key && char.ToUpperInvariant( Event.current.character ) == key && item )
				{
					Event.current.Use();

					// Overrides other keys
					Event.current.type = EventType.Ignore;

					// Select only if you can use.
					if ( CanSelect( item ) )
					{
						ItemUsed( item );
					}
				}
			}
		}

		if ( AllowAutoHeal )
		{
			// Anyone hurt?
			bool allowed = false;
			foreach ( Creature creature in Executor.Party.ActiveMembers )
			{
				if ( creature.Stats.HP < creature.Stats.MaxHP )
				{
					allowed = true;
				}
			}
			
			// Check healing
			bool allowedHp = ( null != GetHealingItem() );
			// Enabled only when an active member is below MaxHP and at least one healing item is
			// held.
			if ( GameUI.TextButton( new Rect( SelectionWindow.x + SelectionWindow.width * 0.5f - 32.0f, SelectionWindow.yMax, 64.0f, 16.0f ), "Auto Heal", "Heal everyone with potions", allowed && allowedHp ) )
			{
				// Each pass gives one healing item to each hurt member. Example: two hurt members
				// and one vial; the first is healed, the second finds none, allowedHp becomes
				// false and the loop ends after that pass.
				while( allowedHp && allowed )
				{
					allowed = false;
					foreach ( Creature creature in Executor.Party.ActiveMembers )
					{
						if ( creature.Stats.HP < creature.Stats.MaxHP )
						{
							UsableItem item = GetHealingItem();
							if ( null != item )
							{
								// Execute
								List<Creature> heal = new List<Creature>();
								heal.Add( creature );
								item.Skill.Execute( null, item.SkillLevel, null, heal, false );

								// Remove from inventory.
								Game.Inventory.Remove( item );
							}
							else
							{
								allowedHp = false;
							}
						}

						// Still hurt?
						if ( creature.Stats.HP < creature.Stats.MaxHP )
						{
							allowed = true;
						}
					}

					// Rebuild
					m_selectedItem = -1;
					m_firstItem = 0;

					// Rebuild list
					SelectItems();
				}
			}
			
			// Anyone missing MP?
			bool allowMp = false;
			foreach ( Creature creature in Executor.Party.ActiveMembers )
			{
				if ( creature.Stats.MP < creature.Stats.MaxMP )
				{
					allowMp = true;
				}
			}
			
			// Any healing item is enabled?
			bool allowedMp = ( null != GetMpHealingItem() );
			// Same size as the Auto Heal button, placed 80 units to its right.
			if ( GameUI.TextButton( new Rect( SelectionWindow.x + SelectionWindow.width * 0.5f - 32.0f + 80.0f, SelectionWindow.yMax, 64.0f, 16.0f ), "Restore MP", "Restore everyones MP with potions", allowMp && allowedMp ) )
			{
				// Same pass loop as for HP, using MP items and MaxMP.
				while( allowedMp && allowMp )
				{
					allowMp = false;
					foreach ( Creature creature in Executor.Party.ActiveMembers )
					{
						if ( creature.Stats.MP < creature.Stats.MaxMP )
						{
							UsableItem item = GetMpHealingItem();
							if ( null != item )
							{
								// Execute
								List<Creature> heal = new List<Creature>();
								heal.Add( creature );
								item.Skill.Execute( null, item.SkillLevel, null, heal, false );

								// Remove from inventory.
								Game.Inventory.Remove( item );
							}
							else
							{
								allowedMp = false;
							}
						}

						// Still hurt?
						if ( creature.Stats.MP < creature.Stats.MaxMP )
						{
							allowMp = true;
						}
					}

					m_selectedItem = -1;
					m_firstItem = 0;

					// Rebuild list
					SelectItems();
				}
			}
		}
	}

	protected override string FormatColumn( HeaderColumn column, Item item )
	{
		switch( column.Name )
		{
			// The Index column shows the item's shortcut key, or stays blank when the item has
			// none.
			case "Index":
				char key = GetKey( item );

				if ( '\0' != key )
					return key.ToString();
				else
					return string.Empty;
						
			default:
				return column.Format( item );
		}
	}

	protected override TextureAtlasEntry GetIcon( HeaderColumn column, Item item )
	{
		return column.Icon( item );
	}
}
