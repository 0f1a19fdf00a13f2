/*
 * Keeps a town's buildings in a fixed list with one slot per lot position: slot 0 holds the town
 * hall and slot n pairs with the TownProxy at Proxies[n - 1], whose world icon follows the
 * building in that slot. Building, upgrading and demolishing move resources in and out of the
 * shared Game.World.Resources pool. Heroes left in town sit in a list whose null holes are
 * refilled before it grows, and ReadXml must read fields in the order WriteXml writes them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class Town : WorldObject
{
    public class BuildingListWrapper
    {
        /// <summary>
        /// Each attribute maps an element name to a subclass so the mixed list round-trips through
        /// XmlSerializer.
        /// </summary>
        [XmlElement("BuildingEnchanter", typeof(BuildingEnchanter))]
        [XmlElement("BuildingStables", typeof(BuildingStables))]
        [XmlElement("BuildingGuardTower", typeof(BuildingGuardTower))]
        [XmlElement("BuildingProducer", typeof(BuildingProducer))]
        [XmlElement("BuildingTemple", typeof(BuildingTemple))]
        [XmlElement("BuildingEmpty", typeof(BuildingEmpty))]
        [XmlElement("BuildingTownHall", typeof(BuildingTownHall))]
        [XmlElement("BuildingStore", typeof(BuildingStore))]
        [XmlElement("Building", typeof(Building))]
        public List<Building> Buildings;
    }

    public Town.BuildingListWrapper BuildingList;

	public bool Owned;	// town is owned by player

    public List<TownProxy> Proxies;
    public List<Character> Heroes;
    public int NumFragments;

	public Town()
        : base()
		{
		}

    public Town(WorldTownType type, Point pos)
        : base(type, pos)
    {
        Proxies = new List<TownProxy>();
        // The list starts with one null per lot position so buildings can be placed by slot index.
        BuildingList = new BuildingListWrapper()
        {
            Buildings = new List<Building>(Enumerable.Repeat((Building)null, TownType.LotPositions.Length)),
        };
        Heroes = new List<Character>();

        // Built before any proxy exists; slot 0 has no proxy, so none is needed.
        ConstructBuilding(TownType.TownHall, 0);

        if (Type.BaseType == WorldObjectBaseType.Town)
        {
            Icon = Game.Wizard;
        }
    }

    [XmlIgnore]
    public List<Building> Buildings { get { return BuildingList.Buildings; } }

    public WorldTownType TownType { get { return (WorldTownType)Type; } }
    public bool IsAvailable(BuildingType bt)
    {
        // False when a unique type is already built or any required type is missing; a null
        // Requires list means no requirements.
        if (bt.Unique && Buildings.Find(b => b != null && b.Type == bt) != null)
        {
            return false;
        }
        if (bt.Requires != null)
        {
            foreach (BuildingType req in bt.Requires)
            {
                if (Buildings.Find(b => b != null && b.Type == req) == null)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public void AddHero(Character hero)
    {
        // Reuses the first empty slot so other heroes keep their positions.
        int index = Heroes.IndexOf(null);
        if (index != -1)
        {
            Heroes[index] = hero;
        }
        else
        {
            Heroes.Add(hero);
        }
    }
	
    public bool UniqueAndExists(BuildingType bt)
    {
        if (bt.Unique && (Buildings.Find(b => b != null && b.Type == bt) != null))
        {
            return true;
        }
        return false;
    }

   /// <summary>
   /// Checks the build cost in Costs[0] against the pool, plus uniqueness, but not the Requires
   /// list, which IsAvailable covers.
   /// </summary>
   public bool CanConstruct(BuildingType bt)
    {
        if (Game.World.Resources >= bt.Costs[0])
        {
            if (bt.Unique && Buildings.Find(b => b != null && b.Type == bt) != null)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    public void UpgradeBuilding(Building building)
    {
        // Costs[0] is the build price and Costs[n] the price of reaching level n, so a level 1
        // building pays Costs[2] to upgrade.
        int newLevel = building.Level + 1;
        building.Level++;
        Game.World.Resources -= building.Type.Costs[newLevel];
    }

    public Building DestroyBuilding(Building building)
    {
        // The refund is half the gold and crystal of everything paid: the build cost plus each
        // upgrade up to the current level. Example: Costs[0].Gold 100 and Costs[1].Gold 60 at
        // level 1 sum to 160, refunding 80.
        TownResources cost = building.Type.Costs[0];
        for (int i = 1; i <= building.Level; ++i)
        {
            cost += building.Type.Costs[i];
        }
        cost.Gold /= 2;
        cost.Crystal /= 2;

        Game.World.Resources += cost;
        
        int index = Buildings.IndexOf(building);
        // The slot is cleared first; if the empty lot cannot be afforded, ConstructBuilding
        // returns null and the slot stays null.
        Buildings[index] = null;
        return ConstructBuilding(TownType.EmptyLotType, index);
    }

    public Building ConstructBuilding(BuildingType bt, int slot)
    {
        if (bt == null) {
            return null; 
        }
        Building building = null;
        // Nothing is charged or placed when the pool falls short or a unique type already exists;
        // the caller gets null.
        if (CanConstruct(bt))
        {
            Game.World.Resources -= bt.Costs[0];
            // The type name picks the subclass; the store, temple and enchanter cases need the
            // type to be a StoreBuildingType, or the cast throws.
            switch (bt.Name)
            {
                case "Crystal Hall":
                    building = new BuildingTownHall(this, bt);
                    building.Level = Game.Wizard;
                    break;
                case "Outpost Fort":
                case "Swamp Outpost Tree":
                case "Fae Hive":
                    building = new BuildingTownHall(this, bt);
                    break;
                case "Weaponsmith":
                case "Armorsmith":
                case "Alchemist":
                case "Mage Guild":
                case "Adventurers Guild":
                    building = new BuildingStore(this, (StoreBuildingType)bt);
                    break;
                case "Temple":
                    building = new BuildingTemple(this, (StoreBuildingType)bt);
                    break;
                case "Enchanter":
                    building = new BuildingEnchanter(this, (StoreBuildingType)bt);
                    break;
                case "Guard Tower":
                    building = new BuildingGuardTower(this, bt);
                    break;
                case "Stables":
                    building = new BuildingStables(this, bt);
                    break;
                default:
                    // Any name starting with "EmptyLot" is an empty lot; other unlisted types fall
                    // back by their class.
                    if (bt.Name.StartsWith("EmptyLot"))
                    {
                        building = new BuildingEmpty(this, bt);
                    }
                    else
                    if (bt is ProductionBuildingType)
                    {
                        building = new BuildingProducer(this, (ProductionBuildingType)bt);
                    }
                    else
                    {
                        building = new Building(this, bt);
                    }
                    break;
            }
            Buildings[slot] = building;

            // Lots other than the town hall appear on the map through their proxy, so its icon is
            // set to the animation named by the new building type; Proxies must already hold an
            // entry at slot - 1.
            if (slot > 0)
            {
                GameObject wrender = GameObject.Find("World Renderer");
                HexTileRenderer hex = wrender.GetComponent<HexTileRenderer>();
                AnimatedTextureAtlas animAtlas = (AnimatedTextureAtlas)hex.TileSet;

                var proxy = Proxies[slot - 1];
                proxy.WorldIcon = animAtlas.FindAnimationIndex(building.Type.WorldIconName);
            }
        }
        return building;
    }

    public void DisassembleParty(Party party)
    {
        DisassembleParty(party.ActiveMembers);
    }
    /// <summary>
    /// Places each creature in the first empty hero slot or appends it; each must be a Character,
    /// since the cast throws otherwise.
    /// </summary>
    public void DisassembleParty(IEnumerable<Creature> characters)
    {
        List<Character> myHeroes = Heroes;

        foreach (Creature cr in characters)
        {
            bool placed = false;
            for (int i = 0; i < myHeroes.Count(); ++i)
            {
                if (myHeroes[i] == null)
                {
                    placed = true;
                    myHeroes[i] = (Character)cr;
                    break;
                }
            }
            if (!placed)
            {
                myHeroes.Add((Character)cr);
            }
        }
    }

	public override void NextTurn()
	{
        // Only owned towns advance their buildings each turn; empty slots are skipped.
        if (Owned)
        {
            foreach (Building building in Buildings)
            {
                if (building != null)
                {
                    building.UpdateTurn();
                }
            }
        }
	}

	public override bool WantInteraction(WorldParty party)
	{
		return true;
	}

    public override bool Interact()
    {
		// Only an owned town opens the town screen, pointing TownUI at this town before switching
		// mode.
		if (Owned) {
			GameObject ui = GameObject.Find ("TownUI");
			TownUI town = ui.GetComponent<TownUI>();
            town.Town = this;
            Game.SetMode(GameMode.Town);
			return true;
		}
        return false;
    }

    public override void ReadXml(System.Xml.XmlReader reader)
    {
        base.ReadXml(reader);
        // Order must match WriteXml.
        Owned = reader.Read<bool>();
        NumFragments = reader.Read<int>();
        BuildingList = reader.Read<BuildingListWrapper>();
        // One Character element a slot, read as a party's are: nil for an empty slot
        Party heroes = new Party();
        heroes.ReadXml(reader);
        Heroes = heroes.Members.Cast<Character>().ToList();
        // Gives each loaded building its owning town again.
        foreach (Building building in BuildingList.Buildings)
        {
            building.SetTown(this);
        }

        // Proxies are not saved; the list is rebuilt with one null per lot position.
        Proxies = new List<TownProxy>(Enumerable.Repeat((TownProxy)null, TownType.LotPositions.Length));

        // Saves older than version 17 get the icon the constructor would have set.
        if (SaveLoadXml.CurrentLoadingVersion < 17 && Type.BaseType == WorldObjectBaseType.Town)
        {
            Icon = Game.Wizard;
        }
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<bool>(Owned);
        writer.Write<int>(NumFragments);
        writer.Write<BuildingListWrapper>(BuildingList);
        writer.Write<List<Character>>(Heroes);
    }
}
