/*
 * Loads item templates from Resources once per category and keeps them in static arrays, then
 * creates item instances by name or at random. Random generation picks a level and a category,
 * chooses a template from the matching pool and clones it. Equippable results may then be
 * enchanted with modifiers, and how many depends on a treasure-quality roll. Items also convert to
 * and from a string of type, base name, optional stack count and modifier names separated by '|',
 * and spelling fixes are applied when reading. Name lookups rely on each cached template having
 * BaseName set to its asset name.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.Serialization;
using UnityEngine;
using Random = UnityEngine.Random;

public class ItemGenerator {
    public const int MaxItemLevel = 4;

    /// <summary>
    /// These are lazily filled caches, and null means the category has not been loaded yet.
    /// </summary>
    static Weapon[] s_weapons = null;
    static Armor[] s_armor = null;
    static EquippableItem[] s_accessories = null;
    static Item[] s_items = null;
    static Item[] s_elixirs = null;
    static Item[] s_allItems = null;

    /// <summary>
    /// An item of type Weapon named Sword with one modifier Keen becomes 'Weapon:Sword|Keen'. A
    /// stack count comes before any modifiers, as in 'Item:Potion|#3'. An empty BaseName is logged
    /// but the string is still returned.
    /// </summary>
    public static string SerializeItem( Item item ) {
        var res = item.GetType().ToString() + ":" + item.BaseName;
        if( String.Empty == item.BaseName ) {
            Debug.LogError( "Unknown item " + res );
        }

        if( item.Stackable ) {
            res += "|#" + item.StackCount;
        }

        var eqp = item as EquippableItem;
        if( null != eqp && eqp.Modifiers != null) {
            foreach( var m in eqp.Modifiers ) {
                res += "|" + m.Name;
            }
        }
        return res;
    }

    /// <summary>
    /// Reverses SerializeItem. The type before ':' is ignored, and the item is rebuilt from its
    /// name alone through GenerateItem, so that method's search order decides which template is
    /// used. With no ':' present IndexOf gives -1, and the whole string up to any '|' is taken as
    /// the name. 'Weapon:Sword|#2|Keen' yields name 'Sword', then the segments '#2' and 'Keen'.
    /// </summary>
    public static Item DeserializeItem( string id ) {
        var typeSeg = id.IndexOf( ':' );
        var hasMod   = id.IndexOf( '|', typeSeg + 1 ) != -1;
        var nameSeg = hasMod ? 
            id.Substring(typeSeg+1, id.IndexOf( '|', typeSeg + 1) - typeSeg - 1):
            id.Substring(typeSeg+1);

        nameSeg = FixItemName( nameSeg );
        var item = GenerateItem( nameSeg );
        if( null == item ) {
            Debug.LogError( "Unknown item " + id );
            return null;
        }

        if( hasMod ) {
            // modSeg starts just past the first '|'. Each pass takes the text up to the next '|'
            // or to the end, then steps past that separator. The loop ends when no '|' remains.
            int modSeg = id.IndexOf( '|', typeSeg + 1 ) + 1;
            do {
                string modName;
                var segStart = modSeg;
                modSeg = id.IndexOf( '|', modSeg );
                if( -1 == modSeg ) {
                    modName = id.Substring( segStart );
                } else {
                    modName = id.Substring( segStart, modSeg - segStart );
                    ++modSeg;
                }

                // A segment starting with '#' sets the stack count; any other segment is looked up
                // as a modifier name.
                if( '#' == modName[ 0 ] ) {
                    var stackCount = int.Parse( modName.Substring( 1 ) );
                    item.StackCount = stackCount;
                } else {
                    modName = FixModifierName( modName );
                    var mod = (from m in EquipmentModifier.GetModifiers() where m.Name == modName select m).FirstOrDefault();
                    if( null == mod ) {
                        Debug.LogError( "Unknown modifier '" + modName + "' on '" + id +"'" );
                        // An unknown modifier stops parsing of the remaining segments, but the
                        // item is still returned with whatever was applied so far.
                        break;
                    }
                    ( item as EquippableItem ).Modifiers.Add( mod );
                    mod.Apply( item as EquippableItem );
                }
            } while( modSeg != -1 );
        }

        return item;
    }

    /// <summary>
    /// Maps the 'Elixer' spellings to the 'Elixir' asset names so strings carrying them still
    /// resolve; other names pass through unchanged.
    /// </summary>
    static string FixItemName( string item ) {
        switch( item ) {
            case "Agility Elixer": return "Agility Elixir";
            case "Endurance Elixer": return "Endurance Elixir";
            case "Healing Elixer": return "Healing Elixir";
            case "Intelligence Elixer": return "Intelligence Elixir";
            case "Magic Elixer": return "Magic Elixir";
            case "Speed Elixer": return "Speed Elixir";
            case "Strength Elixer": return "Strength Elixir";
            case "Will Elixer": return "Will Elixir";
            default: return item;
        }
    }

    /// <summary>
    /// Maps the 'Persistant' spelling to the modifier's actual name.
    /// </summary>
    static string FixModifierName( string mod ) {
        switch( mod ) {
            case "Persistant":  return "Persistent";
            default: return mod;
        }
    }

    static public Item Instantiate( Item template ) { return Instantiate<Item>( template ); }

    /// <summary>
    /// Clones the template with Unity's Instantiate and copies the template's name to both BaseName
    /// and name, dropping the '(Clone)' suffix Unity appends. A null template returns null, so a
    /// failed lookup passes through as null.
    /// </summary>
    static public T Instantiate<T>( Item template ) where T : Item {
        if( null == template ) {
            return null;
        }

        var item = GameObject.Instantiate( template ) as T;
        item.BaseName = template.name;
        item.name = template.name;
        return item;
    }

    /// <summary>
    /// The first call loads every Weapon asset under the path and caches them. Setting BaseName on
    /// the templates is what lets the later name searches match. The other Get methods follow the
    /// same pattern for their folders.
    /// </summary>
    static public Weapon[] GetWeapons() {
        if( s_weapons == null ) {
            var weapons = Array.ConvertAll( Resources.LoadAll( "Items/Weapons", typeof( Weapon ) ), o => ( Weapon )o );

            foreach( var w in weapons ) {
                w.BaseName = w.name;
            }

            s_weapons = weapons;
        }
        return s_weapons;
    }

    /// <summary>
    /// Returns null when no weapon template has that base name.
    /// </summary>
    static public Weapon GenerateWeapon( string type ) {
        var weapon = Array.Find( GetWeapons(), w => w.BaseName == type );
        return Instantiate<Weapon>( weapon );
    }

    static public Armor[] GetArmor() {
        if( s_armor == null ) {
            var armor = Array.ConvertAll( Resources.LoadAll( "Items/Armor", typeof( Armor ) ), o => ( Armor )o );

            foreach( var a in armor ) {
                a.BaseName = a.name;
            }

            s_armor = armor;
        }
        return s_armor;
    }

    static public Armor GenerateArmor( string type ) {
        var armor = Array.Find( GetArmor(), w => w.BaseName == type );
        return Instantiate<Armor>( armor );
    }

    static public EquippableItem[] GetAccessories() {
        if( s_accessories == null ) {
            var accessories = Array.ConvertAll( Resources.LoadAll( "Items/Accessories", typeof( EquippableItem ) ), o => ( EquippableItem )o );

            foreach( var a in accessories ) {
                a.BaseName = a.name;
            }

            s_accessories = accessories;
        }
        return s_accessories;
    }

    static public Item[] GetItems() {
        if( s_items == null ) {
            var items = Array.ConvertAll( Resources.LoadAll( "Items/Item", typeof( Item ) ), o => ( Item )o );

            foreach( var i in items ) {
                i.BaseName = i.name;
            }

            s_items = items;
        }
        return s_items;
    }

    static public Item[] GetElixers() {
        if( s_elixirs == null ) {
            var elixirs = Array.ConvertAll( Resources.LoadAll( "Items/Item/Elixirs", typeof( Item ) ), o => ( Item )o );

            foreach( var i in elixirs ) {
                i.BaseName = i.name;
            }

            s_elixirs = elixirs;
        }
        return s_elixirs;
    }

    static public Item[] GetAllItems() {
        if( s_allItems == null ) {
            var allItems = Array.ConvertAll( Resources.LoadAll( "Items", typeof( Item ) ), o => ( Item )o );

            foreach( var i in allItems ) {
                i.BaseName = i.name;
            }

            s_allItems = allItems;
        }
        return s_allItems;
    }

    /// <summary>
    /// Searches general items, then weapons, then armor, then accessories, and takes the first
    /// match. Returns null if nothing matches.
    /// </summary>
    static public Item GenerateItem( string type ) {
        var item = Array.Find( GetItems(), w => w.BaseName == type );
        if( null == item ) {
            item = Array.Find( GetWeapons(), w => w.BaseName == type );
        }
        if( null == item ) {
            item = Array.Find( GetArmor(), w => w.BaseName == type );
        }
        if( null == item ) {
            item = Array.Find( GetAccessories(), w => w.BaseName == type );
        }
        return Instantiate<Item>( item );
    }

    /// <summary>
    /// The chosen level goes through GenerateRandomItem(level, 0f), which narrows to that single
    /// level with a starting magic quality of 0.
    /// </summary>
    public static Item GenerateRandomItem( int minLevel, int maxLevel ) {
        return GenerateRandomItem( MyRandom.Range( minLevel, maxLevel + 1 ), 0f );
    }

    public static Item GenerateRandomItem( int level ) {
        return GenerateRandomItem( level, 0f );
    }


    /// <summary>
    /// Adds one modifier to an equippable item. The modifier kind follows the item's class, and any
    /// equippable that is neither Armor nor Weapon counts as an accessory. A modifier level is
    /// drawn between the bounds, and a random modifier is chosen from those at that level that
    /// carry the kind flag and are not already on the item. The price then grows by 1.7^(level+1):
    /// level 0 gives ×1.7, level 1 ×2.89, level 2 ×≈4.91.
    /// </summary>
    public static void EnchantItem( Item item, int minEnchantmentLevel, int maxEnchantmentLevel) {
        var equip = item as EquippableItem;
        // Items that are not equippable are left unchanged.
        if( null == equip )
            return;

        var modType = EquipmentModifierType.None;
        if( equip is Armor ) {
            modType = EquipmentModifierType.Armor;
        } else if( equip is Weapon ) {
            modType = EquipmentModifierType.Weapon;
        } else  // accessory
        {
            modType = EquipmentModifierType.Accessory;
        }

        var minLevel = minEnchantmentLevel;
        var maxLevel = maxEnchantmentLevel;

        var modLevel = MyRandom.Range( minLevel, maxLevel );
        // Type is tested as a bit flag, so one modifier can be valid for several item kinds.
        var mods = from m in EquipmentModifier.GetModifiers()
                   where m.Level == modLevel
                     && ( m.Type & modType ) != 0
                     && !equip.Modifiers.Contains( m )
                   select m;

        // If nothing matches, a warning is logged and the item and its price stay unchanged.
        if( mods.Count() == 0 ) {
            Debug.LogWarning( "No Mod for " + item );
            return;
        }

        var mod = mods.FromArray();

        float priceMod = 1;

        equip.Modifiers.Add( mod );
        mod.Apply( equip );

        var modPriceScale = Mathf.Pow( 1.7f, mod.Level + 1 );
        priceMod *= modPriceScale;

        // A price of 100 with a level 1 modifier becomes round(100 × 2.89) = 289.
        item.Price = Mathf.RoundToInt( item.Price * priceMod );
    }

    /// <summary>
    /// The level is clamped to 0..MaxItemLevel before filtering for accessories of exactly that
    /// level.
    /// </summary>
    public static Item GenerateRandomAccessory( int level, float magicQuality ) {
        level = Mathf.Clamp( level, 0, MaxItemLevel );

        var accessories = from i in GetAccessories() where i.Level == level select (Item)i;
        return GenerateRandomItem( level, magicQuality, accessories );
    }

    public static Item GenerateRandomArmor( int level, float magicQuality ) {
        level = Mathf.Clamp( level, 0, MaxItemLevel );

        var armor = from i in GetArmor() where i.Level == level && (i as Armor) != null select (Item)i;
        return GenerateRandomItem( level, magicQuality, armor );
    }

    public static Item GenerateRandomWeapon( int level, float magicQuality ) {
        level = Mathf.Clamp( level, 0, MaxItemLevel );

        var weapons = from i in GetWeapons() where i.Level == level && (i as Weapon) != null select (Item)i;
        return GenerateRandomItem( level, magicQuality, weapons );
    }

    public static Item GenerateRandomItem( int level, float magicQuality ) {
        return GenerateRandomItem( level, level, magicQuality );
    }

    /// <summary>
    /// Draws a level, clamps it to 0..MaxItemLevel, then draws a category number. Values 0–1 choose
    /// weapons, 2–5 choose armor, and the default branch uses the whole item pool.
    /// </summary>
    public static Item GenerateRandomItem( int minLevel, int maxLevel, float magicQuality ) {
        var level = MyRandom.Range( minLevel, maxLevel );
        level = Mathf.Clamp( level, 0, MaxItemLevel );
        var type = MyRandom.Range( 0, 7 );
        switch( type ) {
            case 0:
            case 1:
                {
                    var weapons = from i in GetWeapons() where i.Level == level select (Item)i;
                    return GenerateRandomItem( level, magicQuality, weapons );
                }
            case 2:
            case 3:
            case 4:
            case 5:
                {
                    var armor = from i in GetArmor() where i.Level == level select (Item)i;
                    return GenerateRandomItem( level, magicQuality, armor );
                }
            default:
                {
                    var items = from i in GetAllItems() where i.Level == level select i;
                    return GenerateRandomItem( level, magicQuality, items );
                }
        }
    }

    /// <summary>
    /// Quality is adjusted first by the current wizard and then by the difficulty, and a random
    /// template from the pool is cloned. Equippable items roll once for an enchant count. At
    /// quality 1, v below 0.025 gives three enchants, below 0.15 gives two, and below 0.5 gives
    /// one, and higher quality widens each band.
    /// </summary>
    public static Item GenerateRandomItem( int level, float magicQuality, IEnumerable<Item> items ) {
        magicQuality = Game.CurrentWizard.AdjustTreasure( magicQuality );
        magicQuality = Game.Difficulty.AdjustTreasure( magicQuality );

        var itm = items.FromArray();

        var item = Instantiate<Item>( itm );

        if( item is EquippableItem ) {
            int magicCount = 0;
            // Integer math: level 4 caps modifiers at level 2, and level 1 caps them at 0.
            var modLevel = 2 * level / 3;

            var v = MyRandom.Value;
            if( v < 0.025f * magicQuality )
                magicCount = 3;
            else if( v < 0.15f * magicQuality )
                magicCount = 2;
            else if( v < 0.5f * magicQuality )
                magicCount = 1;

            for( int i = 0; i < magicCount; ++i ) {
                // Each pass excludes modifiers already present, so repeated enchants add different
                // modifiers, or only log a warning once none remain at the drawn level.
                EnchantItem( item, 0, modLevel );
            }
        }

        return item;
    }
}
