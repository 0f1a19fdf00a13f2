/*
 * Asset definitions for town buildings. BuildingType holds the data every building kind shares:
 * parts, dialog, costs, requirements and upkeep. Its subclasses add production tables, recruit
 * settings or a store's item category. GetTypes loads every BuildingType asset under the Resources
 * "Buildings" folder on first use and caches the array in a static field, so later calls and
 * FindType return the same instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingType : ScriptableObject
{
    public string WorldIconName = "town";
    public string ToolTip = string.Empty;
    public bool Constructable = true;

    public Transform[] Parts;
    public UIDialog Dialog;
    public bool Unique;
    public int FameLevel;
    public BuildingType[] Requires;
    public TownResources[] Costs;
    public TownResources Maintainance;
    public string Description;

    /// <summary>
    /// Cache shared by all callers; it is null until the first GetTypes call and is not reloaded
    /// afterwards within this class.
    /// </summary>
    static BuildingType[] s_buildingTypes;

    /// <summary>
    /// The asset's object name, which is the key FindType matches against.
    /// </summary>
    public string Name { get { return base.name;  } }

    public static BuildingType[] GetTypes()
    {
        if (s_buildingTypes == null)
        {
            var loaded = Resources.LoadAll("Buildings", typeof(BuildingType));

            // LoadAll returns plain Objects, so each one is cast to give a typed array.
            var result = Array.ConvertAll(loaded, o => { return o as BuildingType; });

            s_buildingTypes = result;
        }

        return s_buildingTypes;
    }

    public static BuildingType FindType(string name)
    {
        // Returns the first type whose asset name equals name exactly, or null when none matches.
        return Array.Find( GetTypes(), (t) => t.Name == name );
    }
}

public class ProductionBuildingType : BuildingType
{
    public TownResources[] Production;
}

public class RecruitBuildingType : BuildingType
{
    public int Income = 50;
    public int GenerationRate = 10;
    public CharacterClass InitialClass;
    public CharacterClass[] Classes;
    public int BaseRecruits = 1;
}

[Serializable]
public class StoreItem
{
    public int Level;
    public Item Item;
}

[Serializable]
public class StoreItemList
{
    public int Level;
    public List<Item> Inventory;
}

[Serializable]
public class StoreItemSet
{
    public bool SellSingleItemLevel;
    public StoreItemType ItemTypes;
    public List<StoreItemList> Inventory;

    public Item[] Items 
    {
        get
        {
            // Any category other than Armor, Weapon or Accessories returns null, so callers must
            // cope with a null array.
            switch (ItemTypes)
            {
                case StoreItemType.Armor: return ItemGenerator.GetArmor();
                case StoreItemType.Weapon: return ItemGenerator.GetWeapons();
                case StoreItemType.Accessories: return ItemGenerator.GetAccessories();
            }
            return null;
        }
    }
}


public class StoreBuildingType : BuildingType
{
    public StoreItemType ItemTypes;
    public bool SellSingleItemLevel;

    public Item[] Items
    {
        get
        {
            // Same mapping as StoreItemSet.Items: any other category gives null.
            switch (ItemTypes)
            {
                case StoreItemType.Armor: return ItemGenerator.GetArmor();
                case StoreItemType.Weapon: return ItemGenerator.GetWeapons();
                case StoreItemType.Accessories: return ItemGenerator.GetAccessories();
            }
            return null;
        }
    }
}
