/*
 * Builds player characters on top of Creature and saves and loads their extra data as XML.
 * CreateRandomPlayer picks a starting class and up to two distinct traits, then passes them to
 * CreatePlayer. CreatePlayer rolls attributes, zeroes resistances, seeds favorites from early
 * class skills and levels the character one step at a time, with a chance at each level to switch
 * into an unlocked elite class. SkillList saves skills as names and turns them back into Skill
 * objects on load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Character encapsulates state about a character. It is also used to represent monsters.
/// </summary>
public class Character : Creature
{
    public PortraitSettings Portrait;
    
    [SaveLoadVersion(17)]
	public StatsDB Info;
	
	[SaveLoadVersion(18)]
	public SkillList FavoriteSkills;
	
    [SaveLoadVersion(19)]
	public string LastSkillCategory = string.Empty;
	
    /// <summary>
    /// Portraits sometimes have non-unify background sizes. The background texture atlas
    /// can be looked up using the texture name specified in this field.
    /// </summary>
	[XmlIgnore]
    public TextureAtlasEntry PortraitBackground { get; set; }
    /// <summary>
    /// This is a cache of the portrait texture associated with the race/gender 
    /// specified by Portrait.
    /// </summary>
	[XmlIgnore]
    public Texture2D PortraitTexture { get; set; }
    
    // Required for Serialization
    public Character() { }

    protected Character(CharacterClass characterClass, PortraitSettings portrait)
        : base(characterClass)
    {
        // Only this constructor creates Info and FavoriteSkills; the parameterless serialization
        // constructor leaves them for ReadXml to fill.
        Info = new StatsDB();
        FavoriteSkills = new SkillList();
        this.Portrait = portrait;
    }

    public static Character CreateRandomPlayer(int characterLevel, IEnumerable<CharacterClass> classList)
    {
        // A class can start a character only if it requires no earlier class and has MinLevel 0.
        List<CharacterClass> startingClasses = classList.Where(bc => bc.Restrictions.AllowedClasses.Count == 0 && bc.Restrictions.MinLevel == 0).ToList();
        CharacterClass playerClass = RandomEx.FromArray<CharacterClass>(startingClasses);
        PortraitSettings portrait = PortraitManager.Instance.CreateSettings(playerClass.Race);

        List<Skill> traits = new List<Skill>();

        int numTraits = 0;
        // A roll below 0.15 gives two traits (15%), from 0.15 up to 0.6 gives one (45%), and
        // anything higher gives none (40%).
        float temp = MyRandom.Value;

        if (temp < 0.15f)
        {
            numTraits = 2;
        }
        else if (temp < 0.6f)
        {
            numTraits = 1;
        }

        while (traits.Count < numTraits)
        {
            Skill trait = null;

            // The draw repeats until it finds a trait not already chosen, so GetTraits must offer
            // at least numTraits distinct traits.
            do
            {
                trait = RandomEx.FromArray<Skill>(Skill.GetTraits());

            } while (traits.Contains(trait));

            traits.Add(trait);
        }

        Character member = CreatePlayer(playerClass, characterLevel, traits, portrait, classList);
        return member;
    }

    public static CreatureAttributes RollAttributes()
    {
        CreatureAttributes attr = new CreatureAttributes();

        for (int i = 0; i < 6; i++)
        {
            // Each of the six attributes, indexed 0 to 5 as Attribute, is the sum of three
            // MyRandom.Range(1, 6) draws.
            int value = MyRandom.Range(1, 6) + MyRandom.Range(1, 6) + MyRandom.Range(1, 6);
            attr.SetAttribute((Attribute)i, value);
        }

        return attr;
    }

	public void FavoriteSkill(Skill skill)
	{
		// Passive and status skills are never favorites, and a skill already in the list is not
		// added again.
		if (!(skill is PassiveSkill) && !skill.IsStatus && !FavoriteSkills.Skills.Contains(skill)) {
			FavoriteSkills.Skills.Add(skill);
		}
	}

    public static Character CreatePlayer(CharacterClass playerClass, int level, List<Skill> skills = null, PortraitSettings portrait = null, IEnumerable<CharacterClass> eliteClasses = null)
    {
        if (portrait == null)
        {
            portrait = PortraitManager.Instance.CreateSettings(playerClass.Race);
        }

        Character character = new Character(playerClass, portrait);
        character.Name = NameGenerator.GenteratePlayerName(portrait);
        character.BaseStats = character.Class.BaseState.Clone();
        character.BaseResistances = character.Class.BaseResistances.Clone();
        character.BaseAttributes = RollAttributes();

        character.BaseResistances = new CreatureResistances();
        // Resistances for damage types 1 through 6 and Neutral all start at 0.
        for (int i = 1; i < 7; ++i)
        {
            character.BaseResistances.SetResistance((DamageTypes)i, 0);
        }

        character.BaseResistances.SetResistance(DamageTypes.Neutral, 0);

        if (skills != null)
        {
            character.Skills.AddRange(skills);
        }

        foreach (ClassSkill skill in playerClass.ClassSkills)
        {
            // Class skills at level 1 or below only become favorites here; teaching them is left
            // to other code.
            if (skill.Level <= 1) // Add it to their default skill list
            {
                character.FavoriteSkill(skill.Skill);
            }
        }

        // Level starts from 0 and the loop calls LevelUp once per requested level, checking for an
        // elite switch after each one.
        character.Level = 0;

        for (int i = 0; i < level; ++i)
        {
            character.LevelUp(null);

            // The elite check runs only while the current class is still a starting class. Elites
            // qualify when they list that class in AllowedClasses and MeetRandomRestrictions
            // accepts the character.
            if (eliteClasses != null && character.Class.Restrictions.AllowedClasses.Count == 0 && character.Class.Restrictions.MinLevel == 0)
            {
                List<CharacterClass> unlockedElites = eliteClasses.Where(ec => ec.MeetRandomRestrictions(character) && ec.Restrictions.AllowedClasses.Contains(character.Class)).ToList();

                if (unlockedElites.Count() > 0)
                {
                    // There is a 20% chance at each level that qualifies.
                    if (MyRandom.Value < 0.20f)
                    {
                        CharacterClass elite = RandomEx.FromArray<CharacterClass>(unlockedElites);

                        // The elite's required skills are taught without a log message before
                        // SwitchClass is called.
                        foreach (Skill eliteSkill in elite.Restrictions.RequiredSkills)
                        {
                            character.TeachSkill(eliteSkill, false);
                        }

                        if (elite.Name == "Sorceror")
                        {
                            string[] gifts = new string[] { "Gift of Air", "Gift of Earth", "Gift of Fire", "Gift of Water" };
                            var giftName = RandomEx.FromArray<string>(gifts);

                            // The gift is found by its name; if no skill has that name, nothing
                            // extra is taught.
                            Skill gift = System.Array.Find(Skill.GetSkills(), s => s.Name == giftName);

                            if (null != gift)
                            {
                                character.TeachSkill(gift, false);
                            }
                        }

                        elite.SwitchClass(character);
                    }
                }
            }
        }

        // Stats are rebuilt and HP and MP filled once, after all level-ups and any class switch.
        character.UpdateStats();
        character.Heal();
        return character;
    }

    /// <summary>
    /// Levels up a character. If attr is null, attributes will be automatically increased at random
    /// </summary>
    /// <param name="attr">Attributes to increase by 1.</param>
    public void LevelUp(CreatureAttributes attr)
    {
        // Attribute gains are left to the class, and every level-up ends with a full heal.
        Class.LevelUp(this, attr);
        Heal();
    }

    public override void ReadXml(XmlReader reader)
    {
        reader.MoveToContent();

        if (!reader.IsEmptyElement)
        {
            // The Creature fields are read before the Character-only fields, the same order
            // WriteXml uses for writing.
            reader.ReadStartElement();
            Serialize.ReadObjectInternals(reader, typeof(Creature), this);
            Serialize.ReadObjectDerived(reader, typeof(Creature), typeof(Character), this);
            reader.ReadEndElement();
        }
        else
        {
            // An empty element has no content, so it is only consumed.
            reader.ReadStartElement();
        }
    }

    public override void WriteXml(XmlWriter writer)
	{
        base.WriteXml(writer);
        Effects.Clear();

        Serialize.WriteObjectDerived(writer, typeof(Character), this);
    }
}

public class SkillList : IXmlSerializable
{
    public List<Skill> Skills = new List<Skill>();
	
	public SkillList()
	{
	}
	
	public System.Xml.Schema.XmlSchema GetSchema() { return null; }

    /// <summary>
    /// Two known misspelled skill names are rewritten to the names that the lookup in ReadXml
    /// matches.
    /// </summary>
    private void FixSkillNames(List<string> skills)
    {
        for (int i = 0; i < skills.Count; ++i)
        {
            if (skills[i] == "Agressive")
            {
                skills[i] = "Aggressive";
            }
            if (skills[i] == "Sliver Scales")
            {
                skills[i] = "Silver Scales";
            }
        }
    }

    public void ReadXml(XmlReader reader)
    {
        reader.MoveToContent();
        reader.ReadStartElement();

        List<string> skills = XmlReaderEx.Read<List<string>>(reader);
        FixSkillNames(skills);
        // A name with no matching skill becomes null and is removed on the next line, so unknown
        // skills are dropped.
        Skills = skills.ConvertAll<Skill>(skill => System.Array.Find(Skill.GetSkills(), s => s.Name == skill));
        Skills.RemoveAll(s => s == null);
    }

    public void WriteXml(XmlWriter writer)
    {
        // Only skill names are written, and ReadXml resolves them again through Skill.GetSkills.
        List<string> skills = Skills.ConvertAll<string>(skill => skill.Name);
        XmlWriterEx.Write<List<string>>(writer, skills);
    }
}
