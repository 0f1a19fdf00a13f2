/*
 * Tests heroes. UI tests cover equipment on the party screen, the level-up dialog, the temple's
 * knighting and arena, and the golem factory. Direct checks cover equipping rules, XP needs and
 * class restrictions. The UI tests start a new game through HostSession, and AtTheTemple builds
 * and opens a Temple first. The direct checks make heroes with Hero, which creates a
 * PortraitManager only when none exists.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class HeroTests
{
	/// <summary>
	/// The first member of the first world party, cast so the tests can reach Character members
	/// such as Equipment.
	/// </summary>
	static Character FirstHero() { return (Character)Game.World.Parties[0].Party.Members[0]; }

	/// A new game's world map, then the town, a Temple built on a lot, and its tabs.
	static void AtTheTemple()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("click WorldTiles:town_0", "frames 3", "click icons:ok", "frames 2", "click EmptyLot(Clone)", "frames 2",
			"click icons:left", "click icons:left", "click WorldTiles:temple", "frames 2", "click Temple(Clone)", "frames 2");
	}

	static Character Hero(string className, int level)
	{
		// A PortraitManager is built only when none exists yet, so one already present is reused.
		if (!PortraitManager.Instance)
		{
			var go = new GameObject("PortraitManager");
			// The object stays inactive while the atlas and the parts list are assigned, so the
			// component's Unity start-up callbacks run only after both fields are set.
			go.SetActive(false);
			var portraits = go.AddComponent<PortraitManager>();
			portraits.PortraitTexture = Resources.Load<TextureAtlas>("Atlases/Portraits");
			portraits.PartsList = Resources.Load<TextAsset>("Atlases/PortraitParts");
			go.SetActive(true);
		}
		return Character.CreatePlayer(Resources.Load<CharacterClass>("Classes/Heroes/" + className), level);
	}

	[Fact]
	public void ALongSwordEquippedFromThePartyScreenRaisesTheHerosAttackAndGoesBackWhenTakenOff()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		Character hero = FirstHero();
		// The sword goes into the inventory, and the base attack is read before anything is
		// equipped.
		Game.Inventory.Add(Resources.Load<Weapon>("Items/Weapons/Long Sword"));
		int attack = hero.Stats.Attack;

		HostSession.Do("click 50 20", "click 50 20", "frames 1", "click icons:equipment", "frames 1");
		Assert.Contains("Label (67,31,120,14) Short Sword", HostSession.Screen());
		HostSession.Do("click Long Sword", "frames 1", "click Long Sword", "frames 1");
		Assert.Equal("Long Sword", hero.Equipment.MainHand.name);
		// The Long Sword gives 2 more attack than the starting Short Sword.
		Assert.Equal(attack + 2, hero.Stats.Attack);
		// The label must read exactly the new attack; the newline stops a longer number from
		// matching.
		Assert.Matches(@"Label \(229,31,\d+,\d+\) +" + (attack + 2) + "\n", HostSession.Screen());
		Assert.Contains(Game.Inventory.Items, i => i.Name == "Short Sword");

		// One click on the worn sword takes it off and leaves the main hand empty.
		HostSession.Do("click Long Sword", "frames 1");
		Assert.Null(hero.Equipment.MainHand);
		Assert.Contains(Game.Inventory.Items, i => i.Name == "Long Sword");
		HostSession.Do("click icons:cancel", "frames 2");
		// Cancel closes the party screen and returns to the world map, where the day is shown.
		Assert.Contains("Day 1", HostSession.Screen());
	}

	[Fact]
	public void TheLevelUpDialogSpendsItsPointsAndTeachesTheChosenSkill()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		Character hero = FirstHero();
		// LevelUp takes the new hero up a level, and XP at the next level's need lets the dialog
		// announce level 3.
		hero.LevelUp(null);
		hero.XP = hero.NextLevelXP;
		int will = hero.BaseAttributes.GetAttribute(Attribute.Will);
		// As the turn manager does when a hero's XP reaches the next level.
		var dialog = (LevelUpDialogUI)UIManager.ShowDialog(TurnManager.Instance.LevelUpDialog);
		dialog.Character = hero;
		HostSession.Do("frames 2");
		Assert.Contains(hero.Name + " is now a level 3 Fighter", HostSession.Screen());

		// Five plus clicks spend all five points; the asserts below find all of them on Will.
		for (int i = 0; i < 5; i++) HostSession.Do("click icons:plus");
		Assert.Contains("Points: 0", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 2");
		string skills = HostSession.Screen();
		Assert.Contains("Sword Mastery", skills);
		// The list offers Sword Mastery, but Rage is the skill chosen by the double click.
		HostSession.Do("click Rage", "frames 1", "click Rage", "frames 2");

		Assert.Equal(3, hero.Level);
		Assert.Equal(will + 5, hero.BaseAttributes.GetAttribute(Attribute.Will));
		Assert.Contains(hero.Skills, s => s.name == "Rage");
		Assert.DoesNotContain("Sword Mastery", HostSession.Screen());
	}

	[Fact]
	public void AFighterOfLevelFiveIsKnightedAtTheTempleForItsPrice()
	{
		AtTheTemple();
		Character hero = FirstHero();
		// Four LevelUps take the first hero to level 5, the least a Knight needs.
		for (int i = 1; i < 5; i++) hero.LevelUp(null);

		HostSession.Do("click icons:attack", "frames 1", "click icons:promote", "frames 2"); // the tab lists its heroes when selected
		string tab = HostSession.Screen();
		Assert.Contains("knighted here for 500 gold", tab);
		Assert.Single(Regex.Matches(tab, "portraits:BG_Fighter"));
		HostSession.Do("click portraits:BG_Fighter", "frames 2");

		Assert.Equal("Knight", hero.Class.name);
		// Promotion resets the level to 1, teaches Riposte and charges the gold.
		Assert.Equal(1, hero.Level);
		Assert.Contains(hero.Skills, s => s.name == "Riposte");
		Assert.Equal(700, Game.World.Resources.Gold);
		Assert.DoesNotContain("portraits:BG_", HostSession.Screen());
	}

	[Fact]
	public void AHeroSentToTheArenaFightsAloneAndComesBackWithItsFirstRank()
	{
		AtTheTemple();
		Character hero = FirstHero();
		// The attack tab and one spot in it send the first hero alone into the arena.
		HostSession.Do("click icons:attack", "frames 2", "click 70 144", "frames 5");
		Assert.Equal(GameMode.Adventure, Game.CurrentMode);
		Assert.Equal(new Creature[] { hero }, Dungeon.Instance.Players[0].GetComponent<PlayerHud>().Party.ActiveMembers.ToArray());

		HostSession.Do("click icons:ok", "frames 5");
		TurnManager.Instance.EndAdventure(AdventureResult.Completed); // as the mission does once the arena is cleared
		HostSession.Do("frames 20");
		Assert.Equal(GameMode.Town, Game.CurrentMode);
		Assert.Contains(hero.Skills, s => s.name == "Arena Victor");
		Assert.Equal(1100, Game.World.Resources.Gold);
	}

	[Fact]
	public void TheGolemFactoryDeliversTheGolemAsOrderedToTheTown()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		// The fame and gold are set directly; the first OK closes the fame dialog the fame raises.
		Game.AddFame(5000);
		Game.World.Resources.Gold = 5000;
		HostSession.Do("frames 2", "click icons:ok", "frames 2", "click WorldTiles:town_0", "frames 3", "click icons:ok", "frames 2",
			"click EmptyLot(Clone)", "frames 2", "click icons:right", "click icons:right", "click icons:right", "click WorldTiles:workshop", "frames 2",
			"click Golem Factory(Clone)", "frames 2", "click 141 88", "frames 1");
		Assert.Contains("1250 G", HostSession.Screen());

		HostSession.Do("click icons:ok", "frames 2");
		Assert.Contains("Golem Created", HostSession.Screen());
		Character golem = (Character)Game.World.Towns[0].Heroes.Single(h => h != null);
		Assert.Equal(2, golem.BaseAttributes.GetAttribute(Attribute.Strength));
		// Gold left is the start less the factory's 1500 and the golem's 1250, which is 2250.
		Assert.Equal(5000 - 1500 - 1250, Game.World.Resources.Gold);
	}

	[Fact]
	public void EachSlotTakesOnlyItsKindOfItemAndOnlyWhatTheClassMayUse()
	{
		Character fighter = Hero("Fighter", 1), mage = Hero("Mage", 1);
		var sword = Resources.Load<Weapon>("Items/Weapons/Long Sword");
		var mail = Resources.Load<Armor>("Items/Armor/Chain Mail");
		var cap = Resources.Load<Armor>("Items/Armor/Leather Cap");

		// A Long Sword fits only the main hand and only a Fighter, a Mage may use a staff, Chain
		// Mail is refused to a Mage, and a Leather Cap fits a Mage's head but not its torso.
		Assert.True(sword.CanEquip(fighter, EquipmentSlots.MainHand));
		Assert.False(sword.CanEquip(fighter, EquipmentSlots.OffHand));
		Assert.False(sword.CanEquip(mage, EquipmentSlots.MainHand));
		Assert.True(Resources.Load<Weapon>("Items/Weapons/Oak Staff").CanEquip(mage, EquipmentSlots.MainHand));
		Assert.False(mail.CanEquip(mage, EquipmentSlots.Torso));
		Assert.True(cap.CanEquip(mage, EquipmentSlots.Head));
		Assert.False(cap.CanEquip(mage, EquipmentSlots.Torso));

		EquipmentSet set = new EquipmentSet();
		// SetItem ignores an item that doesn't belong to the slot, so Torso stays null.
		set.SetItem(EquipmentSlots.Torso, cap);
		Assert.Null(set.Torso);
	}

	[Fact]
	public void EachLevelNeedsTheSquareOfTheTotalLevelTimesAHundredAndKeepsTheRest()
	{
		Character hero = Hero("Fighter", 1);
		// Worked example: at level 1 the need is 1²×100=100; 150 XP levels up and keeps 50, and
		// level 2 then needs 2²×100=400.
		Assert.Equal(100, hero.NextLevelXP);
		hero.XP = 150;
		hero.LevelUp(null);
		Assert.Equal(50, hero.XP);
		Assert.Equal(400, hero.NextLevelXP);

		while (hero.Level < 5) hero.LevelUp(null);
		// After the switch to Knight the level reads 1, but the need is 6²×100=3600, so the total
		// level counts the Fighter's 5 plus the Knight's 1.
		Resources.Load<CharacterClass>("Classes/Heroes/Knight").SwitchClass(hero);
		Assert.Equal(1, hero.Level);
		Assert.Equal(3600, hero.NextLevelXP);
	}

	[Fact]
	public void OnlyAFighterOfLevelFiveOrMoreMayBecomeAKnight()
	{
		var knight = Resources.Load<CharacterClass>("Classes/Heroes/Knight");
		// Level 4 fails, level 5 passes, and a level-5 Mage fails because of its class.
		Assert.False(knight.MeetRestrictions(Hero("Fighter", 4)));
		Assert.True(knight.MeetRestrictions(Hero("Fighter", 5)));
		Assert.False(knight.MeetRestrictions(Hero("Mage", 5)));
		Character promoted = Hero("Fighter", 5);
		knight.SwitchClass(promoted);
		// Once a Fighter has become a Knight, it no longer meets the Knight's restrictions.
		Assert.False(knight.MeetRestrictions(promoted));
	}
}
