/*
 * Runs a store tab with the store's stock on one side and the player's inventory on the other,
 * each sortable by clicking a column header. Start must run first: it finds the sort columns,
 * takes the building's own inventory and level, computes a discount and builds the stock. The
 * stock is catalog items and item sets within the building's level range, plus items the building
 * itself holds. Every OnGUI pass re-sorts both lists and then draws them. Buying charges the
 * discounted price, and selling pays a third of the base price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoreBuildingTab : BuildingTab
{
	public StoreItemSet AllItems;
	public System.Func<Item, bool> OnBuy;
	public int ItemLevel;
	public bool ConsumeSoldItems;

	private enum SortMode
	{
		Descending,
		Ascending
	}

	public List<Item> StoreInventory {get;set;}
	public List<Item> Inventory {get;set;}

	/// <summary>
	/// -1 means no selection; clicking a row in either list clears the selection in the other list.
	/// </summary>
	protected int m_selectedStoreItem = -1;
	protected int m_selectedInventoryItem = -1;

	public Rect StoreRect;
	public Rect InventoryRect;

	public HeaderColumn[] StoreColumns;
	public HeaderColumn[] InventoryColumns;

	private int m_firstInventoryItem;
	private int m_firstStoreItem;

	private HeaderColumn m_storeSortColumn;
	private HeaderColumn m_storeCostColumn;
	private HeaderColumn m_storeNameColumn;
	private SortMode m_storeSortMode = SortMode.Ascending;

	private HeaderColumn m_inventorySortColumn;
	private HeaderColumn m_inventoryCostColumn;
	private SortMode m_inventorySortMode = SortMode.Ascending;

	private ButtonInfo m_buyButton;
	private ButtonInfo m_sellButton;

	/// <summary>
	/// Fraction taken off store prices, from 0 up to 0.5.
	/// </summary>
	private float m_discount;

	protected void Start()
	{
		// Capture the sort columns.
		m_storeCostColumn = StoreColumns.Single(c => c.Name == "Cost");
		m_storeNameColumn = StoreColumns.Single(c => c.Name == "Item");
		m_storeSortColumn = m_storeCostColumn;

		m_inventoryCostColumn = InventoryColumns.Single(c => c.Name == "Value");
		m_inventorySortColumn = m_inventoryCostColumn;

		// Restore the inventory.
		Inventory = new List<Item>();
		TabbedBuildingUI tabUI = transform.parent.GetComponent<TabbedBuildingUI>();
		StoreBuildingType storeType = null;
		BuildingStore store = null;
		if (null != tabUI)
		{
			store = tabUI.Building as BuildingStore;
			storeType = store.Type as StoreBuildingType;
			// Refers to the store building's own list, so items removed here are gone from the
			// building too.
			Inventory = store.Inventory;
			ItemLevel = tabUI.Building.Level;
		}

		// Discount 5% per level of merchants guild.
		m_discount = 0f;
		if (storeType != null)
		{
			int totalMerchantsGuild = 0;
			foreach (Town town in Game.World.Towns)
			{
				totalMerchantsGuild += town.Buildings.Sum(b => b != null && b.Type == storeType ? b.Level : 0);
			}

			// Counts levels of every building of this store type in all towns, minus this store's
			// own level. For example, this store at level 2 and another at level 3 give (5 - 2) *
			// 0.05 = 0.15. The cap of 0.5 is reached at 10 extra levels.
			m_discount = (totalMerchantsGuild - store.Level) * 0.05f;
			m_discount = Mathf.Min(m_discount, 0.5f);
		}

		// Set up the column formatter for cost.
		m_storeCostColumn.Formatter = item => string.Format("{0,5}", GetItemCost(item as Item));

		// Set up the store icon
		HeaderColumn iconColumn = Array.Find(StoreColumns, delegate(HeaderColumn c) { return c.Name == "Type"; });
		if (iconColumn != null)
		{
			iconColumn.IsIconColumn = true;
			iconColumn.IconNameFormatter = ItemIconName;
		}

		// Set up the inventory icon
		iconColumn = Array.Find(InventoryColumns, delegate(HeaderColumn c) { return c.Name == "Type"; });
		if (iconColumn != null)
		{
			iconColumn.IsIconColumn = true;
			iconColumn.IconNameFormatter = ItemIconName;
		}

		// Create the buy and sell buttons.
		m_buyButton = GameUI.CreateButtonInfo("Buy", IconTypes.Buy);
		m_sellButton = GameUI.CreateButtonInfo("Sell", IconTypes.Sell);

		// Restore the inventory.
		SetInventory();
	}

	/// <summary>
	/// The discount amount is truncated before it is subtracted: a price of 99 at 0.15 gives 14.85
	/// → 14, so the cost is 85.
	/// </summary>
	private int GetItemCost(Item item)
	{
		return item.Price - (int)(item.Price * m_discount);
	}

	private string ItemIconName(Item item)
	{
		return item.GetIconType();
	}

	public override void BuildingUpgraded()
	{
		// Restore the inventory.
		Inventory = new List<Item>();
		TabbedBuildingUI tabUI = transform.parent.GetComponent<TabbedBuildingUI>();
		if (null != tabUI)
		{
			Inventory = (tabUI.Building as BuildingStore).Inventory;
			ItemLevel = tabUI.Building.Level;
		}

		// Restore the inventory.
		SetInventory();
	}

	/// <summary>
	/// Rebuilds the stock from scratch. Catalog items must lie within level 0 to ItemLevel and be
	/// buyable; SellSingleItemLevel narrows the range to exactly ItemLevel. Item sets use the same
	/// range. The building's own items are appended last.
	/// </summary>
	private void SetInventory()
	{
		// Update store inventory.
		StoreInventory = new List<Item>();
		int levelMin = 0;
		int levelMax = ItemLevel;
		if (AllItems.Items != null)
		{
			if (AllItems.SellSingleItemLevel)
			{
				levelMin = levelMax;
				StoreInventory.Clear();
			}

			StoreInventory.AddRange(
				AllItems.Items.Where(i => i.Level >= levelMin && i.Level <= levelMax && i.CanBuy));
		}

		var itemSets = AllItems.Inventory.Where(itemSet => itemSet.Level >= levelMin && itemSet.Level <= levelMax);
		foreach (StoreItemList itemSet in itemSets)
		{
			StoreInventory.AddRange(itemSet.Inventory);
		}

		StoreInventory.AddRange(Inventory);
	}

	private void SortItems(List<Item> items, HeaderColumn column, HeaderColumn tieColumn, SortMode mode)
	{
		// Compares the formatted column text. Descending swaps the arguments, but ties are always
		// broken by tieColumn in ascending order.
		Comparison<Item> sortByStringValueFunctor = (x, y) =>
			{
				if (mode == SortMode.Ascending)
				{
					int iComp = string.Compare(column.Format(x), column.Format(y));
					return iComp == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : iComp;
				}
				else
				{
					int iComp = string.Compare(column.Format(y), column.Format(x));
					return iComp == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : iComp;
				}
			};

		// Icon columns sort by icon name instead of formatted text.
		Comparison<Item> sortByIconFunctor = (x, y) =>
			{
				if (mode == SortMode.Ascending)
				{
					int iComp = string.Compare(column.IconNameFormatter(x), column.IconNameFormatter(y));
					return iComp == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : iComp;
				}
				else
				{
					int iComp = string.Compare(column.IconNameFormatter(y), column.IconNameFormatter(x));
					return iComp == 0 ? string.Compare(tieColumn.Format(x), tieColumn.Format(y)) : iComp;
				}
			};

		if (column.IsIconColumn)
		{
			items.Sort(sortByIconFunctor);
		}
		else
		{
			items.Sort(sortByStringValueFunctor);
		}
	}

	bool CanBuyItem(Item item)
	{
		// Can buy item if the world has enough gold
		return Game.World.Resources.Gold >= GetItemCost(item);
	}

	bool CanSellItem(Item item)
	{
		// Can sell item if it is allowed to be sold (price is > 0)
		return item.Price > 0;
	}

	protected void OnGUI()
	{
		ShowTitle();
		ShowStoreInventory();
		ShowPartyInventory();
		ShowBuySellButtons();
	}

	protected void ShowTitle()
	{
		GameUI.Setup();
		
		// Draw world gold if its a town or in world
		if (IsWorld)
		{
			GUI.Box(TitleRect, String.Empty);
			GameUI.Label(TitleRect.x + GameUI.ButtonSpacing, TitleRect.y + 2f, Title == String.Empty ? WorldObject.Type.Name : Title);
			GameUI.ShowWorldGold(Game.World.Resources, TitleRect.xMax - GameUI.ButtonSpacing, 1f);
		}

		if (m_storeSortColumn != null)
		{
			// Store ties fall back to the item name when sorting by cost, and to cost for any
			// other column. Inventory ties always use its Value column.
			SortItems(StoreInventory, m_storeSortColumn, m_storeSortColumn == m_storeCostColumn ? m_storeNameColumn : m_storeCostColumn, m_storeSortMode);
		}

		if (m_inventorySortColumn != null)
		{
			SortItems(Game.Inventory.Items, m_inventorySortColumn, m_inventoryCostColumn, m_inventorySortMode);
		}
	}

	protected void ShowStoreInventory()
	{
		GameUIEx.DrawListToolTip = (int iItem) =>
		{
			Item item = StoreInventory[iItem];
			return item.GetToolTip();
		};

		GameUIEx.DrawList(GameUIEx.ListOptions.Default, StoreRect, StoreColumns, (column, item) =>
		{
			if (column.Name == "Item")
			{
				return GameUIEx.FormatItemName(item, true);
			}

			return column.Format(item);
		}, (column, item) => column.Icon(item), StoreInventory, ref m_firstStoreItem, m_selectedStoreItem, column =>
		{
			if (m_storeSortColumn == column)
			{
				// Clicking the current sort column flips between the two modes (0 ↔ 1); clicking
				// another column keeps the current direction.
				m_storeSortMode = (SortMode)(1 - (int)m_storeSortMode);
			}
			m_storeSortColumn = column;
		}, item =>
		{
			// Clicking a row that is already selected buys it.
			if (m_selectedStoreItem == item && item != -1)
			{
				BuySelectedItem();
			}

			m_selectedStoreItem = item;
			m_selectedInventoryItem = -1;
		}, CanBuyItem, (item) =>
		{
			if (item == StoreInventory[m_selectedStoreItem])
			{
				BuySelectedItem();
			}
		});
	}

	protected void ShowPartyInventory()
	{
		GameUIEx.DrawInventory(InventoryRect, InventoryColumns, Game.Inventory.Items, ref m_firstInventoryItem, m_selectedInventoryItem, column =>
		{
			if (m_inventorySortColumn == column)
			{
				m_inventorySortMode = (SortMode)(1 - (int)m_inventorySortMode);
			}

			m_inventorySortColumn = column;
		},
		item =>
		{
			m_selectedStoreItem = -1;
			m_selectedInventoryItem = item;
		}, CanSellItem, (item) =>
		{
			if (item == Game.Inventory.Items[m_selectedInventoryItem])
			{
				SellSelectedItem();
			}
		});
	}

	protected void ShowBuySellButtons()
	{
		if (m_selectedStoreItem != -1)
		{
			// The buy button appears only while a store row is selected, and it is disabled when
			// IsTown is true.
			if (GameUI.Button(320f - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ButtonSpacing * 2 + GameUI.ButtonHeight,
				m_buyButton, IsTown ? (GameUI.ButtonOptions.Disabled | GameUI.ButtonOptions.ForceBackground) : GameUI.ButtonOptions.Normal))
			{
				BuySelectedItem();
			}
		}
		else if (m_selectedInventoryItem != -1)
		{
			if (GameUI.Button(320f - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ButtonSpacing * 3 + GameUI.ButtonHeight * 2,
				m_sellButton, IsTown ? (GameUI.ButtonOptions.Disabled | GameUI.ButtonOptions.ForceBackground) : GameUI.ButtonOptions.Normal))
			{
				SellSelectedItem();
			}
		}
	}

	protected virtual void ItemBought(Item bought)
	{
		Game.Inventory.Add(bought);
	}

	/// <summary>
	/// Items the building holds are removed from both lists and handed over as they are. Catalog
	/// entries stay in stock, and a new instance is made for the buyer instead.
	/// </summary>
	protected virtual void BuySelectedItem()
	{
		bool bNewItem = true;
		Item boughtItem = StoreInventory[m_selectedStoreItem];

		// Item was selected from real inventory
		if (Inventory.Contains(boughtItem))
		{
			bNewItem = false;
			Inventory.Remove(boughtItem);
			StoreInventory.Remove(boughtItem);
		}

		Game.World.Resources.Gold -= GetItemCost(boughtItem);
		if (bNewItem)
		{
			// Make a new instance out of the bought item.
			boughtItem = ItemGenerator.Instantiate<Item>(boughtItem);
		}

		ItemBought(boughtItem);

		// Ensure that the selected item is valid.
		if (StoreInventory.Count > 0)
		{
			// Keeps the selection on a neighbouring row, clamped to the shorter list, and clears
			// it if that item is unaffordable.
			m_selectedStoreItem = Mathf.Clamp(m_selectedStoreItem, 0, StoreInventory.Count - 1);
			if (!CanBuyItem(StoreInventory[m_selectedStoreItem]))
			{
				m_selectedStoreItem = -1;
			}
		}
		else
		{
			m_selectedStoreItem = -1;
		}
	}

	protected virtual void SellSelectedItem()
	{
		// Pays a third of the undiscounted price using integer division, so a price of 100 returns
		// 33 gold.
		Game.World.Resources.Gold += Game.Inventory[m_selectedInventoryItem].Price / 3;
		Game.Inventory.RemoveAt(m_selectedInventoryItem);

		// Ensure that the selected item is valid.
		if (Game.Inventory.Count() > 0)
		{
			m_selectedInventoryItem = Mathf.Clamp(m_selectedInventoryItem, 0, Game.Inventory.Count() - 1);
			if (!CanSellItem(Game.Inventory[m_selectedInventoryItem]))
			{
				m_selectedInventoryItem = -1;
			}
		}
		else
		{
			m_selectedInventoryItem = -1;
		}
	}
}
