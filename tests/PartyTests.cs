/*
 * Tests Party slots and the XML save and load of parties and heroes. Classes comes first in each
 * test and loads hero and monster classes and portrait data into a ClassManager.
 * Character.CreatePlayer and Monster.CreateMonster use that manager to build the members.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;
using Xunit;

public class PartyTests
{
	static ClassManager Classes()
	{
		// The manager is built only once per process and reused after that.
		if (ClassManager.Instance) return ClassManager.Instance;
		var go = new GameObject("ClassManager");
		// Unity defers a component's Awake until its GameObject is active, so the manager and
		// portraits see their fields already set when they start.
		go.SetActive(false);
		var manager = go.AddComponent<ClassManager>();
		manager.Classes = Resources.LoadAll<CharacterClass>("Classes/Heroes").ToList();
		manager.Monsters = Resources.LoadAll<MonsterClass>("Classes/Monsters").ToList();
		var portraits = go.AddComponent<PortraitManager>();
		portraits.PortraitTexture = Resources.Load<TextureAtlas>("Atlases/Portraits");
		portraits.PartsList = Resources.Load<TextAsset>("Atlases/PortraitParts");
		go.SetActive(true);
		return manager;
	}

	[Fact]
	public void MembersKeepTheirSlotsAndOnlyTheLivingCount()
	{
		var goblin = Classes().Monsters[0];
		var party = new Party(4);
		var first = Monster.CreateMonster(goblin);
		var second = Monster.CreateMonster(goblin);
		var third = Monster.CreateMonster(goblin);
		party.AddToParty(first);
		party.AddToParty(second);
		party.AddToParty(third);
		// Removing a member empties its slot and keeps the other slots in place: first stays at 0,
		// third at 2.
		party.RemoveFromParty(second);
		Assert.Null(party.Members[1]);
		Assert.Same(party, first.Party);
		Assert.Null(second.Party);

		// Re-adding without an index fills the empty slot at 1, not a new slot at the end.
		party.AddToParty(second);
		Assert.Same(second, party.Members[1]);
		Assert.Same(first, party.Leader);

		third.Stats.HP = 0;
		// NumActiveMembers counts occupied slots whatever the HP, so it stays at 3, while
		// LivingMembers leaves out the member with 0 HP.
		Assert.Equal(3, party.NumActiveMembers);
		Assert.Equal(new Creature[] { first, second }, party.LivingMembers.ToArray());
	}

	[Fact]
	public void APartySavedAndLoadedKeepsItsHeroesInTheirSlots()
	{
		var classes = Classes().Classes;
		var party = new Party(3);
		var warrior = Character.CreatePlayer(classes.First(c => c.name == "Fighter"), 1);
		var mage = Character.CreatePlayer(classes.First(c => c.name == "Mage"), 1);
		warrior.Name = "Aldo";
		mage.Name = "Brina";
		party.AddToParty(warrior, 0);
		// The heroes go in slots 0 and 2 of three, so the gap at 1 must survive the round trip.
		party.AddToParty(mage, 2);

		var text = new StringBuilder();
		using (var writer = XmlWriter.Create(text))
			writer.Write(party);
		Party loaded;
		using (var reader = XmlReader.Create(new StringReader(text.ToString())))
			loaded = reader.Read<Party>();

		// NumMembers counts slots, so it is 3 even though only two heroes were saved.
		Assert.Equal(3, loaded.NumMembers);
		Assert.Equal("Aldo", loaded.Members[0].Name);
		Assert.Null(loaded.Members[1]);
		Assert.Equal("Brina", loaded.Members[2].Name);
		Assert.Equal("Mage", loaded.Members[2].Class.name);
	}

	[Fact]
	public void AHeroSavedWithASkillThatIsNoLongerThereLoadsWithoutItAndSavesAgain()
	{
		var hero = Character.CreatePlayer(Classes().Classes.First(c => c.name == "Fighter"), 1);
		var text = new StringBuilder();
		using (var writer = XmlWriter.Create(text))
			writer.Write(hero);
		Character loaded;
		// Whirlwind is put in as the first skill name in the saved XML. The loaded hero ends with
		// exactly the original skills, which shows the unknown name is skipped.
		using (var reader = XmlReader.Create(new StringReader(text.ToString().Replace("<SkillList><ArrayOfString>", "<SkillList><ArrayOfString><string>Whirlwind</string>"))))
			loaded = reader.Read<Character>();

		Assert.Equal(hero.Skills, loaded.Skills);
		// Writing the loaded hero again must not throw.
		using (var writer = XmlWriter.Create(new StringBuilder()))
			writer.Write(loaded);
	}
}
