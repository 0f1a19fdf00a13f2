/*
 * Draws a character panel with Stats, Skills, Equip and Info tabs, chosen in OnGUI and drawn each
 * GUI pass for the selected character. On the Equip tab, picking an equipment slot narrows the
 * inventory list to items of that slot's type, and picking an inventory item previews how
 * equipping it would change ATK, DEF, EVD, HP, MP, attributes and resistances. ChangeEquipment
 * swaps items between the character's equipment and the shared game inventory. The selection state
 * (slot index, item index, scroll starts and the filtered list) is shared by the setter,
 * ShowPlayerStats and DrawEquipmentStats. The static helpers build per-stage stat breakdown
 * tooltips.
 */
using System; 
using System.Collections.Generic; 
using UnityEngine;

using System.Linq;
public class PlayerInventoryHud : MonoBehaviour
{
  public int GUIDepth;
  public int  ItemSlotSize;
  public int  ItemSlotSpacing;
  public float StatsLineSize = 8;
  public float StatsLineSpacing = 1;
  public Rect  PlayerStatsRect;
  public Rect  PlayerAttributeRect;
  public Rect  PlayerResistRect;
  public Rect  PlayerEquipIconRect;
  public int NumItemsPerRow = 13;
  public int NumItemRows = 3;
  public Rect PlayerSkillsRect;
  public Rect SkillDescriptionRect;
  public HeaderColumn[] SkillColumns;
  private PlayerSkillList m_playerSkillList;
  public Rect PlayerInfoRect;
  public HeaderColumn[] InfoColumns;
  private PlayerInfoList m_playerInfo;

  /// <summary>
  /// The panel opens on the Equip tab; OnGUI switches tabs when a tab button is clicked.
  /// </summary>
  private InventoryTab m_currentTab = InventoryTab.Equip;
  // EquipmentWindow
  public float HudWidth = 200; 
  public float HudHeight= 200; 
  public float HudStatsWidth = 100;
  public float HudStatsHeight = 135 + 1;
  public float HudStatsPadding = 4;
  public float HudStatsDiffX = 40;
  public float HudStatsNumberSpacing = 16;
  public float HudItemWidth = 200; 
  public float HudItemHeight = 64;
  public float HudItemOffsetX = 2;
  public float HudItemHeaderSize = 16;
  /// <summary>
  /// Backing field for SelectedCharacter; while it is null, OnGUI draws nothing.
  /// </summary>
  private Character m_selectedCharacter;
  /// <summary>
  /// Assigning a character resets the equipment list scroll and rebuilds the skill and info lists
  /// for it, or clears them when given null. It also re-checks any selected inventory item against
  /// the new character.
  /// </summary>
  public Character SelectedCharacter
  {
    get {
      return m_selectedCharacter;
    }
    set {
      // Checked before the new value is stored, so the inventory list is reset to the full
      // inventory only when switching away from having no character.
      if (m_selectedCharacter == null)
      {
        m_inventoryList = Game.Inventory.Items;
      }
      // The equipment list scroll is reset on every assignment, even when the same character is
      // assigned again.
      m_equipmentStartIndex = 0;
      m_selectedCharacter = value;
      if (m_selectedCharacter == null)
      {
        m_playerSkillList = null;
        m_playerInfo = null;
      }
      else
      {
        m_playerSkillList = new PlayerSkillList(m_selectedCharacter, SkillColumns);
        m_playerInfo = new PlayerInfoList(m_selectedCharacter, InfoColumns);
      }
      // The slot to test comes from the same rule as the inventory list's equip check: the
      // selected slot if there is one, otherwise the first slot whose Type matches the item's
      // Location. If the new character cannot equip the item there, the item selection is dropped.
      if (m_selectedItemIndex != -1 && m_selectedCharacter != null)
      {
        EquippableItem equip = m_inventoryList[m_selectedItemIndex] as EquippableItem;
        if (null != equip) 
        {
          InventorySlot slot;
          if (m_equipmentSelectedIndex == -1)
          {
            slot = GetInventorySlots().Find((InventorySlot i) => { return i.Type == equip.Location; });
          }
          else
          {
            slot = GetInventorySlots()[m_equipmentSelectedIndex];
          }
          if (!equip.CanEquip(SelectedCharacter, slot.Slot))
          {
            m_selectedItemIndex = -1;
          }
        }
      }
    }
  }


  /// <summary>
  /// One row of the equipment list: the equipment category it accepts, the character slot it maps
  /// to, and the icon name used when the slot is empty.
  /// </summary>
  private class InventorySlot
  {
    public EquipmentType   Type;
    public EquipmentSlots Slot;
    public string Icon;
  }

  static List<InventorySlot> s_inventorySlots;
  /// <summary>
  /// Builds the slot table lazily, once, into a static list that every instance shares. The list
  /// order is the row order of the equipment list, and m_equipmentSelectedIndex indexes into it.
  /// </summary>
  static List<InventorySlot> GetInventorySlots()
  {
    if (s_inventorySlots == null)
    {
      s_inventorySlots = new List<InventorySlot>();
      // The second entry sets only an icon, so its Type and Slot keep their enum defaults.
      s_inventorySlots.AddRange(new InventorySlot[]{
        new InventorySlot(){Type = EquipmentType.Weapon,    Slot = EquipmentSlots.MainHand,       Icon = "icon_sword"},
        new InventorySlot(){								                                              Icon = "icon_head"},
        new InventorySlot(){Type = EquipmentType.Torso,     Slot = EquipmentSlots.Torso,          Icon = "icon_torso"},
        new InventorySlot(){Type = EquipmentType.Hands,     Slot = EquipmentSlots.Hands,          Icon = "icon_hands"},
        new InventorySlot(){Type = EquipmentType.Feet,      Slot = EquipmentSlots.Feet,           Icon = "icon_feet"},
        new InventorySlot(){Type = EquipmentType.Accessory,          Slot = EquipmentSlots.Accessory,      Icon = "icon_accessory" },
      });
    }
    return s_inventorySlots;
  }
  /// <summary>
  /// Index into GetInventorySlots of the selected equipment row, or -1 for none. While it is set,
  /// m_inventoryList holds only items whose Location matches that slot's Type.
  /// </summary>
  private int m_equipmentSelectedIndex = -1;

  public Rect EquipmentRect;
  public HeaderColumn[]   EquipmentHeader;
  /// <summary>
  /// Scroll start of the equipment list, passed by ref so DrawList can move it.
  /// </summary>
  private int m_equipmentStartIndex = 0;
  /// <summary>
  /// Index into m_inventoryList, not into Game.Inventory, of the selected inventory row, or -1.
  /// Because the list can be filtered, it must be mapped back to the inventory before use, as at
  /// the equip callback.
  /// </summary>
  private int m_selectedItemIndex = -1;

  public Rect InventoryRect;
  public HeaderColumn[]   InventoryHeader;
  /// <summary>
  /// Scroll start of the inventory list; it is zeroed whenever the list contents change.
  /// </summary>
  private int m_inventoryStartIndex = 0;

  public Rect EquipmentStatsRect;

  /// <summary>
  /// Starts with no item selected and the unfiltered inventory shown.
  /// </summary>
  void Start()
  {
    m_selectedItemIndex = -1;
    m_inventoryList = Game.Inventory.Items;
  }
  /// <summary>
  /// Puts the inventory item at selectedItemIndex into the given slot, or empties the slot when the
  /// index is -1, then updates the player's stats and moves any displaced item back into
  /// Game.Inventory. The index refers to Game.Inventory itself.
  /// </summary>
  void ChangeEquipment(Creature player, int selectedItemIndex, EquipmentSlots slot)
  {
    EquippableItem item = null;
    if (selectedItemIndex != -1)
    {
      item = Game.Inventory[selectedItemIndex] as EquippableItem;
    }
    // The previous item is read before SetItem overwrites the slot.
    EquippableItem prevItem = player.Equipment.GetItem(slot);
    player.Equipment.SetItem(slot, item);
    player.UpdateStats();
    // There are three outcomes. For an empty slot with an item chosen, the item leaves the
    // inventory. For an occupied slot with no item chosen, the old item is appended. When both
    // exist, the old item takes the new item's inventory position, so the list length stays the
    // same. With an empty slot and no item chosen, the inventory is unchanged.
    if (null == prevItem)
    {
      if (selectedItemIndex != -1)
      {
        Game.Inventory.RemoveAt(selectedItemIndex);
      }
    }
    else if (selectedItemIndex == -1)
    {
      Game.Inventory.Add(prevItem);
    }
    else
    {
      // Replacing in place keeps every other inventory index valid, unlike a remove followed by an
      // add.
      Game.Inventory[selectedItemIndex] = prevItem;
    }
  }
  /// <summary>
  /// The list the inventory view draws: either Game.Inventory.Items or a filtered copy from
  /// GetItemList.
  /// </summary>
  List<Item> m_inventoryList;
  




  /// <summary>
  /// Returns a new list of the equippable inventory items whose Location equals the Type of the
  /// selected slot. Example: with inventory [potion, sword, helm] and the weapon row selected, the
  /// result is [sword]. It reads m_equipmentSelectedIndex, so a slot must be selected first.
  /// </summary>
  List<Item> GetItemList()
  {
    return Game.Inventory.Where((Item i) => { return (i is EquippableItem) && ((EquippableItem)i).Location == GetInventorySlots()[m_equipmentSelectedIndex].Type; }).ToList<Item>();
  }
  /// <summary>
  /// Draws the Equip tab. The equipment list comes first, then the stats preview, then the
  /// inventory list. A click on a row in either list changes the shared selection fields that the
  /// preview and the other list read.
  /// </summary>
  void ShowPlayerStats(Character player)
  {
    // background box spanning equipment list and stats preview
    Rect equipmentFull = new Rect(
      EquipmentRect.x,
      EquipmentRect.y,
      EquipmentStatsRect.xMax - EquipmentRect.x,
      EquipmentStatsRect.yMax - EquipmentRect.y);

    // One background box covers the area from the equipment list's top-left corner to the stats
    // preview's bottom-right corner, so both share a frame.
    GUI.Box(equipmentFull, string.Empty);

    // Equipment List
    GameUIEx.DrawListToolTip = (int iItem) =>
    {
      InventorySlot slot = GetInventorySlots()[iItem];
      EquippableItem item = player.Equipment.GetItem(slot.Slot);
      if (null != item)
      {
        return item.GetToolTip();
      }
      return string.Empty;
    };
    // The equipment rows are the fixed slot table. The cells show the equipped item's name, or
    // nothing when the slot is empty.
    GameUIEx.DrawList(GameUIEx.ListOptions.NoBackground, EquipmentRect, EquipmentHeader,
      (HeaderColumn column, InventorySlot slot) =>
      {
        EquippableItem item = player.Equipment.GetItem(slot.Slot);
        if (null != item)
        {
          return GameUIEx.FormatItemName(item, false);
        }
        return string.Empty;
      },
      ( HeaderColumn colun, InventorySlot slot) =>
      {
        EquippableItem item = player.Equipment.GetItem(slot.Slot);
        TextureAtlasEntry entry;
        if (null != item)
        {
          entry = GameUI.Icons.FindEntry(item.GetIconType());
        }
        else if(slot.Type == EquipmentType.Weapon)
        {
          entry = GameUI.Icons.FindEntry(slot.Icon);
        }
        else
        {
          // An empty armour slot shows a light or heavy variant of its icon. The heavy variant is
          // used when the selected character's class allows an armour class named "Heavy"; for
          // example, "icon_torso" becomes "icon_torso_heavy".
          string armorType = "_light";
          if (null != SelectedCharacter.Class.AllowedArmor.Find(( ArmorClass a) => { return a.name == "Heavy"; }))
          {
            armorType = "_heavy";
          }
          entry = GameUI.Icons.FindEntry(slot.Icon + armorType);
        }
        return entry;
      }, GetInventorySlots(), ref m_equipmentStartIndex, m_equipmentSelectedIndex,
      (HeaderColumn column) =>
      {
      },
      (int itemIndex) =>
      {
        // Selecting a slot clears the item selection and scroll, then narrows the inventory view
        // to items for that slot.
        m_equipmentSelectedIndex = itemIndex;
        m_selectedItemIndex = -1;
        m_inventoryStartIndex = 0;
        m_inventoryList = GetItemList();
      },
      (InventorySlot item) =>
      {
        // Every equipment row passes this check.
        return true;
      },
      (InventorySlot slot) =>
      {
        // The row passed in is replaced by the currently selected slot, so this action empties the
        // selected slot, sending its item back to the inventory. Either way, all selection is
        // cleared and the full inventory is shown again.
        if (m_equipmentSelectedIndex != -1)
        {
          slot = GetInventorySlots()[m_equipmentSelectedIndex];
          ChangeEquipment(SelectedCharacter, -1, slot.Slot);
        }
        m_equipmentSelectedIndex = -1;
        m_equipmentStartIndex = 0;
        m_selectedItemIndex = -1;
        m_inventoryStartIndex = 0;
        m_inventoryList = Game.Inventory.Items;
      });

    // Equipment stats preview
    DrawEquipmentStats(player, EquipmentStatsRect);
    
    // A mouse-up inside the preview area while a slot is selected drops the slot and item
    // selection, scroll positions and filter.
    if ( m_equipmentSelectedIndex != -1 && EquipmentStatsRect.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(0))
    {
      m_equipmentSelectedIndex = -1;
      m_equipmentStartIndex = 0;
      m_selectedItemIndex = -1;
      m_inventoryStartIndex = 0;
      m_inventoryList = Game.Inventory.Items;
    }
    // Inventory List
    GameUIEx.DrawListToolTip = (int iItem) =>
    {
      // Row indexes here are into m_inventoryList, which may be the filtered copy.
      Item item = m_inventoryList[iItem];
      return item.GetToolTip();
    };
    // The inventory rows come from m_inventoryList; the selection callback only records the row
    // index.
    GameUIEx.DrawList(GameUIEx.ListOptions.Default, InventoryRect, InventoryHeader,
      (HeaderColumn column, Item item) =>
      {
        return GameUIEx.FormatItemName(item, false);
      },
      ( HeaderColumn colun, Item item) =>
      {

        TextureAtlasEntry iconEntry = null;
        if (null != item)
        {
          iconEntry = GameUI.Icons.FindEntry(item.GetIconType());
        }
        return iconEntry;
      }, m_inventoryList, ref m_inventoryStartIndex, m_selectedItemIndex,
      (HeaderColumn column) =>
      {
      },
      (int itemIndex) =>
      {
        m_selectedItemIndex = itemIndex;
      },
      (Item item) =>
      {
        // The inventory check passes only for equippable items that the selected character can
        // equip in the target slot. The target is the selected slot, or the first slot matching
        // the item's Location when none is selected. Items that are not equippable fail.
        EquippableItem equip = item as EquippableItem;
        if (equip != null)
        {
          InventorySlot slot;
          if (m_equipmentSelectedIndex == -1)
          {
            slot = GetInventorySlots().Find((InventorySlot i) => { return i.Type == equip.Location; });
          }
          else
          {
            slot = GetInventorySlots()[m_equipmentSelectedIndex];
          }
          return equip.CanEquip(SelectedCharacter, slot.Slot);
        }
        return false;
      }, 
      (Item item) =>
      {
        // Equips the chosen item. With no slot selected, the first slot matching the item's
        // Location is chosen and becomes the selected slot, so the view narrows to that slot
        // afterwards.
        EquippableItem equip = item as EquippableItem;
        InventorySlot slot;
        if (m_equipmentSelectedIndex == -1)
        {
          slot = GetInventorySlots().Find((InventorySlot i) => { return i.Type == equip.Location; });
          m_equipmentSelectedIndex = GetInventorySlots().IndexOf(slot);
        }
        else
        {
          slot = GetInventorySlots()[m_equipmentSelectedIndex];
        }
        // Maps the filtered-list position back to Game.Inventory. Example: if the view is [sword]
        // and the inventory is [potion, sword, helm], row 0 becomes inventory index 1, which is
        // what ChangeEquipment expects.
        int selectedItemIndex = Game.Inventory.IndexOf(m_inventoryList[m_selectedItemIndex]);
        ChangeEquipment(SelectedCharacter, selectedItemIndex, slot.Slot);
        m_selectedItemIndex = -1;
        // After the swap, the item selection is cleared and the filtered view is rebuilt, so it
        // shows any item that came back from the slot.
        m_inventoryList = GetItemList();
      });
    }


  /// <summary>
  /// Sets GUI.color by comparing two values: red when current is below base, green when above,
  /// white when equal. Callers that pass 0 as base tint a value green when it is positive and red
  /// when it is negative.
  /// </summary>
  public static void SetStatColor(int baseStat, int currentStat)
  {
    if (baseStat > currentStat) { GUI.color = Color.red; }
    else if (baseStat < currentStat) { GUI.color = Color.green; }
    else { GUI.color = Color.white; }
  }
  /// <summary>
  /// Builds one coloured breakdown term, or an empty string when the values are equal, so stages
  /// that changed nothing drop out of the tooltip. Example: ("Equip:", 12, 10) gives
  /// "Equip:&lt;color=#00ff00ff&gt;+2&lt;/color&gt; ", and a drop of 3 gives the red tag with "-3".
  /// </summary>
  public static string StatDiffText(string text, int newValue, int oldValue)
  {
    int value = newValue - oldValue;
    if (value == 0)
    {
      return string.Empty;
    }
    string color = "<color=#00ff00ff>";
    if (value<0)
    {
      color = "<color=#ff0000ff>";
    }
    // The custom format prints a sign on both positive and negative numbers; zero cannot reach it
    // because of the early return.
    return text + color + value.ToString("+#;-#;") + "</color> ";
  }
  /// <summary>
  /// Draws a name and a signed, coloured delta on one row only when the values differ. It returns
  /// whether a row was drawn, so the caller advances y only for rows that were shown.
  /// </summary>
  private static bool ShowStatDiff(int slot, float y, string name, int newValue, int oldValue)
  {
    int value = newValue - oldValue;
    if (value != 0)
    {
      float statsLineX = 4;
      float statsLineDiffX = statsLineX + 24;
      GUI.color = Color.white;
      GameUI.Label(statsLineX, y, name);
      SetStatColor(oldValue, newValue);

      // The value is non-zero here, so only the "+" or "-" section of the format is used.
      GameUI.Label(statsLineDiffX, y, value.ToString("+#;-#;0,3"));
      return true;
      
    }
    return false;
  }

  /// <summary>
  /// A preview item is passed only when both a slot and an inventory item are selected; otherwise
  /// only the current values are drawn.
  /// </summary>
  void DrawEquipmentStats(Character player, Rect statsRectFull)
  {
    EquippableItem equipItem = null;
    if (m_selectedItemIndex != -1 && m_equipmentSelectedIndex != -1)
    {
      equipItem = m_inventoryList[m_selectedItemIndex] as EquippableItem;
    }
    DrawEquipmentStats(player, statsRectFull, equipItem);
  }

  /// <summary>
  /// Draws the current ATK, DEF and EVD values. When equipItem is given, it recomputes the stats
  /// with that item in its slot and draws only the deltas beside them, followed by HP, MP,
  /// attribute and resistance rows that actually change.
  /// </summary>
  public static void DrawEquipmentStats(Character player, Rect statsRectFull, EquippableItem equipItem)
  {
    // The box border is removed from the rectangle so the text sits inside the frame drawn around
    // it.
    Rect statsRect = GUI.skin.box.border.Remove(statsRectFull);

    GameUI.BeginGroup(statsRect);
    // Print text in minimal space
    float statsLineX = 4;
    // Deltas go in a second column at x 56, to the right of the numbers at x 28.
    float statsLineDiffX = 56;
    float statsLineNumberX = statsLineX + 24;
    float statsLineHeight = 24;
    float statsLineSize = 8;
    float statsLinePadding = 1;
    float statsLineY = 2;
    float statsNumberLineWidth = 120;
    float statsLabelLineWidth = statsNumberLineWidth + 28;
    GUI.color = Color.white;
    GameUI.Label ( new Rect(
                            statsLineX,               
                            statsLineY,                
                            statsLabelLineWidth,                                      
                            statsLineHeight),
                            "ATK  "); 
    // The current value is tinted by the sign of ModStats, green when modifiers raise it and red
    // when they lower it.
    PlayerInventoryHud.SetStatColor(0, player.ModStats.Attack);  
    GameUI.Label (new Rect( statsLineNumberX, 
                            statsLineY,
                            statsLabelLineWidth,                                      
                            statsLineHeight), 
      string.Format("{0,3}", player.Stats.Attack ));
    // Each row advances 9 units (line size 8 plus padding 1), so the three current rows sit at y
    // 2, 11 and 20.
    statsLineY+= statsLineSize + statsLinePadding;
    GUI.color = Color.white;
    GameUI.Label ( new Rect(
                            statsLineX,               
                            statsLineY,                
                            statsLabelLineWidth,                                      
                            statsLineHeight),
                            "DEF  "); 
    PlayerInventoryHud.SetStatColor(0, player.ModStats.Defense);  
    GameUI.Label (new Rect( statsLineNumberX, 
                            statsLineY,
                            statsLabelLineWidth,                                      
                            statsLineHeight), 
      string.Format("{0,3}", player.Stats.Defense ));
    statsLineY+= statsLineSize + statsLinePadding;
    GUI.color = Color.white;
    GameUI.Label ( new Rect(
                            statsLineX,               
                            statsLineY,                
                            statsLabelLineWidth,                                      
                            statsLineHeight),
                            "EVD  "); 
    PlayerInventoryHud.SetStatColor(0, player.ModStats.Dodge);  
    GameUI.Label (new Rect( statsLineNumberX, 
                            statsLineY,
                            statsLabelLineWidth,                                      
                            statsLineHeight), 
      string.Format("{0,3}", player.Stats.Dodge ));
    statsLineY+= statsLineSize + statsLinePadding;
    if (equipItem != null)
    {
      EquipmentSet equipSetNew =  player.Equipment;
      // SetItem is called on the object from player.Equipment, with the slot taken from the
      // preview item.
      equipSetNew.SetItem(equipItem.GetSlot(), equipItem); // append equip
      // Follows the same order as the full tooltips: wizard power on base stats, then equipment,
      // then skills, then modifiers, then clamping. Attributes go through equipment, skills,
      // modifiers and clamping, and at the end they are applied to the stats.
      CreatureState wizardLevelApplied = Game.CurrentWizard.ApplyPower(player.BaseStats);

      CreatureState statsApplied = Creature.ApplyEquipmentToStats(wizardLevelApplied, equipSetNew);
      statsApplied = player.ApplySkillsToStats(statsApplied);
      statsApplied+= player.ModStats;
                        statsApplied = Creature.ClampStats(statsApplied );

      CreatureAttributes attributesApplied = Creature.ApplyEquipmentToAttributes(player.BaseAttributes, equipSetNew);
      attributesApplied = player.ApplySkillsToAttributes(attributesApplied);
      attributesApplied+= player.ModAttributes;
                        attributesApplied = Creature.ClampAttributes(attributesApplied );

      // Resistances go through equipment, skills and modifiers only, with no clamp step.
      CreatureResistances resistApplied = Creature.ApplyEquipmentToResistances(player.BaseResistances, equipSetNew);
      resistApplied = player.ApplySkillsToResistances(resistApplied);
      resistApplied+= player.ModResistances;

      statsApplied = Creature.ApplyAttributesToStats(statsApplied, attributesApplied);

      // auto hide to save space
      statsLineY = 2;
      // The y position is reset to 2 so each delta lines up beside its current value drawn above.
      // Example: with ATK 10 now and 14 with the item, "+4" is drawn in green at y 2.
      if (statsApplied.Attack - player.Stats.Attack != 0)
      {
        GUI.color = Color.white;
        PlayerInventoryHud.SetStatColor(player.Stats.Attack, statsApplied.Attack);  
        GameUI.Label (new Rect(statsLineDiffX, 
                               statsLineY,
                               statsNumberLineWidth,                                      
                               statsLineHeight), 
          (statsApplied.Attack - player.Stats.Attack ).ToString("+#;-#;0,3"));
      }
      statsLineY+= statsLineSize + statsLinePadding;
      if (statsApplied.Defense - player.Stats.Defense != 0)
      {
        GUI.color = Color.white;
        PlayerInventoryHud.SetStatColor(player.Stats.Defense, statsApplied.Defense);  
        GameUI.Label (new Rect(statsLineDiffX, 
                               statsLineY,
                               statsNumberLineWidth,                                      
                               statsLineHeight), 
          (statsApplied.Defense - player.Stats.Defense ).ToString("+#;-#;0,3"));
      }
      statsLineY+= statsLineSize + statsLinePadding;
      if (statsApplied.Dodge - player.Stats.Dodge != 0)
      {
        GUI.color = Color.white;
        PlayerInventoryHud.SetStatColor(player.Stats.Dodge, statsApplied.Dodge);  
        GameUI.Label (new Rect(statsLineDiffX, 
                               statsLineY,
                               statsNumberLineWidth,                                      
                               statsLineHeight), 
          (statsApplied.Dodge - player.Stats.Dodge ).ToString("+#;-#;0,3"));
      }
      statsLineY+= statsLineSize + statsLinePadding;
      // These rows start below the three ATK/DEF/EVD rows, at y 29, and pack together because y
      // only advances when ShowStatDiff draws.
      int equipSlot = 0;
      if (ShowStatDiff(equipSlot, statsLineY, "HP", statsApplied.MaxHP, player.Stats.MaxHP))
      {
        statsLineY+= statsLineSize + statsLinePadding;
      }
      if (ShowStatDiff(equipSlot, statsLineY, "MP", statsApplied.MaxMP, player.Stats.MaxMP))
      {
        statsLineY+= statsLineSize + statsLinePadding;
      }
      // Walks every attribute enum value below Count, comparing the preview against the
      // character's current attributes.
      for (int iAttributes=0;iAttributes<(int)Attribute.Count; ++iAttributes)
      {
        Attribute attr = (Attribute) iAttributes;
        if (ShowStatDiff(equipSlot,statsLineY,GetAttributeNameShort(attr),attributesApplied.GetAttribute(attr), player.Attributes.GetAttribute(attr)))
        {
          statsLineY+= statsLineSize + statsLinePadding;
        }
      }
      // Walks every damage type below Count the same way, labelled with the three-letter names
      // from GetResistanceName.
      for (int iResist=0; iResist<(int)DamageTypes.Count; ++iResist)
      {
        DamageTypes dt = (DamageTypes) iResist;
        if (ShowStatDiff(equipSlot,statsLineY,GetResistanceName(dt),resistApplied.GetResistance(dt), player.Resistances.GetResistance(dt)))
        {
          statsLineY+= statsLineSize + statsLinePadding;
        }
      }
    }

    GUI.color = Color.white;
    GameUI.EndGroup();
  }
  /// <summary>
  /// Maps an attribute to its label by enum value, so the array order must match the Attribute enum
  /// order; a value of 6 or more is out of range.
  /// </summary>
  public static string GetAttributeNameShort(Attribute attr)
  {
    string [] shortNames = {"STR","END","AGI","SPD","INT","WIL" };
    return shortNames[(int) attr];
  }
  /// <summary>
  /// Short help text; the Full tooltip builders use it as the first line.
  /// </summary>
  public static string GetAttackToolTip()
  {
    return "ATK increses damage dealt";
  }
  public static string GetDefenseToolTip()
  {
    return "DEF reduces damage taken";
  }
  public static string GetDodgeToolTip()
  {
    return "EVD chance to evade attacks";
  }
  public static string GetHpToolTip()
  {
    return "HP is how tough you are";
  }
  public static string GetMpToolTip()
  {
    return "MP to use spells and skills";
  }

  /// <summary>
  /// Builds the HP tooltip by running the same pipeline as the stat preview and printing the base
  /// value plus one term per stage that changed MaxHP. Example: base 20, wizard 25, skills 28 and
  /// attributes 31 give "Base:20", then Wizard +5, Skills +3 and Attributes +3, with Equip and
  /// Buffs left out.
  /// </summary>
  public static string GetFullHpToolTip(Character player)
  {
    CreatureState wizardLevelApplied = Game.CurrentWizard.ApplyPower(player.BaseStats);
    CreatureState statsApplied = Creature.ApplyEquipmentToStats(wizardLevelApplied, player.Equipment);
    CreatureState buffStatsApplied = player.ApplySkillsToStats(statsApplied);
    // Modifiers are added after skills, so the "Buffs" term is the ModStats change.
    CreatureState stateApplied = buffStatsApplied+ player.ModStats;
    CreatureState clampedStateApplied = Creature.ClampStats(stateApplied);
    CreatureAttributes attributesApplied = Creature.ApplyEquipmentToAttributes(player.BaseAttributes, player.Equipment);
    attributesApplied = player.ApplySkillsToAttributes(attributesApplied);
    attributesApplied+= player.ModAttributes;
    attributesApplied = Creature.ClampAttributes(attributesApplied);
    // The Attributes term is measured from the clamped state. Any change made by the clamp itself
    // appears in no term, so the terms may not add up from base to the final value.
    CreatureState attributeStatsApplied = Creature.ApplyAttributesToStats(clampedStateApplied, attributesApplied );

    string toolTip = PlayerInventoryHud.GetHpToolTip() + "\n Base:" + player.BaseStats.MaxHP.ToString() + " ";
    toolTip+= PlayerInventoryHud.StatDiffText("Wizard:",wizardLevelApplied.MaxHP,player.BaseStats.MaxHP);
    toolTip+= PlayerInventoryHud.StatDiffText("Equip:",statsApplied.MaxHP,wizardLevelApplied.MaxHP);
    toolTip+= PlayerInventoryHud.StatDiffText("Skills:",buffStatsApplied.MaxHP,statsApplied.MaxHP);
    toolTip+= PlayerInventoryHud.StatDiffText("Buffs:",stateApplied.MaxHP,buffStatsApplied.MaxHP);
    toolTip+= PlayerInventoryHud.StatDiffText("Attributes:",attributeStatsApplied.MaxHP,clampedStateApplied.MaxHP);
    return toolTip;
  }
  
  /// <summary>
  /// Same breakdown as the HP tooltip, applied to MaxMP.
  /// </summary>
  public static string GetFullMpToolTip(Character player)
  {
    CreatureState wizardLevelApplied = Game.CurrentWizard.ApplyPower(player.BaseStats);
    CreatureState statsApplied = Creature.ApplyEquipmentToStats(wizardLevelApplied, player.Equipment);
    CreatureState buffStatsApplied = player.ApplySkillsToStats(statsApplied);
    CreatureState stateApplied = buffStatsApplied+ player.ModStats;
    CreatureState clampedStateApplied = Creature.ClampStats(stateApplied);
    CreatureAttributes attributesApplied = Creature.ApplyEquipmentToAttributes(player.BaseAttributes, player.Equipment);
    attributesApplied = player.ApplySkillsToAttributes(attributesApplied);
    attributesApplied+= player.ModAttributes;
    attributesApplied = Creature.ClampAttributes(attributesApplied);
    CreatureState attributeStatsApplied = Creature.ApplyAttributesToStats(clampedStateApplied, attributesApplied );
    string toolTip = PlayerInventoryHud.GetMpToolTip() + "\n Base:" + player.BaseStats.MaxMP.ToString() + " ";
    toolTip+= PlayerInventoryHud.StatDiffText("Wizard:",wizardLevelApplied.MaxMP,player.BaseStats.MaxMP);
    toolTip+= PlayerInventoryHud.StatDiffText("Equip:",statsApplied.MaxMP,wizardLevelApplied.MaxMP);
    toolTip+= PlayerInventoryHud.StatDiffText("Skills:",buffStatsApplied.MaxMP,statsApplied.MaxMP);
    toolTip+= PlayerInventoryHud.StatDiffText("Buffs:",stateApplied.MaxMP,buffStatsApplied.MaxMP);
    toolTip+= PlayerInventoryHud.StatDiffText("Attributes:",attributeStatsApplied.MaxMP,clampedStateApplied.MaxMP);

    
    return toolTip;
  }
  
  /// <summary>
  /// Same breakdown as the HP tooltip, applied to Attack.
  /// </summary>
  public static string GetFullAttackToolTip(Character player)
  {
    CreatureState wizardLevelApplied = Game.CurrentWizard.ApplyPower(player.BaseStats);
    CreatureState statsApplied = Creature.ApplyEquipmentToStats(wizardLevelApplied, player.Equipment);
    CreatureState buffStatsApplied = player.ApplySkillsToStats(statsApplied);
    CreatureState stateApplied = buffStatsApplied+ player.ModStats;
    CreatureState clampedStateApplied = Creature.ClampStats(stateApplied);
    CreatureAttributes attributesApplied = Creature.ApplyEquipmentToAttributes(player.BaseAttributes, player.Equipment);
    attributesApplied = player.ApplySkillsToAttributes(attributesApplied);
    attributesApplied+= player.ModAttributes;
    attributesApplied = Creature.ClampAttributes(attributesApplied);
    CreatureState attributeStatsApplied = Creature.ApplyAttributesToStats(clampedStateApplied, attributesApplied );
    string toolTip = PlayerInventoryHud.GetAttackToolTip() + "\n Base:" + player.BaseStats.Attack.ToString() + " ";
    toolTip+= PlayerInventoryHud.StatDiffText("Wizard:",wizardLevelApplied.Attack,player.BaseStats.Attack);
    toolTip+= PlayerInventoryHud.StatDiffText("Equip:",statsApplied.Attack,wizardLevelApplied.Attack);
    toolTip+= PlayerInventoryHud.StatDiffText("Skills:",buffStatsApplied.Attack,statsApplied.Attack);
    toolTip+= PlayerInventoryHud.StatDiffText("Buffs:",stateApplied.Attack,buffStatsApplied.Attack);
    toolTip+= PlayerInventoryHud.StatDiffText("Attributes:",attributeStatsApplied.Attack,clampedStateApplied.Attack);


    return toolTip;
  }
  
  /// <summary>
  /// Same breakdown as the HP tooltip, applied to Defense.
  /// </summary>
  public static string GetFullDefenseToolTip(Character player)
  {
    CreatureState wizardLevelApplied = Game.CurrentWizard.ApplyPower(player.BaseStats);
    CreatureState statsApplied = Creature.ApplyEquipmentToStats(wizardLevelApplied, player.Equipment);
    CreatureState buffStatsApplied = player.ApplySkillsToStats(statsApplied);
    CreatureState stateApplied = buffStatsApplied+ player.ModStats;
    CreatureState clampedStateApplied = Creature.ClampStats(stateApplied);
    CreatureAttributes attributesApplied = Creature.ApplyEquipmentToAttributes(player.BaseAttributes, player.Equipment);
    attributesApplied = player.ApplySkillsToAttributes(attributesApplied);
    attributesApplied+= player.ModAttributes;
    attributesApplied = Creature.ClampAttributes(attributesApplied);
    CreatureState attributeStatsApplied = Creature.ApplyAttributesToStats(clampedStateApplied, attributesApplied );
    string toolTip = PlayerInventoryHud.GetDefenseToolTip() + "\n Base:" + player.BaseStats.Defense.ToString() + " ";
    toolTip+= PlayerInventoryHud.StatDiffText("Wizard:",wizardLevelApplied.Defense,player.BaseStats.Defense);
    toolTip+= PlayerInventoryHud.StatDiffText("Equip:",statsApplied.Defense,wizardLevelApplied.Defense);
    toolTip+= PlayerInventoryHud.StatDiffText("Skills:",buffStatsApplied.Defense,statsApplied.Defense);
    toolTip+= PlayerInventoryHud.StatDiffText("Buffs:",stateApplied.Defense,buffStatsApplied.Defense);
    toolTip+= PlayerInventoryHud.StatDiffText("Attributes:",attributeStatsApplied.Defense,clampedStateApplied.Defense);


    return toolTip;
  }
  
  /// <summary>
  /// Same breakdown as the HP tooltip, applied to Dodge.
  /// </summary>
  public static string GetFullDodgeToolTip(Character player)
  {
    CreatureState wizardLevelApplied = Game.CurrentWizard.ApplyPower(player.BaseStats);
    CreatureState statsApplied = Creature.ApplyEquipmentToStats(wizardLevelApplied, player.Equipment);
    CreatureState buffStatsApplied = player.ApplySkillsToStats(statsApplied);
    CreatureState stateApplied = buffStatsApplied+ player.ModStats;
    CreatureState clampedStateApplied = Creature.ClampStats(stateApplied);
    CreatureAttributes attributesApplied = Creature.ApplyEquipmentToAttributes(player.BaseAttributes, player.Equipment);
    attributesApplied = player.ApplySkillsToAttributes(attributesApplied);
    attributesApplied+= player.ModAttributes;
    attributesApplied = Creature.ClampAttributes(attributesApplied);
    CreatureState attributeStatsApplied = Creature.ApplyAttributesToStats(clampedStateApplied, attributesApplied );
    string toolTip = PlayerInventoryHud.GetDodgeToolTip() + "\n Base:" + player.BaseStats.Dodge.ToString() + " ";
    toolTip+= PlayerInventoryHud.StatDiffText("Wizard:",wizardLevelApplied.Dodge,player.BaseStats.Dodge);
    toolTip+= PlayerInventoryHud.StatDiffText("Equip:",statsApplied.Dodge,wizardLevelApplied.Dodge);
    toolTip+= PlayerInventoryHud.StatDiffText("Skills:",buffStatsApplied.Dodge,statsApplied.Dodge);
    toolTip+= PlayerInventoryHud.StatDiffText("Buffs:",stateApplied.Dodge,buffStatsApplied.Dodge);
    toolTip+= PlayerInventoryHud.StatDiffText("Attributes:",attributeStatsApplied.Dodge,clampedStateApplied.Dodge);


    return toolTip;
  }
  /// <summary>
  /// Attribute breakdown with only Equip, Skills and Buffs stages, no wizard power or clamping. The
  /// breakdown is appended only when the final value differs from the base; otherwise only the help
  /// line is shown.
  /// </summary>
  public static string GetFullAttributeToolTip(Character player, Attribute attr)
  {
    CreatureAttributes attributesApplied = Creature.ApplyEquipmentToAttributes(player.BaseAttributes, player.Equipment);
    CreatureAttributes skillAttributesApplied = player.ApplySkillsToAttributes(attributesApplied);
    CreatureAttributes stateApplied = skillAttributesApplied + player.ModAttributes;
    string toolTip = PlayerInventoryHud.GetAttributeToolTip(attr);
    // Example: base STR 5, equipment 7 and final 7 give "Base:5 Equip:+2".
    if (player.BaseAttributes.GetAttribute(attr) != stateApplied.GetAttribute(attr))
    {
      toolTip+= "\n Base:" + player.BaseAttributes.GetAttribute(attr) + " ";
      toolTip+= PlayerInventoryHud.StatDiffText("Equip:", attributesApplied.GetAttribute(attr),player.BaseAttributes.GetAttribute(attr));
      toolTip+= PlayerInventoryHud.StatDiffText("Skills:", skillAttributesApplied.GetAttribute(attr),attributesApplied.GetAttribute(attr));
      toolTip+= PlayerInventoryHud.StatDiffText("Buffs:", stateApplied.GetAttribute(attr),skillAttributesApplied.GetAttribute(attr));
    }

    return toolTip;
  }
  /// <summary>
  /// Resistance breakdown built the same way as the attribute one: Equip, Skills and Buffs terms,
  /// shown only when the final value differs from the base.
  /// </summary>
  public static string GetFullResistToolTip(Character player, DamageTypes dt)
  {
    CreatureResistances resistApplied = Creature.ApplyEquipmentToResistances(player.BaseResistances, player.Equipment);
    CreatureResistances skillResistApplied = player.ApplySkillsToResistances(resistApplied);
    CreatureResistances stateApplied = skillResistApplied + player.ModResistances;
    string toolTip = PlayerInventoryHud.GetResistToolTip(dt);
    if (player.BaseResistances.GetResistance(dt) != stateApplied.GetResistance(dt))
    {
      toolTip+= "\n Base:" + player.BaseResistances.GetResistance(dt) + " ";
      toolTip+= PlayerInventoryHud.StatDiffText("Equip:", resistApplied.GetResistance(dt),player.BaseResistances.GetResistance(dt));
      toolTip+= PlayerInventoryHud.StatDiffText("Skills:", skillResistApplied.GetResistance(dt),resistApplied.GetResistance(dt));
      toolTip+= PlayerInventoryHud.StatDiffText("Buffs:", stateApplied.GetResistance(dt),skillResistApplied.GetResistance(dt));
    }

    return toolTip;
  }
  /// <summary>
  /// Help text for each attribute; a value outside the listed cases gets an empty string.
  /// </summary>
  public static string GetAttributeToolTip(Attribute attr)
  {
    switch(attr)
    {
      case Attribute.Strength:
      {
        return "STR increases ATK";
      }
      case Attribute.Endurance:
      {
        return "END increases HP and DEF";
      }
      case Attribute.Agility:
      {
        return "AGI affects DEF, ATK, EVD and Disarm";
      }
      case Attribute.Speed:
      {
        return "SPD how fast you act and EVD";
      }
      case Attribute.Intelligence:
      {
        return "INT increases spell power";
      }
      case Attribute.Will:
      {
        return "WIL increases MP";
      }
    }
    return string.Empty;
  }
  /// <summary>
  /// Help text for each damage type; a value outside the listed cases gets an empty string.
  /// </summary>
  public static string GetResistToolTip( DamageTypes dt)
  {
    switch(dt)
    {
      case DamageTypes.Neutral:
      {
        return "Resistance to normal attacks";
      }
      case DamageTypes.Air:
      {
        return "Resistance to Air damage";
      }
      case DamageTypes.Earth:
      {
        return "Resistance to Earth damage";
      }
      case DamageTypes.Fire:
      {
        return "Resistance to Fire damage";
      }
      case DamageTypes.Water:
      {
        return "Resistance to Water damage";
      }
      case DamageTypes.Light:
      {
        return "Resistance to Light damage";
      }
      case DamageTypes.Dark:
      {
        return "Resistance to Dark damage";
      }
    }
    return string.Empty;
  }
  /// <summary>
  /// Uses the first three letters of the enum name in upper case, for example Fire becomes "FIR"
  /// and Air becomes "AIR".
  /// </summary>
  public static string GetResistanceName(DamageTypes dt)
  {
    return dt.ToString().Substring(0,3).ToUpper();
  }
  
  /// <summary>
  /// Draws the Stats tab inside a group on statsRect: name, level and class, optional XP, HP/MP,
  /// ATK/DEF/EVD, then attribute and resistance columns and the allowed weapon and armour icons.
  /// Each value has a breakdown tooltip over its label and value.
  /// </summary>
  public static    void DrawStats(Character    player, Rect   statsRect, Rect attributeRect, Rect resistRect, Rect equipIconRect)
  {
    GUI.Box(statsRect, string.Empty);
    GameUI.BeginGroup(statsRect);
    // The box border shifts the text in from the edges and moves the attribute rectangle down and
    // the icon rectangle right and up by the border sizes.
    RectOffset rectBorder = GUI.skin.box.border;
    statsRect = rectBorder.Remove(statsRect);
    attributeRect.y+= rectBorder.top;
    equipIconRect.x+= rectBorder.left;
    equipIconRect.y-= rectBorder.bottom;
    // Print text in minimal space
    float statsLineSize = 24;
    float statsLineX = 4 + rectBorder.left;
    float statsLabelLineWidth = 120;
    float lineSize = 9;
    float linePadding = 1;
    Rect labelRect;
    Rect valueRect;
    // Rows start at the border's top and advance 10 units (9 plus padding 1).
    float statsLineY = rectBorder.top;
    GameUI.Label(new Rect(
                          statsLineX,               
                          statsLineY,                
                          statsLabelLineWidth,                                      
                          statsLineSize), 
      string.Format(player.Name));
    statsLineY+= lineSize + linePadding;
    GameUI.Label(new Rect(
                          statsLineX,               
                          statsLineY,                
                          statsLabelLineWidth,                                      
                          statsLineSize), 
      string.Format("Lv {0} {1}", player.Level, player.Class.Name));
    statsLineY+= lineSize + linePadding;
    // The XP line appears only for classes with a positive XP modifier, but y advances past it
    // either way, so the layout below does not move.
    if (player.Class.XpModifier > 0)
    {
      GameUI.Label(new Rect(
                            statsLineX,               
                            statsLineY,                
                            statsLabelLineWidth,                                      
                            statsLineSize), 
        string.Format("XP  {0,4}/{1,4}", player.XP, player.NextLevelXP ));
    }
    // A group gap of (int)(9 * 1.5) = 13 units, used again after MP and after EVD.
    statsLineY +=(int)(lineSize*1.5F );
    
    GUI.color = Color.white;
    float statsLineDiffX = 40;
    labelRect = GameUI.Label(   statsLineX, 
                                  statsLineY,
                                  "HP  ");   
                                  
    // HP and MP are tinted by the sign of their ModStats maximums, then white is restored before
    // the next label.
    PlayerInventoryHud.SetStatColor(0, player.ModStats.MaxHP);  
    valueRect = GameUI.Label( statsLineX + statsLineDiffX, 
                                  statsLineY,
                                  string.Format("{0,3}/{1,3}", player.Stats.HP, player.Stats.MaxHP )); 
                                  
    // The tooltip covers the union of the label and value rectangles, so hovering either part
    // shows the breakdown.
    ToolTipUI.SetToolTip(RectEx.Union(labelRect, valueRect), GetFullHpToolTip(player)); 
    statsLineY+= lineSize+ linePadding;

    GUI.color = Color.white;
    labelRect = GameUI.Label(   statsLineX, 
                                  statsLineY,
                                  "MP  ");   
                                  
    PlayerInventoryHud.SetStatColor(0, player.ModStats.MaxMP);  
    valueRect =  GameUI.Label(   statsLineX + statsLineDiffX, 
                                  statsLineY,
                                  string.Format("{0,3}/{1,3}", player.Stats.MP, player.Stats.MaxMP )); 
                                  
    ToolTipUI.SetToolTip(RectEx.Union(labelRect, valueRect), GetFullMpToolTip(player)); 
    statsLineY+= (int)(lineSize * 1.5F );
    
    GUI.color = Color.white;
    labelRect = GameUI.Label(   statsLineX, 
                                  statsLineY,
                                  "ATK ");   
                                  
    PlayerInventoryHud.SetStatColor(0, player.ModStats.Attack);  
    valueRect = GameUI.Label(   statsLineX + statsLineDiffX, 
                                  statsLineY,
                                  string.Format("{0,4}",
                                  player.Stats.Attack  )); 
                                  
    ToolTipUI.SetToolTip(RectEx.ShrinkHeight(RectEx.Union(labelRect, valueRect), -2), GetFullAttackToolTip(player)); 
    statsLineY+= lineSize+ linePadding;

    GUI.color = Color.white;
    labelRect = GameUI.Label(   statsLineX, 
                                  statsLineY,
                                  "DEF ");   
                                  
    PlayerInventoryHud.SetStatColor(0, player.ModStats.Defense);  
    valueRect = GameUI.Label(   statsLineX + statsLineDiffX, 
                                  statsLineY,
                                  string.Format("{0,4}",
                                   player.Stats.Defense));    
                                  
    ToolTipUI.SetToolTip(RectEx.ShrinkHeight(RectEx.Union(labelRect, valueRect), -2), GetFullDefenseToolTip(player)); 
    statsLineY+= lineSize+ linePadding;
    
    GUI.color = Color.white;
    labelRect = GameUI.Label(   statsLineX, 
                                  statsLineY,
                                  "EVD ");   
                                  
    PlayerInventoryHud.SetStatColor(0, player.ModStats.Dodge);  
    valueRect = GameUI.Label(   statsLineX + statsLineDiffX, 
                                  statsLineY,
                                  string.Format("{0,4}",player.Stats.Dodge)); 
                                  
    ToolTipUI.SetToolTip(RectEx.ShrinkHeight(RectEx.Union(labelRect, valueRect), -2), GetFullDodgeToolTip(player)); 
    statsLineY+= (int)(lineSize * 1.5F );
    
    // The attribute values are right-aligned to a column 48 units inside the attribute rectangle's
    // right edge.
    float attrLineX = attributeRect.x;
    float attrLineY = attributeRect.y;
    float attrLineDiffX = attributeRect.xMax - 48;
    for (int iAttributes=0; iAttributes<(int)Attribute.Count; ++iAttributes)
    {
      Attribute attr = (Attribute) iAttributes;
      int attribute = player.Attributes.GetAttribute(attr);
      int baseAttribute = player.BaseAttributes.GetAttribute(attr);
      
      GUI.color = Color.white;
      labelRect = GameUI.Label(   attrLineX, 
                                  attrLineY,
                                  PlayerInventoryHud.GetAttributeNameShort(attr));   
      
      // The value is green when it is above the base attribute and red when it is below.
      PlayerInventoryHud.SetStatColor(baseAttribute, attribute);  
      valueRect = GameUI.Label(   attrLineDiffX, 
                                  attrLineY,
                                  string.Format("{0,2}", attribute.ToString())); 
      
      GUI.color = Color.white;
      ToolTipUI.SetToolTip(RectEx.ShrinkHeight(RectEx.Union(labelRect, valueRect), -2), GetFullAttributeToolTip(player, attr)); 
      
      attrLineY+= lineSize+ linePadding;
    }

    float resistLineX = resistRect.x;
    float resistLineY = resistRect.y;
    float resistLineDiffX = resistRect.xMax - 48;
    for (int iResist=0; iResist<(int)DamageTypes.Count; ++iResist)
    {
      DamageTypes dt = (DamageTypes) iResist;
      int resist = player.Resistances.GetResistance(dt);
      // The comparison value is the resistance itself, so SetStatColor below always picks white
      // for resistances.
      int baseResist = resist;
      
      GUI.color = Color.white;
      labelRect = GameUI.Label(   resistLineX, 
                                  resistLineY,
                                  PlayerInventoryHud.GetResistanceName(dt));   
      
      PlayerInventoryHud.SetStatColor(baseResist, resist);  
      valueRect = GameUI.Label(   resistLineDiffX, 
                                  resistLineY,
                                  string.Format("{0,2}", resist.ToString())); 
      

      GUI.color = Color.white;
      ToolTipUI.SetToolTip(RectEx.ShrinkHeight(RectEx.Union(labelRect, valueRect), -2), GetFullResistToolTip(player, dt)); 
      resistLineY+= lineSize+ linePadding;
    }
    // The weapon icon row is drawn at the icon rectangle's position, and the armour rows start 15
    // units below it.
    float equipIconIndexX = equipIconRect.x;
    float equipIconIndexY = equipIconRect.y ;
    DrawWeaponIcons(equipIconIndexX, equipIconIndexY, player.Class.AllowedWeapons);
    equipIconIndexY+= 15;
    DrawArmorIcons(equipIconIndexX, equipIconIndexY, player.Class.AllowedArmor);

    GameUI.EndGroup();

  }
  /// <summary>
  /// Draws one 15-unit-wide icon per allowed weapon class, left to right, looked up as "icon_" plus
  /// the lower-case class name, with the class name as a tooltip over a 14x14 area.
  /// </summary>
  static public void DrawWeaponIcons(float x, float y, List<WeaponClass> weapons)
  {
    foreach (WeaponClass w in weapons)
    {
      string classIconName = "icon_" + w.name.ToLower();
      int iWeaponIcon = GameUI.Icons.FindIndex(classIconName);
      GameUI.DrawTexture(GameUI.Icons, iWeaponIcon, x, y);
      ToolTipUI.SetToolTip(new Rect(x, y, 14, 14), w.name);
      x+= 15;
    }
  }
  /// <summary>
  /// Draws one row per allowed armour class, each row 15 units below the previous one. Each row has
  /// an icon for every non-weapon slot in table order, named "icon_&lt;slot&gt;_&lt;armour&gt;" in
  /// lower case; for example Torso with Heavy gives "icon_torso_heavy".
  /// </summary>
  static public void DrawArmorIcons(float lineX, float y, List<ArmorClass> armor)
  {
    foreach (ArmorClass a in armor)
    {
      // Each armour row starts back at the left edge.
      float x = lineX;
      foreach (InventorySlot slot in GetInventorySlots())
      {
        if (slot.Type != EquipmentType.Weapon)
        {
          string  classIconName = "icon_" + slot.Slot.ToString().ToLower() + "_" + a.name.ToLower();
          int iArmorIcon = GameUI.Icons.FindIndex(classIconName);
          GameUI.DrawTexture(GameUI.Icons, iArmorIcon, x, y);
          ToolTipUI.SetToolTip(new Rect(x, y, 14, 14), a.name + " " + slot.Slot.ToString());
          x+= 15;
        }
      }
      y+= 15;
    }
  }
  /// <summary>
  /// Runs each GUI pass. It draws nothing until a character is selected, then draws the tab buttons
  /// and the content of the current tab.
  /// </summary>
  private void OnGUI()
  {
    GUI.depth = GUIDepth;
    if (SelectedCharacter != null)
    {
      GameUI.Setup();
      
      float statsLineX = GameUI.BattleProfileWidth + 4;
      float statsLineY = 4;       
      float statsLabelLineWidth = 48;
      // One button is drawn per InventoryTab value below Count, laid out left to right from just
      // past the battle profile width.
      for (int iTab = 0; iTab < (int)InventoryTab.Count; ++iTab)
      {
        InventoryTab tab = (InventoryTab)iTab;
        bool bNotSelected = tab!= m_currentTab;
        if (GameUI.TextButton(new Rect(
                              statsLineX,               
                              statsLineY,                
                              statsLabelLineWidth,                                      
                              16), 
          tab.ToString(),bNotSelected))
        {
          // Returning right after a tab change skips drawing content in this pass; the new tab
          // draws on the next pass.
          m_currentTab= tab;
          return;
        }
        statsLineX+= GameUI.ButtonSpacing + statsLabelLineWidth;
      }

      // Skills and Info draw the lists built in the SelectedCharacter setter, so a character must
      // be assigned through the property before those tabs can show.
      if (m_currentTab == InventoryTab.Stats)
      {
        
        // Player Stats
        DrawStats(SelectedCharacter, PlayerStatsRect, PlayerAttributeRect, PlayerResistRect, PlayerEquipIconRect);
      }
      else if (m_currentTab == InventoryTab.Skills)
      {
        m_playerSkillList.Show(PlayerSkillsRect, SkillDescriptionRect);
      }
      else if (m_currentTab == InventoryTab.Equip)
      {
        ShowPlayerStats(SelectedCharacter);
              
      }
      else if (m_currentTab == InventoryTab.Info)
      {
        m_playerInfo.Show(PlayerInfoRect);
      }
    }
  }
}
