/*
 * Immediate-mode Unity GUI helpers for an item list with sortable columns, a centred button strip,
 * coloured item names and a hand-drawn vertical scroll bar. Callers fill HeaderColumn entries with
 * widths and optional formatter delegates, then call DrawList or the Item-specific DrawInventory
 * each OnGUI pass, passing the scroll position by ref. DrawList reads one-shot static settings
 * (tooltip callback, icon atlas, height cache, colours), which callers set just before the call
 * and which are reset afterwards. Line and header sizes come from the single GameUIEx instance
 * registered in Awake, so that component must exist before any list is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// A header to use in a sortable column scroll list
/// </summary>
[Serializable]
public class HeaderColumn
{
	/// <summary>
	/// The header name to display
	/// </summary>
	public string Name;
	
	/// <summary>
	/// Column width in pixels
	/// </summary>
	public float Width;
	
	/// <summary>
	/// When true the header cell is left blank, and if every column hides its name DrawList draws
	/// no header row at all.
	/// </summary>
	public bool HideName;
	
	/// <summary>
	/// Icon columns draw the atlas entry from the list's icon callback instead of text, and their
	/// row height comes from the icon's size.
	/// </summary>
	public bool IsIconColumn;

	/// <summary>
	/// Delegate that takes an item, and returns a string that represent the value for 
	/// this column in that row
	/// </summary>
	/// <returns>
	/// The callback.
	/// </returns>
	/// <param name='item'>
	/// Item.
	/// </param>
	public delegate string FormatCallback(Item item);
	/// <summary>
	/// Optional; when null, Format falls back to DefaultFormatter.
	/// </summary>
	public FormatCallback Formatter;
	
	public delegate string IconCallback(Item item);
	/// <summary>
	/// Returns an atlas entry name for the item; a null name means the cell shows no icon.
	/// </summary>
	public IconCallback IconNameFormatter;
	
	//
	// Public Methods
	//
	
	public string Format(Item item)
	{
		if (Formatter != null) {
			return Formatter(item);
		}
		return DefaultFormatter(item);
	}
	
	/// <summary>
	/// Chooses output from the column's Name only, so a column with any other name shows an empty
	/// cell unless a Formatter is set.
	/// </summary>
	public string DefaultFormatter(Item item)
	{
		switch (Name) {
		case "Item":
			return GameUIEx.FormatItemName(item, false);
		case "Cost":
			return string.Format("{0,5}", item.Price);
		case "Value":
			// Shows a third of Price, right-aligned in five characters the same way as Cost.
			return string.Format("{0,5}", item.Price / 3);
		case "ATK":
			if (item is EquippableItem) {
				EquippableItem e = item as EquippableItem;
				// Non-equippable items and zero stats both show as empty so the column only lists
				// real bonuses; DEF below does the same.
				return e.State.Attack == 0 ? string.Empty : string.Format("{0,3}", e.State.Attack);
			}
			break;
		case "DEF":
			if (item is EquippableItem) {
				EquippableItem e = item as EquippableItem;
				return e.State.Defense == 0 ? string.Empty : string.Format("{0,3}", e.State.Defense);
			}
			break;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Returns null when no IconNameFormatter is set or it yields null; otherwise the result is
	/// whatever the shared icon atlas finds for that name.
	/// </summary>
	public TextureAtlasEntry Icon(Item item)
	{
		TextureAtlasEntry iconEntry = null;
		string iconEntryName = string.Empty;
		if (IconNameFormatter != null) {
			iconEntryName = IconNameFormatter(item);
			if (iconEntryName != null) {
				iconEntry = GameUI.Icons.FindEntry(iconEntryName);
			}
		}
		return iconEntry;
	}
}
	
public class GameUIEx : MonoBehaviour {

	/// <summary>
	/// Bit flags that DrawList tests by raw value: 1 NoScrollBar, 2 AutoHideScrollBar, 4 Inactive
	/// (input ignored).
	/// </summary>
	[Flags]
	public enum ListOptions {
		Default = 0,
		NoScrollBar = 1 << 0,
		AutoHideScrollBar = 1 << 1,
		Inactive = 1 << 2,
		NoBackground = 1 << 3,
		ClickRepeat = 1 << 4,
	}
										
	[Flags]
	public enum ButtonStripOptions {
		Default	= 0,
		Spread = 1 << 0,
	}

	public bool DebugShowColumns = false;
	public bool DebugShowItems = false;

	public float InventoryLineHeight = 8.0f;
	public float InventoryHeaderHeight = 12.0f;
	public float InventoryScrollBarWidth = 12.0f;


	/// <summary>
	/// Set in Awake and read by the static size properties, which fail if no instance has woken
	/// yet.
	/// </summary>
	public static GameUIEx Instance;

	/// <summary>
	/// One-shot inputs for the next DrawList call; DrawList resets them to null or false at its
	/// end, so they must be set again before each call.
	/// </summary>
	public static Func<int, string> DrawListToolTip;
	public static TextureAtlas DrawListIcons;
	/// <summary>
	/// When true, DrawList reuses DrawListCachedHeights and DrawListCachedOffsets if their length
	/// matches the list, and hands fresh arrays back through DrawListStoreCache, which must then be
	/// non-null.
	/// </summary>
	public static bool DrawListCacheOffsets;
	public static float[] DrawListCachedHeights;
	public static float[] DrawListCachedOffsets;
	public static Action<float[], float[]> DrawListStoreCache;

	void Awake()
	{
		Instance = this;
	}

	public static float LineHeight { get { return Instance.InventoryLineHeight; } }
	public static float HeaderHeight { get { return Instance.InventoryHeaderHeight; } }
	public static float ScrollBarWidth { get { return Instance.InventoryScrollBarWidth; } }
	
	public static float Padding = 2.0f;

	public static void ButtonStrip(Rect baseAreaFull, 
	               			       IEnumerable<ButtonInfo> buttons, 
	               			       System.Action<ButtonInfo> onClick)
	{
		ButtonStrip(baseAreaFull, buttons, onClick, GameUIEx.ButtonStripOptions.Default);
	}
	
	
	/// <summary>
	/// Draws a box and centres the buttons in its interior, the skin's box border removed, with
	/// fixed button width and spacing; onClick fires for each button GameUI reports as pressed.
	/// </summary>
	public static void ButtonStrip(Rect baseAreaFull, 
	                               IEnumerable<ButtonInfo> buttons, 
	                               System.Action<ButtonInfo> onClick, 
	                               GameUIEx.ButtonStripOptions options)
	{
		RectOffset boxOffset = GUI.skin.box.border;
		Rect baseArea = boxOffset.Remove(baseAreaFull);
		
		GUI.Box(baseAreaFull, string.Empty);
		
		int count = buttons.Count();
		float spacing = (count - 1) * GameUI.ButtonSpacing;
		float buttonsWidth = count * GameUI.ButtonWidth;
		
		// Example: three 60-wide buttons with 4 spacing take 188, so in a 200-wide interior the
		// first button starts 6 from the left edge.
		float runningX = baseArea.x + (baseArea.width - buttonsWidth - spacing) / 2.0f;
		float y = baseArea.y + (baseArea.height - GameUI.ButtonHeight) / 2.0f;
		
		float increment = GameUI.ButtonWidth + GameUI.ButtonSpacing;
		
		if ((options & GameUIEx.ButtonStripOptions.Spread) == GameUIEx.ButtonStripOptions.Spread) {
			
		}
		
		foreach(ButtonInfo bi in buttons) {
			if (GameUI.Button(runningX, y, bi)) {
				if (onClick != null) {
					onClick(bi);
				}
			}
			runningX += increment;
		}
	}
	
	/// <summary>
	/// Colours the name by modifier count (one, two, or three and more each get their own rich-text
	/// colour; none stays plain).
	/// </summary>
	public static string FormatItemName(Item item, bool uniqueItems) {
		string modPrefix = string.Empty;
		string modSuffix = string.Empty;
		if (item is EquippableItem) {
			EquippableItem e = item as EquippableItem;
			if (e.Modifiers.Count == 1) {
				modPrefix = "<color=#ff7f00ff>";
				modSuffix = "</color>";
			} else if (e.Modifiers.Count == 2) {
				modPrefix = "<color=#00ffffff>";
				modSuffix = "</color>";
			} else if (e.Modifiers.Count >= 3) {
				modPrefix = "<color=#ff00ffff>";
				modSuffix = "</color>";
			}
		}
		
		string itemName = item.Name;
		// In unique mode stackable items show BaseName, presumably without a stack count, so
		// duplicates read as one entry.
		if (uniqueItems && item.Stackable) {
			itemName = item.BaseName;
		}
		
		return modPrefix + itemName + modSuffix;
	}
	
	/// <summary>
	/// Returns the column under the mouse x, or -1 when x lies outside the full rect or past the
	/// last column; y is not checked. Example: widths 50 and 30 starting at x0+Padding, an x below
	/// x0+2+50 gives 0.
	/// </summary>
	public static int GetHeaderIndex(Rect baseAreaFull, HeaderColumn[] columns, Vector2 mousePos)
	{
		RectOffset boxOffset = GUI.skin.box.border;
		Rect baseArea = boxOffset.Remove(baseAreaFull);
		
		if ((mousePos.x < baseAreaFull.x) || (mousePos.x > baseAreaFull.xMax)) {
			return -1;
		}
		
		float xpos = baseArea.x + Padding;
		for(int n = 0; n < columns.Count(); ++n) {
			xpos += columns[n].Width;
			if (mousePos.x < xpos) {
				return n;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Draws a header row and the rows from firstItem that fit, handles row clicks, click-repeat,
	/// tooltips, wheel and scroll bar, and writes the new scroll position back into firstItem. A
	/// click on a header or row invokes its callback and returns at once, skipping the rest of the
	/// drawing for that pass.
	/// </summary>
	public static void DrawList<T>(
		ListOptions 		options, 
	    Rect 				baseAreaFull , 
		HeaderColumn[] 		columns, 
		Func<HeaderColumn, T, string> 
							Formatter, 
		Func<HeaderColumn, T, TextureAtlasEntry> 
							IconCallback,
		List<T> 			inventory, 
		ref int 			firstItem, 
		int 				selectedItem, 
		Action<HeaderColumn> 
							onHeaderSelected, 
		Action<int> 		onItemSelected, 
		Predicate<T> 		canItemBeSelected, 
		Action<T> 			onItemUsed)
	{
		RectOffset boxOffset = GUI.skin.box.border;
		Rect baseArea = boxOffset.Remove(baseAreaFull);
		
		float yPos = baseArea.y + Padding;
		
		bool showHeader = columns.Any(clm => clm.HideName == false);
		// Tests the Inactive bit (4); when set, clicks, hover highlighting and scroll-bar dragging
		// are ignored.
		bool active = 4 != ((int)options & 4);
		// An empty list still draws its background and clickable header so the user can sort, and
		// leaves firstItem unchanged.
		if (inventory.Count() == 0) {
			
			Rect r = baseAreaFull;
			// The background is widened to also cover the scroll-bar strip to the right of
			// baseAreaFull.
			r.width += ScrollBarWidth;
			if ((options & ListOptions.NoBackground) != ListOptions.NoBackground) {
				GUI.Box(r, string.Empty);
			}
			
			// clear all the temporary state in case we run after an early out
			DrawListToolTip = null;
			DrawListIcons = null;
			DrawListSelectedColor = Color.yellow;
			DrawListHoverColor = Color.green;
			DrawListCannotSelectColor = Color.gray;
			GUI.color = Color.white;
			
			if (showHeader) {
				
				float xPos = baseArea.x + Padding;
				foreach (HeaderColumn hdr in columns) {
					
					Rect r2 = new Rect(xPos, yPos, hdr.Width, HeaderHeight);
					if (active && onHeaderSelected != null && r2.Contains(GameUI.MousePosition)) {
						if (GameUI.GetMouseButtonUp(0)) {
							onHeaderSelected(hdr);
							
							// handled
							return;
						}
					}
					if (hdr.HideName == false) {
						GameUI.Label(r2, hdr.Name);
					}
					
					xPos += hdr.Width;
				}
				yPos += HeaderHeight;
			}
			return;
		}
		
		
		bool recalculate = false;
		
		// by calculating the offsets inside the window we really don't have
		// to update them all that often
		float[] offsets = DrawListCachedOffsets;
		float[] heights = DrawListCachedHeights;
		
		// Cached arrays are dropped and rebuilt whenever caching is off or the list length has
		// changed.
		if (!DrawListCacheOffsets || 
		    offsets == null || 
		    offsets.Length != inventory.Count()) {
			
			recalculate = true;
			offsets = new float[inventory.Count()];
			heights = new float[inventory.Count()];
		}
			
		// calulate the offsets of all elements in the list
		if (recalculate) {
			for(int iItem = 0; iItem < inventory.Count(); ++iItem) {

				// A row is as tall as its tallest cell and never shorter than LineHeight.
				float maxHeight = LineHeight;
				foreach (HeaderColumn column in columns) {
					
					if (column.IsIconColumn) {
						if (IconCallback != null) {
							var entry = IconCallback(column, inventory[iItem]);
							if (entry != null) {
								// The icon is centred in a LineHeight-tall cell, so a taller icon
								// grows the row.
								Rect r = GameUI.CenterRect(entry.Rect.width, entry.Rect.height, column.Width, LineHeight);
								maxHeight = Mathf.Max(r.height, maxHeight);
							}
						}
					} else {
						
						float textHeight = GameUI.MeasureTextHeight(Formatter(column, inventory[iItem]), column.Width);
						maxHeight = Mathf.Max(textHeight, maxHeight);
					}
				}
				
				if (iItem != 0) {
					offsets[iItem] = offsets[iItem - 1] + maxHeight;
				}
				if (showHeader) {
					offsets[iItem] += HeaderHeight;
				}
				heights[iItem] = maxHeight;
			}
		}
		
		// Hands the heights and offsets out every call while caching is on, whether or not they
		// were just recomputed.
		if (DrawListCacheOffsets) {
			DrawListStoreCache(heights, offsets);
		}
		
		// calculate the maximum number of visible items
		float availableHeight = baseArea.yMax - yPos;
		if (showHeader) {
			availableHeight -= HeaderHeight;
		}
		int maxAvailableItems = 0;
		float testheight = 0.0f;
		// Counts rows from firstItem whose running height still fits. Example: 40 available and
		// rows of 8 give 5, even when a later row would fit after a taller one overflows.
		for(int n = firstItem; n < inventory.Count(); ++n) {
			
			testheight += heights[n];
			if (availableHeight >= testheight) {
				++maxAvailableItems;
			}
		}

		// given the first item in the list, calculate the indexes
		// of all the visible items (from first item on to the item 
		// that pokes the bottom
		int lastVisibleItem = inventory.Count() - 1;
		// Finds the smallest index whose rows through the end all fit, the furthest the list can
		// scroll. Example: ten rows of 8 with 40 available: rows 5 to 9 sum to 40 and fit, rows 4
		// to 9 need 48, so it stops at 5.
		for(int n = inventory.Count() - 1; n >= 0; --n) {
		    float total = 0.0f;
			for(int j = n; j < inventory.Count(); ++j) {
				total += heights[j];
			}
			if (total > availableHeight) {
				break;
			}
			lastVisibleItem = n;
		}
		
        // Rows drawn this pass are firstItem through lastItem inclusive.
        int lastItem = firstItem + maxAvailableItems - 1;
		
		
		// does it make sense to have a scroll bar?
		bool hideScrollbar = false;
		// Hidden when every row fits and bit 2 (AutoHideScrollBar) is clear, and always hidden
		// when bit 1 (NoScrollBar) is set.
		hideScrollbar = hideScrollbar || (inventory.Count() <= maxAvailableItems) && (0 == ((int)options & 2));
		hideScrollbar = hideScrollbar || (0 != ((int)options & 1));
		
		// tweak up the area bounds to account for scroll bar 
		// paint background
	    Rect totalArea = baseAreaFull;
		totalArea.width += ScrollBarWidth;
		
		GUI.color = Color.white;
		if ((options & ListOptions.NoBackground) != ListOptions.NoBackground) {
			GUI.Box(totalArea, string.Empty);	
		}
		
		
		if (showHeader) {
			yPos = baseArea.y + Padding;
			
			float xPos = baseArea.x + Padding;
			foreach (HeaderColumn hdr in columns) {

				Rect r2 = new Rect(xPos, yPos, hdr.Width, HeaderHeight);
				if (active && onHeaderSelected != null && r2.Contains(GameUI.MousePosition)) {
					if (GameUI.GetMouseButtonUp(0)) {
						onHeaderSelected(hdr);
						
						// handled
						return;
					}
				}
				if (hdr.HideName == false) {
					GameUI.Label(r2, hdr.Name);
				}
				
				xPos += hdr.Width;
			}
			yPos += HeaderHeight;
		}
		
		// Each row's hover rect spans all column widths and its stored height.
		for(int iItem = firstItem; iItem <= lastItem; ++iItem) {
			float xPos = baseArea.x + Padding;
			// With no canItemBeSelected predicate no row can be clicked or hover-highlighted.
			bool canSelect = canItemBeSelected != null && canItemBeSelected(inventory[iItem]);

			float maxHeight = heights[iItem];

			Rect hoverRect = new Rect(xPos, yPos, columns.Sum(c => c.Width), maxHeight);
			
			// is there a tool tip?
			if (DrawListToolTip != null) {
				string toolTip = DrawListToolTip(iItem);
				// An empty tooltip string means the row registers no tooltip.
				if (toolTip != string.Empty) {
					ToolTipUI.SetToolTip(hoverRect, toolTip);
				}
			}
			
			if (active && canSelect && hoverRect.Contains(GameUI.MousePosition)) {
				
				bool isSelected = false;
				if (GameUI.GetMouseButtonUp(0)) {
					isSelected = true;
					s_repeatButtonCount = 0;
				} else if ((options & ListOptions.ClickRepeat) == ListOptions.ClickRepeat) {
					if (Input.GetMouseButton(0)) {
						if (s_repeatButtonCount == 0) {
							s_lastSelectedTime = Time.time;
						}
						s_repeatButtonCount += 1;
						float delay = 0.5f;
						// The repeat delay starts at 0.5 s and shrinks by a quarter each time the
						// count passes a growing step (10, 15, 22, ...), floored at one 60 Hz
						// frame. Example: 30 held frames pass 10 then 15, giving 0.5 × 0.75 × 0.75
						// = 0.28125 s.
						for(int n = s_repeatButtonCount, i = 10; n > i && delay > 1.0f/60.0f; ) {
							delay *= 0.75f;
							n -= i;
							i = i * 3 / 2;
						}
						delay = Mathf.Max(1.0f/60.0f, delay);
						if (Time.time - s_lastSelectedTime > delay) {
							isSelected = true;
						}
					}
				}
				if (isSelected) {
					
					s_lastSelectedTime = Time.time;
					// Clicking the already-selected row uses the item, clicking another row
					// selects it; with no matching callback the click just falls through to
					// drawing.
					if (selectedItem == iItem) {
						if (onItemUsed != null) {
							GameUI.Click();
							onItemUsed(inventory[iItem]);
							return;
						}
					} else {
						if (onItemSelected != null) {
							GameUI.Click();
							onItemSelected(iItem);
							return;
						}
					}
				}
			} 
			
			// Selected wins over hover, and rows that cannot be selected or lists that are
			// inactive use the grey colour.
			if (selectedItem == iItem) {
				GUI.color = DrawListSelectedColor;
			} else if (active && canSelect) {
				if (hoverRect.Contains(GameUI.MousePosition)) {
					GUI.color = DrawListHoverColor;
				} else {
					GUI.color = Color.white;
				}
			} else {
				GUI.color = DrawListCannotSelectColor;
			}
			
			foreach(HeaderColumn column in columns) {
				
				if (column.IsIconColumn) {
					if (IconCallback != null) {
						var entry = IconCallback(column, inventory[iItem]);
						if (entry != null) {
							Rect r = GameUI.CenterRect(entry.Rect.width, entry.Rect.height, column.Width, LineHeight);
							r.x += xPos;
							r.y += yPos;
							
							// A one-shot DrawListIcons atlas overrides the shared GameUI icon
							// texture for this call.
							var Atlas = DrawListIcons == null ? GameUI.Icons.Texture : DrawListIcons.Texture;
							GUI.DrawTextureWithTexCoords(r, Atlas, entry.UvRect);
						}
					}
				} else {
					// get the item
					
					Rect r = new Rect(xPos, yPos, column.Width, maxHeight);
					GameUI.Label(r, Formatter(column, inventory[iItem]));
				}
				
				if (Instance.DebugShowItems) {
					GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.25f);
					GUI.Box(hoverRect, string.Empty);
					GUI.color = Color.white;
				}
				
				if (Instance.DebugShowColumns) {
					GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.25f);
					GUI.Box(new Rect(xPos, yPos, column.Width, maxHeight), string.Empty);
					GUI.color = Color.white;
				}
				
				xPos += column.Width;
			}
			
			// Rows advance by their own stored height, so rows of mixed height stack without gaps.
			yPos += heights[iItem];
			GUI.color = Color.white;
		}
		
		// clear all the temporary state in case we run after an early out
		DrawListToolTip = null;
		DrawListIcons = null;
		DrawListCacheOffsets = false;
		DrawListCachedHeights = null;
		DrawListCachedOffsets = null;
		DrawListStoreCache = null;
		DrawListSelectedColor = Color.yellow;
		DrawListHoverColor = Color.green;
		DrawListCannotSelectColor = Color.gray;
		GUI.color = Color.white;
		
		// Without a scroll bar the list always snaps back to the top.
		if (hideScrollbar) {
			firstItem = 0;
		} else {
			// handle if mouse wheel within rect
			if (baseAreaFull.Contains(GameUI.MousePosition)) {
				// Each wheel notch moves one row, clamped between 0 and lastVisibleItem so the
				// last page stays full.
				float mouseWheel = GameUI.GetMouseWheel(baseAreaFull);
				if (mouseWheel != 0.0f) {
					if (mouseWheel > 0.0f) {
						firstItem = Mathf.Max(0, firstItem - 1);
					} 
					if (mouseWheel < 0.0f) {
						firstItem = Mathf.Min(firstItem + 1, lastVisibleItem);
					}
				}
			}						

			// The bar is drawn just right of baseAreaFull, inside the widened background, with
			// lastVisibleItem as the scroll range; its result is kept only when the list is
			// active.
			int newFirst = VerticalScrollbar(new Rect(baseAreaFull.xMax, baseArea.y, ScrollBarWidth, baseArea.height), firstItem, lastVisibleItem, maxAvailableItems);
			if (active) {
				firstItem = newFirst;
			}
		}
	}
		
	// updates visible offset
	public static int VerticalScrollbar(Rect rect, int firstItem, int lastItem, int numVisible)
	{
		// Returns the new first visible index from the up and down buttons or a click on the
		// track; otherwise firstItem comes back unchanged.
		GUIStyle scrollBar = GUI.skin.verticalScrollbar;
		GUIStyle scrollThumb = GUI.skin.verticalScrollbarThumb;
		GUIStyle upButton = GUI.skin.verticalScrollbarUpButton;
		GUIStyle downButton = GUI.skin.verticalScrollbarDownButton;
		
		// compute regions
		Rect upButtonRect = new Rect(rect.x, rect.y, upButton.fixedWidth, upButton.fixedHeight);
		Rect downButtonRect = new Rect(rect.x, rect.yMax - downButton.fixedHeight, downButton.fixedWidth, downButton.fixedHeight);
		
		Rect barRect = new Rect(rect.x, upButtonRect.yMax, rect.width, rect.height - upButtonRect.height - downButtonRect.height);
		
		float thumbMin = scrollThumb.border.vertical - scrollThumb.overflow.vertical;
		
		float thumbMax = barRect.height - 4;
		float thumbWidth = barRect.width - 2;
		// Each scroll position gets an equal slice of the track. Example: a 104-high bar with
		// lastItem 4 gives (104-4)/5 = 20 per position.
		float thumbHeight = (barRect.height - 4) / (lastItem + 1);
		
		float calcHeight = Mathf.Clamp(thumbHeight, thumbMin, thumbMax);
		float thumbPos = firstItem * thumbHeight;
		
		Rect thumbRect = new Rect(barRect.x, barRect.y + 1 + thumbPos, thumbWidth, calcHeight);
		
		if (GUI.Button(upButtonRect, string.Empty, upButton)) {
			firstItem = Mathf.Max(0, firstItem - 1);
		}
		
		if (GUI.Button(downButtonRect, string.Empty, downButton)) {
			firstItem = Mathf.Min(lastItem, firstItem + 1);
		}
		
		// Styles are drawn only on Repaint, while button and mouse handling run on every event.
		if (Event.current.type == EventType.Repaint) {
			scrollBar.Draw(barRect, false, true, true, false);
			scrollThumb.Draw(thumbRect, false, true, true, true);
		}
		
		if (barRect.Contains(GameUI.MousePosition)) {
			if (!thumbRect.Contains(GameUI.MousePosition)) {
				// A press or drag on the track outside the thumb jumps to the row under the mouse
				// and consumes the event. Example: with 20 per position, a click 50 below the bar
				// top gives index 2.
				if (Event.current.type == EventType.MouseDown || 
				    Event.current.type == EventType.MouseDrag) {
					Event.current.Use();
					float deltaY = GameUI.MousePosition.y - barRect.y;
					float newFirstF = deltaY / thumbHeight;
					int newFirst = Mathf.Clamp((int)newFirstF, 0, lastItem);
					return newFirst;
				}
			}
		}
		return firstItem;
	}
	
	/// <summary>
	/// Click-repeat state is shared by every DrawList on screen.
	/// </summary>
	static int s_repeatButtonCount = 0;
	static float s_lastSelectedTime = 0.0f;

  
	/// <summary>
	/// Row colours that callers may override for one DrawList call; DrawList restores these
	/// defaults afterwards.
	/// </summary>
	public static Color DrawListSelectedColor = Color.yellow;
	public static Color DrawListHoverColor = Color.green;
	public static Color DrawListCannotSelectColor = Color.gray;
		
	public static void DrawInventory(Rect inventoryRect, 
									 HeaderColumn[] columns, 
									 List<Item> inventory, 
									 ref int firstItem, 
									 int selectedItem, 
									 Action<HeaderColumn> onHeaderSelected, 
									 Action<int> onItemSelected, 
									 Predicate<Item> canItemBeSelected,
									 Action<Item> onItemUsed)
	{

		// Sets the tooltip hook to each item's own tooltip, then draws with HeaderColumn's Format
		// and Icon as the cell callbacks.
		DrawListToolTip = (iItem) => {
			
			Item item = inventory[iItem];
			return item.GetToolTip();	
		};
		
		DrawList(
				GameUIEx.ListOptions.Default,
				inventoryRect, 
				columns, 
				(column, item) => { return column.Format(item); },
				(column, item) => { return column.Icon(item); },
				inventory, 
				ref firstItem, 
				selectedItem, 
				onHeaderSelected, 
				onItemSelected,
				canItemBeSelected,
				onItemUsed
			);
		// Cleared again here because DrawList returns before its reset when a click is handled.
		DrawListToolTip = null;
	}
	
	//
	// Static Methods
	//
	
	public static string GetTreasureDescription(TownResources resources, List<Item> items = null, int xp = 0)
	{
		// Builds one line each for XP, Gold and Crystal when above zero, then one per item using
		// the unique-name form; with nothing to list it returns an empty string.
		string description = string.Empty;
		
		if (xp > 0) {
			description += xp + " XP\n";
		}
		
		if (resources != null) {
			description += (resources.Gold > 0 ? resources.Gold + " Gold\n" : string.Empty) +
				(resources.Crystal > 0 ? resources.Crystal + " Crystal\n" : string.Empty);
		}
		
		if (items != null) {
			foreach(Item item in items) {
				description += FormatItemName(item, true) + "\n";
			}
		}
		return description;
	}
}
